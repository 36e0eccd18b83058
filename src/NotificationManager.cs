/*
 * Schedules local notifications through LocalNotification, moving any fire time that falls in the
 * nightly blackout to late morning. Registration follows the opt-in flag in StatsManager: Start
 * registers when the player has opted in. The registered state turns true only one frame after
 * RegisterForNotifications. AddNotification sends at once when registered and queues otherwise.
 * Queued entries are drained one per frame in Update once registered, and entries whose time has
 * already passed are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using EvmeLor;
using UnityEngine;
using Logger = EvmeLor.Logger;

public class NotificationManager : MonoBehaviour, INotifications
{
    private class Notification
    {
        public System.DateTime fireDate;
        public string action, body;
    }

    private Queue<Notification> _notificationQueue;
    private bool _hasToken;

    private static readonly System.TimeSpan BLACKOUT_START = new System.TimeSpan(23, 0, 0);
    /// <summary>
    /// The blackout runs from 23:00 through 10:59 the next morning, so it wraps past midnight.
    /// </summary>
    private static readonly System.TimeSpan BLACKOUT_END = new System.TimeSpan(10, 59, 0);

    public bool IsRegistered { get { return _hasToken; } }

    void Awake()
    {
        _notificationQueue = new Queue<Notification>();
    }

    // Use this for initialization
    private void Start()
    {
        if (StatsManager.instance.HasOptedInForCostumeNotifications)
        {
            RegisterForNotifications();
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (_notificationQueue.Count > 0 && IsRegistered)
        {
            var notification = _notificationQueue.Dequeue();
            if (notification.fireDate > System.DateTime.Now)
            {
                ScheduleNotification(notification);
            }
            else
            {
                Logger.Log("* * * * Notification is in the past, discarding.  Now: {0}, Fire Date: {1}", System.DateTime.Now, notification.fireDate);
            }

            
        }
    }

    public void ClearNotifications()
    {
        _notificationQueue.Clear();

        // Only the most recently issued id is cancelled, and the call is skipped when the stored
        // id is not positive.
        if (StatsManager.instance.lastAndroidNotificationId > 0)
        {
            LocalNotification.CancelNotification(StatsManager.instance.lastAndroidNotificationId);
        }
    }

    // action - text right of title (i.e. watch this and that)
    public void AddNotification(string action, string body, System.DateTime fireDate)
    {
        // Check if new notification is during defined blackout period
        // starts at 11 pm and ends at 10:59 am
        if (IsDuringBlackout(fireDate))
        {
            // The new time is 10:59 on the requested date if the requested time is not past
            // 10:59, otherwise 10:59 the day after, so 23:30 yields 10:59 the next day.
            System.DateTime current = fireDate;
            System.DateTime blackoutEnd = new System.DateTime(current.Year, current.Month, current.Day, BLACKOUT_END.Hours, BLACKOUT_END.Minutes, BLACKOUT_END.Seconds);
            fireDate = (current <= blackoutEnd) ? blackoutEnd : blackoutEnd.AddDays(1);
        }

        if (IsRegistered && fireDate > System.DateTime.Now)
        {
            // The delay is the whole number of seconds from now to the fire time, with the
            // fraction dropped.
            LocalNotification.SendNotification(StatsManager.instance.getNextAndroidNotificationId(), (long)(fireDate - System.DateTime.Now).TotalSeconds, action, body, Color.white, true, true, true, "notify_icon_large");
        }
        else if (!IsRegistered)
        {
            _notificationQueue.Enqueue(new Notification { fireDate = fireDate, action = action, body = body });
        }
    }

    public void RegisterForNotifications()
    {
        StatsManager.instance.OptInForNotifications(true);
        StartCoroutine(CheckRegistration());
    }
    public void UnregisterForNotifications()
    {
        StatsManager.instance.OptInForNotifications(false);
        _hasToken = false;
    }

    private IEnumerator CheckRegistration()
    {
        // Waits one frame before marking registration, so a notification added in the same frame
        // as registering is queued and sent from Update.
        yield return 0;
        _hasToken = true;
    }

    private void ScheduleNotification(Notification notification)
    {
        
        Logger.Log("* * * * Scheduling notification");
        AddNotification(notification.action, notification.body, notification.fireDate);
    }

    bool IsDuringBlackout(System.DateTime date)
    {
        System.TimeSpan current = date.TimeOfDay;
        System.TimeSpan start = BLACKOUT_START;
        System.TimeSpan end = BLACKOUT_END;

        // With these constants start is later than end, so the second branch applies: 02:00 and
        // 23:30 fall inside the blackout, 12:00 does not.
        if(start <= end)
        {
            if (current >= start && current <= end)
            {
                return true;
            }
        }
        else if (current >= start || current <= end)
        {
            return true;
        }

        return false;
    }
}
