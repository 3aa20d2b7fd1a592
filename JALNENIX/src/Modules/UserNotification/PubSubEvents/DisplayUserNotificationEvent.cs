using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Display User Notification Event
    /// </summary>
    public class DisplayUserNotificationEvent : PubSubEvent<string> { }
}
