/*
 * Shows short-lived text notifications and plays notification sounds in response to Prism events.
 * The constructor's subscriptions route display, close, pause and restart requests to a six-second
 * DispatcherTimer and the notification region. Displaying sets NotificationText, navigates the
 * region to the notification view and restarts the timer; a tick removes the region's first active
 * view. Sound requests go through a shared lock and a sound flag that starts off, so nothing plays
 * until a ToggleSound event turns it on. The looping background sound uses one shared player,
 * while each one-shot sound gets its own.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Modules.UserNotification.PubSubEvents;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace JALNENIX.Modules.UserNotification.Services
{
    public class UserNotificationService : BindableBase, IUserNotificationService
    {
        private readonly IRegionManager _regionManager;
        private readonly DispatcherTimer _timer;

        /// <summary>
        /// Replaced in the constructor by a player bound to a fixed wav file; PlayBackgroundLoop
        /// starts and stops that instance.
        /// </summary>
        private SoundPlayer _backgroundLoop = new SoundPlayer();

        /// <summary>
        /// Serializes sound handlers, so a flag check and the play or stop that follows it are not
        /// interleaved with another request.
        /// </summary>
        private object _lockObj = new object();
        /// <summary>
        /// Stays false until a ToggleSound event arrives, so all sounds are silent by default.
        /// </summary>
        private bool _soundOnOff = false;

        public UserNotificationService(IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            _regionManager = regionManager;
            _timer = new DispatcherTimer();
            _timer.Tick += DispatcherTimer_Tick; //add the event handler for the timer
            _timer.Interval = new TimeSpan(0, 0, 6); //six seconds

            // Prism runs these handlers on the publisher's thread by default, so the timer and
            // region calls they make happen on whichever thread publishes.
            eventAggregator.GetEvent<CloseUserNotificationEvent>().Subscribe(CloseUserNotification);
            eventAggregator.GetEvent<DisplayUserNotificationEvent>().Subscribe(DisplayUserNotification);
            eventAggregator.GetEvent<PauseUserNotificationEvent>().Subscribe(PauseUserNotification);
            eventAggregator.GetEvent<RestartUserNotificationEvent>().Subscribe(RestartUserNotification);
            eventAggregator.GetEvent<PlaySoundNotificationEvent>().Subscribe(PlaySoundNotification);
            eventAggregator.GetEvent<PlayBackgroundLoopNotificationEvent>().Subscribe(PlayBackgroundLoop);
            eventAggregator.GetEvent<ToggleSoundNotificationEvent>().Subscribe(ToggleSound);

            _backgroundLoop = new SoundPlayer(@"C:\\Windows\\Media\\Ring02.wav");
        }

        private void DisplayUserNotification(string text)
        {
            // Stopping and then starting resets the countdown, so a new message gets the full six
            // seconds even if a previous one is still showing.
            _timer.Stop();
            _timer.Start();
            NotificationText = text;

            // Navigation can reuse the existing view, because its view model returns true from
            // IsNavigationTarget.
            _regionManager.RequestNavigate(RegionTokens.UserNotificationRegion.ToString(),
                UserNotificationModule.NotificationView);

            // Raised in addition to the setter's own notification, so bindings refresh even when
            // the text equals the previous message.
            RaisePropertyChanged(nameof(NotificationText));
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.CloseUserNotification();
        }
        
        private void CloseUserNotification()
        {
            // The timer is stopped first, so a close requested by button or swipe is not followed
            // by another close on the next tick.
            this._timer.Stop();

            // Only the first active view is removed. An empty region is left unchanged.
            if (_regionManager.Regions[RegionTokens.UserNotificationRegion.ToString()].ActiveViews.Any())
            {
                var removeView = _regionManager.Regions[RegionTokens.UserNotificationRegion.ToString()].ActiveViews.First();

                if (removeView != null)
                {
                    _regionManager.Regions[RegionTokens.UserNotificationRegion.ToString()].Remove(removeView);
                }
            }
        }

        private void PauseUserNotification()
        {
            this._timer.Stop();
        }
        private void RestartUserNotification()
        {
            this._timer.Start();
        }

        private string _notificationText;
        public string NotificationText
        {
            get { return _notificationText; }
            set
            {
                // Ordinal comparison: setting identical text raises no notification from this
                // setter.
                if (string.Equals(_notificationText, value, StringComparison.Ordinal)) return;
                _notificationText = value;
                OnPropertyChanged();
            }
        }

        #region SoundNotification

        /// <summary>
        /// This flag gates starting the background loop; a stop request always runs.
        /// </summary>
        private void ToggleSound(bool onOff)
        {
            _soundOnOff = onOff;
        }

        private void PlaySoundNotification(NotificationSound soundType)
        {
            lock (_lockObj)
            {
                if (_soundOnOff)
                {
                    // A sound type not listed below leaves the path empty, and the empty path is
                    // still passed on.
                    var fileToPlay = string.Empty;

                    switch (soundType)
                    {
                        // Both connect cases share the insert sound, both disconnect cases share
                        // the remove sound, and the two USB cases share one file.
                        case NotificationSound.CameraConnected:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Hardware Insert.wav";
                            break;
                        case NotificationSound.CameraDisconnected:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Hardware Remove.wav";
                            break;
                        case NotificationSound.PrinterConnected:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Hardware Insert.wav";
                            break;
                        case NotificationSound.PrinterDisconnected:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Hardware Remove.wav";
                            break;
                        case NotificationSound.USBInsert:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Hardware Fail.wav";
                            break;
                        case NotificationSound.USBTransferComplete:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Hardware Fail.wav";
                            break;
                        case NotificationSound.ImageDownloading:
                            fileToPlay = @"C:\\Windows\\Media\\Windows Message Nudge.wav";
                            break;
                    }

                    // PlaySoundAsync returns at its first await, so the lock is released once
                    // playback is launched, not when the sound ends.
                    this.PlaySoundAsync(fileToPlay);
                }
            }
        }

        private async void PlaySoundAsync(string wavFile)
        {
            // Each call gets a fresh player, so overlapping one-shot sounds never touch the
            // background loop player.
            var playSound = new SoundPlayer(wavFile);

            await Task.Run(() =>
            {
                // Runs on the thread pool, so loading the wav file does not block the caller's
                // thread.
                playSound.Play();
            });

            playSound.Dispose();
        }

        /// <summary>
        /// True starts the loop and false stops it. A start is ignored while sound is off.
        /// </summary>
        private void PlayBackgroundLoop(bool val)
        {
            lock(_lockObj)
            {
                if (_soundOnOff || !val)
                {
                    if (val)
                    {
                        // PlayLooping repeats the file until Stop is called on this same player.
                        _backgroundLoop.PlayLooping();
                    }
                    else
                    {
                        _backgroundLoop.Stop();
                    }
                }
            }
        }
        #endregion
    }
}
