using UnityEngine;

/// <summary>
/// Swaps the scenery between attempts: each layer has its variants set in the inspector, and
/// exactly one of them is shown.
/// </summary>
public class SceneSetupManager : MonoBehaviour
{
	public static SceneSetupManager instance;

	public GameObject[] backgrounds = new GameObject[0];
	public GameObject[] midgrounds = new GameObject[0];
	public GameObject[] foregrounds = new GameObject[0];

	void Awake()
	{
		instance = this;
	}

	public void UpdateBackground(int variant)
	{
		Show(backgrounds, variant);
	}

	public void UpdateMidground(int variant)
	{
		Show(midgrounds, variant);
	}

	public void UpdateForeground(int variant)
	{
		Show(foregrounds, variant);
	}

	// An index past the last variant hides the whole layer.
	static void Show(GameObject[] variants, int variant)
	{
		for (int i = 0; i < variants.Length; i++)
			variants[i].SetActive(i == variant);
	}
}
