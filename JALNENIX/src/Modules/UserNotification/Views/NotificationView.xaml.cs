/*
 * Code-behind for a swipeable notification card. Touch handlers move ContainerGrid horizontally
 * through its MatrixTransform and raise three bubbling routed events. A touch down raises
 * PauseNotification. A touch leave without a close raises RestartNotification and slides the card
 * back. Dragging more than 200 units either way raises CloseNotification and sets _isClosing,
 * after which touch leaves no longer restart or reset the card. The routed events bubble up the
 * element tree to any ancestor that handles them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JALNENIX.Modules.UserNotification.Views
{
    public partial class NotificationView : UserControl
    {
        /// <summary>
        /// Set when a close is raised and never cleared in this class, so every later touch leave
        /// skips the restart and the reset.
        /// </summary>
        private bool _isClosing;

        public NotificationView()
        {
            InitializeComponent();
        }

        public static readonly RoutedEvent CloseNotificationEvent = 
            EventManager.RegisterRoutedEvent("CloseNotification", 
                RoutingStrategy.Bubble, 
                typeof(RoutedEventHandler), 
                typeof(NotificationView));

        public event RoutedEventHandler CloseNotification
        {
            add { AddHandler(CloseNotificationEvent, value); }
            remove { RemoveHandler(CloseNotificationEvent, value); }
        }

        void RaiseCloseNotificationEvent()
        {
            _isClosing = true;
            RoutedEventArgs eventArgs = new RoutedEventArgs(NotificationView.CloseNotificationEvent);
            RaiseEvent(eventArgs);
        }

        public static readonly RoutedEvent PauseNotificationTimerEvent = 
            EventManager.RegisterRoutedEvent("PauseNotification", 
                RoutingStrategy.Bubble, 
                typeof(RoutedEventHandler), 
                typeof(NotificationView));

        public event RoutedEventHandler PauseNotification
        {
            add { AddHandler(PauseNotificationTimerEvent, value); }
            remove { RemoveHandler(PauseNotificationTimerEvent, value); }
        }

        void RaisePauseNotificationEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(NotificationView.PauseNotificationTimerEvent);
            RaiseEvent(eventArgs);
        }

        public static readonly RoutedEvent RestartNotificationTimerEvent = 
            EventManager.RegisterRoutedEvent("RestartNotification", 
                RoutingStrategy.Bubble, 
                typeof(RoutedEventHandler), 
                typeof(NotificationView));

        public event RoutedEventHandler RestartNotification
        {
            add { AddHandler(RestartNotificationTimerEvent, value); }
            remove { RemoveHandler(RestartNotificationTimerEvent, value); }
        }

        void RaiseRestartNotificationEvent()
        {
            RoutedEventArgs eventArgs = new RoutedEventArgs(NotificationView.RestartNotificationTimerEvent);
            RaiseEvent(eventArgs);
        }

        private void Grid_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Measures manipulation relative to this control; marking the event handled keeps it
            // from routing further.
            e.ManipulationContainer = this;
            e.Handled = true;
        }

        private void Grid_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Once inertia begins, the manipulation is completed, but this final delta is still
            // applied below.
            if (e.IsInertial)
            {
                e.Complete();
            }

            // translate
            var grid = ContainerGrid;
            // Requires RenderTransform to be a MatrixTransform, since any other type fails this
            // cast.
            var matrix = ((MatrixTransform)grid.RenderTransform).Matrix;
            // Only horizontal movement is applied; the vertical delta is ignored.
            matrix.Translate(e.DeltaManipulation.Translation.X, 0);
            grid.RenderTransform = new MatrixTransform(matrix);
            grid.RenderTransform.TransformBounds(new Rect(grid.RenderSize));

            // The accumulated offset is checked in both directions. For example, 210 or -205
            // closes the card, while 150 does not.
            if (System.Math.Abs(matrix.OffsetX) > 200)
            {
                this.RaiseCloseNotificationEvent();
            }
        }

        private void Grid_InertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
        {
            // decrease the speed of the inertia.
            e.TranslationBehavior.DesiredDeceleration = 0.00096;
            e.Handled = true;
        }

        private void Grid_TouchDown(object sender, TouchEventArgs e)
        {
            // Every touch down pauses the timer, including one that starts a swipe.
            this.RaisePauseNotificationEvent();
        }

        private void Grid_TouchLeave(object sender, TouchEventArgs e)
        {
            if (!this._isClosing)
            {
                this.RaiseRestartNotificationEvent();
                this.ResetPosition();
            }
        }

        /// <summary>
        /// Steps the card back toward zero. Each pass moves 0.15: 0.1 from Translate and 0.05 from
        /// the direct change. An offset of 30 therefore takes 200 passes and can end up to 0.15
        /// past zero.
        /// </summary>
        private void ResetPosition()
        {
            var grid = ContainerGrid;
            var matrix = ((MatrixTransform)grid.RenderTransform).Matrix;
            grid.RenderTransform.TransformBounds(new Rect(grid.RenderSize));

            // Offsets within ±0.1 are left as they are.
            if (matrix.OffsetX > 0.1)
            {
                while (matrix.OffsetX > 0)
                {
                    matrix.Translate(-0.1, 0);
                    grid.RenderTransform = new MatrixTransform(matrix);
                    // Forces a layout pass after each step, so each intermediate transform is
                    // measured and arranged.
                    this.UpdateLayout();
                    matrix.OffsetX -= 0.05;
                }
            }

            if (matrix.OffsetX < -0.1)
            {
                while (matrix.OffsetX < 0)
                {
                    matrix.Translate(0.1, 0);
                    grid.RenderTransform = new MatrixTransform(matrix);
                    this.UpdateLayout();
                    matrix.OffsetX += 0.05;
                }
            }
        }
    }
}
