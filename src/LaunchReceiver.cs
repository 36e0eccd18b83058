/*
 * Unity component with a public notification-launch method whose body is empty.
 */
using UnityEngine;

public class LaunchReceiver : MonoBehaviour {

	public void LaunchedFromNotification()
	{

	}
}
