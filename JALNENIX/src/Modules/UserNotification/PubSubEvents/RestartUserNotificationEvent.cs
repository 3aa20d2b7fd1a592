using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Restart User Notification Event
    /// </summary>
    public class RestartUserNotificationEvent : PubSubEvent { }
}
