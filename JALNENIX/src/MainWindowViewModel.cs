/*
 * Drives the main window's kiosk-style behaviour. A one-second timer compares the shared
 * last-activity time on IUserSettingsService against the configured AcceptTimeout. When the limit
 * passes, it publishes TimeoutEvent, closes the dialog and popup regions and navigates home. Mouse
 * movement resets that time. Two pub/sub events control the window: ProcessEvent sets whether it
 * stays topmost, and ImageProcessingEvent shows or hides the overlay view. When the window loads,
 * it runs a test print unless a scheduled reboot is pending, loads session images, and applies the
 * brightness and scale from the general settings.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules;
using JALNENIX.Modules.User;
using JALNENIX.Modules.User.Services;
using JALNENIX.Modules.User.ViewModels;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX
{
    public class MainWindowViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISettingsService _settingsService;
        private readonly IUserSettingsService _userSettingsService;

        public DelegateCommand MouseMoveCommand { get; }
        public DelegateCommand WindowLoadedCommand { get; }
        /// <summary>
        /// Starts true, so the window is topmost until a ProcessEvent sets it otherwise.
        /// </summary>
        private bool _topmostValue = true;
        public bool TopmostValue
        {
            get { return _topmostValue; }
            set
            {
                // Change notification is raised only when the value actually changes.
                if (_topmostValue == value)
                    return;

                _topmostValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TopmostValue)));
            }
        }

        public MainWindowViewModel(IRegionManager regionManager, IEventAggregator eventAggregator, ISettingsService settingsService, IUserSettingsService userSettingsService)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _settingsService = settingsService;
            _userSettingsService = userSettingsService;
     
            MouseMoveCommand = new DelegateCommand(MouseMoved);
            WindowLoadedCommand = new DelegateCommand(OnWindowLoaded);

            // The one-second interval limits precision: a timeout fires up to about a second after
            // the limit passes.
            var timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
            // Seeds the activity time at construction, so the first tick measures from now and not
            // from an unset value.
            _userSettingsService.Timeout = DateTime.Now;
            timer.Tick += OnIdleTimerTick;
            timer.Start();
           
            eventAggregator.GetEvent<ProcessEvent>().Subscribe(OnProcess);
            eventAggregator.GetEvent<ImageProcessingEvent>().Subscribe(OnImageProcessing);
        }

        private void MouseMoved()
        {
            // Any mouse movement counts as activity and restarts the idle countdown.
            _userSettingsService.Timeout = DateTime.Now;
        }

        private void OnWindowLoaded()
        {
            var userService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUserService>();
            var userSettingsService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IUserSettingsService>();
            var generalSettingsService= CommonServiceLocator.ServiceLocator.Current.GetInstance<ISettingsService>();

            // The test print is skipped when the start follows a scheduled reboot; session images,
            // brightness and scale are applied either way.
            if (!userSettingsService.IsScheduledReboot())
                userService.TestPrint();
            userService.LoadSessionImages();
            SystemHelper.SetBrightness(generalSettingsService.SettingsModelValue.ScreenBrightness);
            SystemHelper.SetScale(generalSettingsService.SettingsModelValue.Scale);

        }

        private void OnIdleTimerTick(object? sender, object e)
        {
            //return if idle time is off
            if (_settingsService.SettingsModelValue.AcceptTimeout == 0)
                return;

            // idle timeout should not work on the homeview, unless the password dialog is on
            if (ViewManager.IsActive(_regionManager, RegionTokens.HomeRegion, UserModule.HomeView) && !ViewManager.IsActive(_regionManager, RegionTokens.DialogRegion, UserModule.PasswordView)) return;

            // AcceptTimeout is compared as seconds. With AcceptTimeout 60 and the last move 61
            // seconds ago, 61 > 60 and the timeout runs; at exactly 60 it does not.
            if (DateTime.Now.Subtract(_userSettingsService.Timeout).TotalSeconds > _settingsService.SettingsModelValue.AcceptTimeout)
            {
                if (Application.Current.Dispatcher != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The activity time is reset first, so the next tick does not fire the
                        // timeout again straight away.
                        _userSettingsService.Timeout = DateTime.Now;
                        _eventAggregator.GetEvent<TimeoutEvent>().Publish();
                        ViewManager.Deactivate(_regionManager, RegionTokens.DialogRegion);
                        ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion);
                        _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
                    });
                }
            }
        }

        private void OnProcess(bool topmost)
        {
            TopmostValue = topmost;
            // Raises a second notification even when the setter saw no change, so bindings re-read
            // the value on every ProcessEvent.
            RaisePropertyChanged(nameof(TopmostValue));
        }

        private void OnImageProcessing(bool value)
        {
            if (Application.Current.Dispatcher != null)
            {
                // Region changes run through the dispatcher so they happen on the UI thread,
                // whichever thread published the event.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Navigates only when the overlay is not already showing, so repeated true
                    // events do not navigate again.
                    if (value && !ViewManager.IsActive(_regionManager, RegionTokens.OverlayRegion, UserModule.OverlayView))
                    {
                        _regionManager.RequestNavigate(RegionTokens.OverlayRegion.ToString(), UserModule.OverlayView);
                    }
                    else if (!value && ViewManager.IsActive(_regionManager, RegionTokens.OverlayRegion, UserModule.OverlayView))
                    {
                        // Any popup message is closed together with the overlay.
                        ViewManager.Deactivate(_regionManager, RegionTokens.PopupMessageRegion);
                        ViewManager.Deactivate(_regionManager, RegionTokens.OverlayRegion);
                    }
                });
            }
        }
    }
}
