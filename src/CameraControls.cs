/*
 * Keeps per-hazard camera shake strengths and lazily caches the CameraControls found on the main
 * camera as a shared instance.
 */
using UnityEngine;

public class CameraControls : MonoBehaviour 
{
	public float cameraShakeAnvil = 0.25f;
	public float cameraShakeRockMonster = 0.4f;
	public float cameraShakeLightning = 0.5f;
	public float cameraShakeCow = 0.75f;

	private static CameraControls _instance;

	public static CameraControls instance {
		get {
			if(_instance == null) {
				_instance = Camera.main.GetComponent<CameraControls>();
			}
			return _instance;
		}
	}
}
