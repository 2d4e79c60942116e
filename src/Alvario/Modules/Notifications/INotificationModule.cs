/*
 * Module contract for scheduling local notifications and for cancelling or clearing them all at
 * once.
 */
using Alvario.Modules.Core;

namespace Alvario.Modules.Notifications
{
    public interface INotificationModule : IModule
    {
        void ScheduleLocalNotification(UniqueNotification notification);

        void CancelAllLocalNotifications();

        void ClearAllNotifications();
    }
}
