using JALNENIX.Modules.UserNotification.Services;
using JALNENIX.Modules.UserNotification.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace JALNENIX.Modules.UserNotification
{
    /// <summary>
    /// Registers the notification service and its view. The service is created when the module
    /// initializes, so its event subscriptions exist before any notification or sound is
    /// published.
    /// </summary>
    public class UserNotificationModule : IModule
    {
        public static string NotificationView => nameof(Views.NotificationView);

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IUserNotificationService, UserNotificationService>();
            containerRegistry.RegisterForNavigation<NotificationView>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            containerProvider.Resolve<IUserNotificationService>();
        }
    }
}
