// Stand-in for the device's local notification service: notifications are recorded and can be listed, none is shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    public static class LocalNotifications
    {
        public class Notification
        {
            public string Id;
            public string Message;
            public DateTime FireUtc;
        }

        private static readonly List<Notification> scheduled = new List<Notification>();
        public static IReadOnlyList<Notification> Scheduled => scheduled;

        static LocalNotifications() { Runner.Resetting += scheduled.Clear; }

        public static void Schedule(string id, string title, string message, DateTime fireUtc)
        {
            scheduled.Add(new Notification { Id = id, Message = message, FireUtc = fireUtc });
            Debug.Log("[LocalNotifications] scheduled " + id + " at " + fireUtc.ToString("o") + ": " + title + " / " + message);
        }

        public static void CancelAll()
        {
            scheduled.Clear();
            Debug.Log("[LocalNotifications] cancelled all");
        }
    }
}
