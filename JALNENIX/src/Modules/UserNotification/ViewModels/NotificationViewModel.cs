/*
 * View model for the notification view. Its three commands publish close, pause and restart
 * events, which UserNotificationService handles with its timer and region. It exposes that service
 * so the view can bind to NotificationText. It accepts every navigation request, so the region
 * reuses one instance, and it keeps itself out of the navigation journal.
 */
using JALNENIX.Modules.UserNotification.PubSubEvents;
using JALNENIX.Modules.UserNotification.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.UserNotification.ViewModels
{
    public class NotificationViewModel : BindableBase, INavigationAware, IJournalAware
    {
        private readonly IEventAggregator _eventAggregator;

        public IUserNotificationService NotificationService { get; }

        public DelegateCommand CloseCommand { get; }

        public DelegateCommand PauseCommand { get; }

        public DelegateCommand RestartCommand { get; }

        public NotificationViewModel(
            IEventAggregator eventAggregator,
            IUserNotificationService userNotificationService)
        {
            this._eventAggregator = eventAggregator;
            this.NotificationService = userNotificationService;

            CloseCommand = new DelegateCommand(OnClose);
            PauseCommand = new DelegateCommand(OnPause);
            RestartCommand = new DelegateCommand(OnRestart);
        }

        private void OnClose()
        {
            _eventAggregator.GetEvent<CloseUserNotificationEvent>().Publish();
        }

        private void OnPause()
        {
            _eventAggregator.GetEvent<PauseUserNotificationEvent>().Publish();
        }

        private void OnRestart()
        {
            _eventAggregator.GetEvent<RestartUserNotificationEvent>().Publish();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets each repeated DisplayUserNotification navigation reuse this
            // instance instead of creating another.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        public bool PersistInHistory()
        {
            // Returning false keeps notifications out of back and forward history.
            return false;
        }
    }
}
