// Stand-in for Assets.SimpleAndroidNotifications: keeps the scheduled notifications in a list and prints them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Heart }

    public static class NotificationManager
    {
        public static readonly List<(TimeSpan delay, string title, string message)> Scheduled = new List<(TimeSpan, string, string)>();

        /// <summary>
        /// smallIconColor and smallIcon are ignored; the plugin uses them to draw the
        /// notification's icon.
        /// </summary>
        public static int SendWithAppIcon(TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon)
        {
            Scheduled.Add((delay, title, message));
            Debug.Log("[notification] in " + (int)delay.TotalSeconds + "s: " + title + " - " + message);
            return Scheduled.Count;
        }

        public static void CancelAll()
        {
            if (Scheduled.Count > 0) Debug.Log("[notification] cancelled " + Scheduled.Count);
            Scheduled.Clear();
        }
    }
}
