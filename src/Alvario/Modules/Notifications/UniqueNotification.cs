using System;

namespace Alvario.Modules.Notifications
{
    /// <summary>
    /// A local notification; a notification with the same request code replaces it.
    /// </summary>
    public class UniqueNotification
    {
        public string ActionButtonText { get; set; }

        public string NotificationText { get; set; }

        public DateTime FireDateTime { get; set; }

        public uint RequestCode { get; set; }
    }
}
