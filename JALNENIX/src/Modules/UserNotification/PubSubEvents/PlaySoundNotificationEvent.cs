using Prism.Events;

namespace JALNENIX.Modules.UserNotification.PubSubEvents
{
    /// <summary>
    /// Play Sound Notification Event
    /// </summary>
    public class PlaySoundNotificationEvent : PubSubEvent<NotificationSound> { }
}
