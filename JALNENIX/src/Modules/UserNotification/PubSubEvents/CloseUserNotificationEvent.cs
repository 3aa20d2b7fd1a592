using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Close User Notification Event
    /// </summary>
    public class CloseUserNotificationEvent : PubSubEvent { }
}
