/*
 * Plays the view model's video file in a MediaElement and drives its playback controls. Loaded
 * hides the controls, sets the source, starts playback and starts a one-second timer. MediaOpened
 * then sizes the progress slider to the clip length and shows the controls. Each timer tick moves
 * the slider and time label to the current position and resets the view model's timeout, except
 * while the user drags the slider. Slider changes seek the media, and Unloaded stops the timer and
 * releases the media.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using JALNENIX.Modules.User.ViewModels;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for VideoView.xaml
    /// </summary>
    public partial class VideoView : UserControl
    {
        /// <summary>
        /// A new timer is created on each Loaded that has a view model, and it ticks once a second
        /// until Unloaded stops it.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// True from drag start to drag completion, so timer ticks do not pull the thumb away from
        /// the user.
        /// </summary>
        private bool _isDragging;

        public VideoView()
        {
            InitializeComponent();
        }

        private void MediaElementControl_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // NaturalDuration has no TimeSpan when the length is unknown; the controls then stay
            // collapsed from Loaded.
            if (MediaElementControl.NaturalDuration.HasTimeSpan)
            {
                TimeSpan timeSpan = MediaElementControl.NaturalDuration.TimeSpan;
                SliderProgress.Maximum = timeSpan.TotalSeconds;
                SliderProgress.SmallChange = 1.0;
                // A tenth of the clip, capped at 10 seconds: a 60 s clip gives 6 and a 300 s clip
                // gives 10.
                SliderProgress.LargeChange = Math.Min(10, timeSpan.TotalSeconds / 10);
                TextBlockCurrentTime.Text = $"{MediaElementControl.Position.Minutes:00}:{MediaElementControl.Position.Seconds:00}";
                // Only minutes and seconds are shown, so hours drop out: a 1:05:30 clip reads
                // 05:30.
                TextBlockTotalTime.Text = $"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";
                ButtonPause.Visibility = Visibility.Visible;
                ButtonPlay.Visibility = Visibility.Hidden;
                GridControl.Visibility = Visibility.Visible;
                GridVolumeControl.Visibility = Visibility.Visible;
                StackPanelProgress.Visibility = Visibility.Visible;
            }
        }

        private void MediaElementControl_OnMediaEnded(object sender, RoutedEventArgs e)
        {
            // Stop resets the position to the start; the pause and play buttons keep their current
            // visibility.
            MediaElementControl.Stop();
        }

        private void VideoView_OnLoaded(object sender, RoutedEventArgs e)
        {
            GridControl.Visibility = Visibility.Collapsed;
            GridVolumeControl.Visibility = Visibility.Collapsed;
            StackPanelProgress.Visibility = Visibility.Collapsed;

            VideoViewModel vm = (VideoViewModel)DataContext;
            if (vm != null)
            {
                // The Uri constructor throws on a relative string, so VideoFile must be an
                // absolute path or URI.
                MediaElementControl.Source = new Uri(vm.VideoFile);
                MediaElementControl.Play();

                _dispatcherTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(1)
                };

                _dispatcherTimer.Tick += DispatcherTimer_Tick;
                _dispatcherTimer.Start();
            }
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (!_isDragging)
            {
                // Setting Value raises ValueChanged, which seeks the media to the same position it
                // was just read from.
                SliderProgress.Value = MediaElementControl.Position.TotalSeconds;
                TextBlockCurrentTime.Text = $"{MediaElementControl.Position.Minutes:00}:{MediaElementControl.Position.Seconds:00}";
                ((VideoViewModel)DataContext)?.ResetTimeout();
            }
        }

        private void SliderProgress_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TimeSpan ts = TimeSpan.FromSeconds(e.NewValue);
            // Each thumb move changes Value, so seeking happens live during a drag and not only
            // when it completes.
            MediaElementControl.Position = ts;
            TextBlockCurrentTime.Text = $"{ts.Minutes:00}:{ts.Seconds:00}";
        }

        private void SliderProgress_OnDragStarted(object sender, DragStartedEventArgs e)
        {
            _isDragging = true;
        }

        private void SliderProgress_OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            _isDragging = false;
        }

        private void ButtonPause_OnClick(object sender, RoutedEventArgs e)
        {
            ButtonPause.Visibility = Visibility.Hidden;
            ButtonPlay.Visibility = Visibility.Visible;
            MediaElementControl.Pause();
        }

        private void ButtonPlay_OnClick(object sender, RoutedEventArgs e)
        {
            ButtonPause.Visibility = Visibility.Visible;
            ButtonPlay.Visibility = Visibility.Hidden;
            MediaElementControl.Play();
        }

        private void ButtonRewind_OnClick(object sender, RoutedEventArgs e)
        {
            TimeSpan ts = TimeSpan.FromSeconds(MediaElementControl.Position.TotalSeconds);
            // Steps back 5 seconds from the current position; fast forward below steps ahead by
            // the same amount.
            MediaElementControl.Position = ts.Add(-TimeSpan.FromSeconds(5));
        }

        private void ButtonFastForward_OnClick(object sender, RoutedEventArgs e)
        {
            TimeSpan ts = TimeSpan.FromSeconds(MediaElementControl.Position.TotalSeconds);
            MediaElementControl.Position = ts.Add(TimeSpan.FromSeconds(5));
        }

        private void VideoView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stop, Close and clearing Source release the media when the view leaves; Loaded
            // starts a new timer on the next visit.
            _dispatcherTimer?.Stop();
            MediaElementControl.Stop();
            MediaElementControl.Close();
            MediaElementControl.Source = null;
        }

        private void SliderVolume_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value goes straight to MediaElement volume, which runs from 0 to 1.
            MediaElementControl.Volume = SliderVolume.Value;

            if (SliderVolume.Value > 0)
            {
                ButtonVolumeOff.Visibility = Visibility.Hidden;
                ButtonVolumeOn.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonVolumeOff.Visibility = Visibility.Visible;
                ButtonVolumeOn.Visibility = Visibility.Hidden;
            }
        }

        private void ButtonVolumeOff_OnClick(object sender, RoutedEventArgs e)
        {
            ButtonVolumeOff.Visibility = Visibility.Hidden;
            ButtonVolumeOn.Visibility = Visibility.Visible;
            // Unmuting restores the slider's value, because muting changes only the element's
            // volume.
            MediaElementControl.Volume = SliderVolume.Value;
        }

        private void ButtonVolumeOn_OnClick(object sender, RoutedEventArgs e)
        {
            ButtonVolumeOff.Visibility = Visibility.Visible;
            ButtonVolumeOn.Visibility = Visibility.Hidden;
            // Muting zeroes the volume without moving the slider, so the slider keeps the level to
            // return to.
            MediaElementControl.Volume = 0;
        }
    }
}
