// Stand-in for the Area730 Android local notifications plug-in (Area730.Notifications): scheduled
// notifications are kept in AndroidNotifications.Scheduled, which the host can print.
using System;
using System.Collections.Generic;

namespace Area730.Notifications
{
    public class Notification
    {
        public int Id;
        public string Title;
        public string Body;
        public string SmallIcon;
        public string LargeIcon;
        public string Ticker;
        public TimeSpan Delay;

        public override string ToString()
        {
            return "#" + Id + " in " + Delay + ": " + Title + " - " + Body;
        }
    }

    public class NotificationBuilder
    {
        readonly Notification notification;

        public NotificationBuilder(int id, string title, string body)
        {
            notification = new Notification { Id = id, Title = title, Body = body };
        }

        public NotificationBuilder setSmallIcon(string iconName)
        {
            notification.SmallIcon = iconName;
            return this;
        }

        public NotificationBuilder setLargeIcon(string iconName)
        {
            notification.LargeIcon = iconName;
            return this;
        }

        public NotificationBuilder setTicker(string ticker)
        {
            notification.Ticker = ticker;
            return this;
        }

        public NotificationBuilder setDelay(TimeSpan delay)
        {
            notification.Delay = delay;
            return this;
        }

        public Notification build()
        {
            return notification;
        }
    }

    public static class AndroidNotifications
    {
        /// <summary>The notifications scheduled and not cancelled, in scheduling order.</summary>
        public static readonly List<Notification> Scheduled = new List<Notification>();

        /// <summary>Schedules the notification; one with the same id is replaced, as on the device.</summary>
        public static void scheduleNotification(Notification notification)
        {
            cancelNotification(notification.Id);
            Scheduled.Add(notification);
        }

        public static void cancelNotification(int id)
        {
            Scheduled.RemoveAll(n => n.Id == id);
        }

        public static void clearAll()
        {
            Scheduled.Clear();
        }
    }
}
