/*
 * Exposes one settable notification text that other components read and write.
 */
namespace JALNENIX.Modules.UserNotification.Services
{
    public interface IUserNotificationService
    {
        string NotificationText { get; set; }
    }
}
