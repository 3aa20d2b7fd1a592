/*
 * Shows a confirmation popup when the overlay is clicked and closes it when the user answers or
 * after 30 seconds, whichever comes first. The click handler starts the shared timer and navigates
 * the popup region to the confirmation view, passing OnConfirmation as its callback. Both the
 * callback and the timer tick stop the timer and deactivate that view on the UI dispatcher. Each
 * change of IsActive publishes the new state on the background-loop event, and going inactive also
 * stops the timer so a pending timeout cannot fire later.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class OverlayViewModel : BindableBase, IActiveAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// A single timer shared by the click, answer, tick and activation handlers; at Background
        /// priority its tick is queued behind higher-priority dispatcher work.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer;
        private bool _isActive;

        public DelegateCommand MouseDownCommand { get; }

        public OverlayViewModel(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            MouseDownCommand = new DelegateCommand(OnMouseDown);
            _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(30) };
            _dispatcherTimer.Tick += DispatcherTimerOnTick;
            // The view model listens to its own event, so changes raised through the IsActive
            // setter reach OverlayViewModel_IsActiveChanged.
            IsActiveChanged += OverlayViewModel_IsActiveChanged;
        }

        private void OnMouseDown()
        {
            // The timer starts before the popup is requested, so the 30 seconds count from the
            // click.
            _dispatcherTimer.Start();
            NavigationParameters parameters = new();
            ConfirmationMessageNavParam confirmationMessageNavParam = new()
            {
                ResponseCallback = OnConfirmation,
                Key = "ProcessMessage",
                PrimaryButton = "Ok"
            };
            // The parameter is keyed by the full name of its type, as the other confirmation
            // popups in this module are.
            parameters.Add(typeof(ConfirmationMessageNavParam).ToString(), confirmationMessageNavParam);
            _regionManager.RequestNavigate(RegionTokens.PopupMessageRegion.ToString(), UserModule.ConfirmationMessageView, parameters);
        }

        private void OnConfirmation(bool response)
        {
            _dispatcherTimer.Stop();
            HidePopup();
        }

        private void DispatcherTimerOnTick(object? sender, EventArgs e)
        {
            _dispatcherTimer.Stop();
            HidePopup();
        }

        private void HidePopup()
        {
            // Invoke waits until the deactivation has run on the UI thread, so the call works from
            // both the timer tick and the popup callback.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion, UserModule.ConfirmationMessageView);
                });
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // The early return means IsActiveChanged fires only on a real transition.
                if (_isActive == value) return;
                SetProperty(ref _isActive, value, RaiseIsActiveChanged);
            }
        }

        public bool KeepAlive => true;

        public event EventHandler IsActiveChanged;

        protected virtual void RaiseIsActiveChanged()
        {
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The published value is the new active state; only deactivation also stops the timer.
        /// </summary>
        private void OverlayViewModel_IsActiveChanged(object? sender, EventArgs e)
        {
            if (IsActive)
            {
                _eventAggregator.GetEvent<UserNotification.PubSubEvents.PlayBackgroundLoopNotificationEvent>().Publish(true);
            }
            else
            {
                _eventAggregator.GetEvent<UserNotification.PubSubEvents.PlayBackgroundLoopNotificationEvent>().Publish(false);
                _dispatcherTimer.Stop();
            }
        }
    }
}
