using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Play Background Loop Notification Event
    /// </summary>
    public class PlayBackgroundLoopNotificationEvent : PubSubEvent<bool> { }
}
