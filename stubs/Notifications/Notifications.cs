// Stand-in for the phone's local notifications (Unity.Notifications.Android): channels are kept,
// scheduled notifications are kept in a list and printed; nothing is shown.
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

    public enum Importance { Default }

    public struct AndroidNotificationChannel
    {
        public string Id;

        public AndroidNotificationChannel(string id, string name, string description, Importance importance) { Id = id; }
    }

    public static class AndroidNotificationCenter
    {
        static HashSet<string> channels = new HashSet<string>();

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel) { channels.Add(channel.Id); }


        /// <summary>The notifications scheduled and not cancelled, by id.</summary>
        public static Dictionary<int, AndroidNotification> Scheduled = new Dictionary<int, AndroidNotification>();
        static int lastId;

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            // Android 8 and later show nothing on a channel that was never registered.
            if (!channels.Contains(channelId))
            {
                Console.WriteLine("Notification dropped: no channel " + channelId);
                return -1;
            }
            Scheduled[++lastId] = notification;
            Console.WriteLine("Notification scheduled at " + notification.FireTime.ToString("yyyy-MM-dd HH:mm") + ": " + notification.Title);
            return lastId;
        }

        public static void CancelAllScheduledNotifications() { Scheduled.Clear(); }
    }
}
