using UnityEngine;

/// <summary>
/// Destroys a spawned effect once its particles have ended. It is enabled after the effect starts
/// playing.
/// </summary>
public class FXCleanup : MonoBehaviour
{
	void Update()
	{
		if (!GetComponent<ParticleSystem>().IsAlive())
		{
			Destroy(gameObject);
		}
	}
}
