using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alvario.Modules.Notifications
{
    /// <summary>
    /// Keeps the schedule of local notifications. No device shows them here, so each one that is
    /// scheduled or cancelled is written to the log.
    /// </summary>
    public class NotificationModule : INotificationModule
    {
        private readonly Dictionary<uint, UniqueNotification> scheduled = new Dictionary<uint, UniqueNotification>();

        public void ScheduleLocalNotification(UniqueNotification notification)
        {
            scheduled[notification.RequestCode] = notification;
            Debug.Log("Notification scheduled: " + notification.FireDateTime + " " + notification.ActionButtonText + " - " + notification.NotificationText);
        }

        public void CancelAllLocalNotifications()
        {
            foreach (var notification in scheduled.Values)
            {
                Debug.Log("Notification cancelled: " + notification.FireDateTime + " " + notification.ActionButtonText);
            }
            scheduled.Clear();
        }

        /// <summary>
        /// Removes the notifications that have already fired.
        /// </summary>
        public void ClearAllNotifications()
        {
            var fired = new List<uint>();
            foreach (var notification in scheduled.Values)
            {
                if (notification.FireDateTime <= DateTime.Now)
                {
                    fired.Add(notification.RequestCode);
                }
            }
            foreach (var requestCode in fired)
            {
                scheduled.Remove(requestCode);
            }
        }

        public void OnRegister()
        {
        }

        public void OnGameInitialized()
        {
        }

        public void Dispose()
        {
        }
    }
}
