using System;

/// <summary>
/// Schedules and clears local notifications.
/// </summary>
public interface INotifications
{
	void ClearNotifications();
	void AddNotification(string action, string body, DateTime fireDate);
}
