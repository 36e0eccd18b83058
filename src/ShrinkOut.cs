using RSG;
using EvmeLor.UI.Animation;
using UnityEngine;

/// <summary>
/// Hides a UI element by playing its ShrinkOut clip, then deactivates it.
/// </summary>
public class ShrinkOut : MonoBehaviour
{
	public void Run()
	{
		RunWithPromise();
	}

	public IPromise RunWithPromise()
	{
		return AnimationHelper.RunExitAnimation(GetComponent<Animator>(), "ShrinkOut");
	}
}
