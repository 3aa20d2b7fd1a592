using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Toggle Sound Notification Event
    /// </summary>
    public class ToggleSoundNotificationEvent : PubSubEvent<bool> { }
}
