/*
 * Test view model exposing three commands. Each publishes DisplayUserNotificationEvent with its
 * own fixed text, so the notification service shows that text and starts its six-second close
 * timer. These commands give a way to trigger the notification path without any device or file
 * activity.
 */
using JALNENIX.Modules.UserNotification.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace JALNENIX.Modules.UserNotification.ViewModels
{
    public class TestNotificationViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;

        private DelegateCommand _testNotification1;
        public DelegateCommand TestNotification1
        {
            get
            {
                return _testNotification1;
            }
            private set
            {
                // Assigning the same command instance raises no change notification; each command
                // is assigned once, in the constructor.
                if (Equals(_testNotification1, value)) return;
                _testNotification1 = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand _testNotification2;
        public DelegateCommand TestNotification2
        {
            get
            {
                return _testNotification2;
            }
            private set
            {
                if (Equals(_testNotification2, value)) return;
                _testNotification2 = value;
                OnPropertyChanged();
            }
        }

        private DelegateCommand _testNotification3;
        public DelegateCommand TestNotification3
        {
            get
            {
                return _testNotification3;
            }
            private set
            {
                if (Equals(_testNotification3, value)) return;
                _testNotification3 = value;
                OnPropertyChanged();
            }
        }

        public TestNotificationViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            // Commands are created here rather than lazily, so bindings always find a non-null
            // command.
            TestNotification1 = new DelegateCommand(OnTestNotification1);
            TestNotification2 = new DelegateCommand(OnTestNotification2);
            TestNotification3 = new DelegateCommand(OnTestNotification3);
        }

        private void OnTestNotification1()
        {
            // Publishing while a notification is already showing replaces its text and restarts
            // the timer rather than stacking a second notification.
            _eventAggregator.GetEvent<DisplayUserNotificationEvent>().Publish("Testing User Notification 1.");
        }

        private void OnTestNotification2()
        {
            _eventAggregator.GetEvent<DisplayUserNotificationEvent>().Publish("Testing User Notification 2.");
        }

        private void OnTestNotification3()
        {
            _eventAggregator.GetEvent<DisplayUserNotificationEvent>().Publish("Testing User Notification 3.");
        }
    }
}
