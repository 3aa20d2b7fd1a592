using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Pause User Notification Event
    /// </summary>
    public class PauseUserNotificationEvent : PubSubEvent { }
}
