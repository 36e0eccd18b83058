using RSG;
using EvmeLor.UI.Animation;
using UnityEngine;

/// <summary>
/// Shows a UI element: activates it and plays its ExpandIn clip.
/// </summary>
public class ExpandIn : MonoBehaviour
{
	public void Run()
	{
		RunWithPromise();
	}

	public IPromise RunWithPromise()
	{
		return AnimationHelper.RunEntryAnimation(GetComponent<Animator>(), "ExpandIn");
	}
}
