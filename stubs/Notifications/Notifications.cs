// Stand-in for the phone's local notifications (Unity.Notifications.Android): scheduled
// notifications are kept in a list and printed; nothing is shown.
using System;
using System.Collections.Generic;

namespace Unity.Notifications.Android
{
    public struct AndroidNotification
    {
        public string Title;
        public string Text;
        public DateTime FireTime;
    }

    public static class AndroidNotificationCenter
    {
        /// <summary>The notifications scheduled and not cancelled, by id.</summary>
        public static Dictionary<int, AndroidNotification> Scheduled = new Dictionary<int, AndroidNotification>();
        static int lastId;

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            Scheduled[++lastId] = notification;
            Console.WriteLine("Notification scheduled at " + notification.FireTime.ToString("yyyy-MM-dd HH:mm") + ": " + notification.Title);
            return lastId;
        }

        public static void CancelAllScheduledNotifications() { Scheduled.Clear(); }
    }
}
