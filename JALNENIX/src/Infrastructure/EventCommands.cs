/*
 * Connects element events to DataContext commands by reflection: the first Map value is split into
 * Event=Command pairs, and each event is found on the element's runtime type and gets a Handler
 * that holds the element and the command name. The Handler reads the DataContext only when the
 * event fires, so the DataContext may be set after the map.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace JALNENIX.Infrastructure
{
    /// <summary>
    /// Lets a view's events run its view model's commands:
    /// EventCommands.Map="Loaded=WindowLoadedCommand;MouseMove=MouseMoveCommand" makes each named
    /// event of the element run the command of that name on the element's DataContext.
    /// </summary>
    public static class EventCommands
    {
        public static readonly DependencyProperty MapProperty = DependencyProperty.RegisterAttached(
            "Map", typeof(string), typeof(EventCommands), new PropertyMetadata(null, OnMapChanged));

        public static string GetMap(DependencyObject element) => (string)element.GetValue(MapProperty);

        public static void SetMap(DependencyObject element, string value) => element.SetValue(MapProperty, value);

        /// <summary>
        /// The map is read once, when XAML sets it.
        /// </summary>
        private static void OnMapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A later change to Map, or clearing it, is ignored, so handlers are neither added
            // twice nor removed.
            if (!(d is FrameworkElement element) || e.OldValue != null || e.NewValue == null)
            {
                return;
            }

            foreach (string pair in ((string)e.NewValue).Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                EventInfo eventInfo = element.GetType().GetEvent(parts[0].Trim());
                var handler = new Handler { Element = element, CommandName = parts[1].Trim() };
                // Run's (object, EventArgs) signature binds to any handler type whose arguments
                // derive from EventArgs, such as RoutedEventHandler.
                eventInfo.AddEventHandler(element, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler, typeof(Handler).GetMethod(nameof(Handler.Run))));
            }
        }

        private class Handler
        {
            public FrameworkElement Element { get; set; }
            public string CommandName { get; set; }

            public void Run(object sender, EventArgs e)
            {
                object viewModel = Element.DataContext;
                // A missing DataContext, a missing property, a value that is not a command, or
                // CanExecute returning false all leave the event without effect.
                if (viewModel?.GetType().GetProperty(CommandName)?.GetValue(viewModel) is ICommand command && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            }
        }
    }
}
