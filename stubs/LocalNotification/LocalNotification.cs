// Stand-in for the Android local-notification plugin: keeps the scheduled notifications where a test
// can read them instead of handing them to the device.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
	/// Notifications sent and not cancelled; delay is in seconds from the time of sending.
	public static readonly List<(int id, long delay, string title, string message)> Scheduled =
		new List<(int, long, string, string)>();

	public static void SendNotification(int id, long delay, string title, string message, Color bgColor, bool sound, bool vibrate, bool lights, string bigIcon)
	{
		Scheduled.Add((id, delay, title, message));
	}

	public static void CancelNotification(int id)
	{
		Scheduled.RemoveAll(n => n.id == id);
	}
}
