// Stand-in for Prism 7 (WPF), which is not available here: ViewModelLocator.AutoWireViewModel.
using System;
using System.Windows;

namespace Prism.Mvvm
{
    /// <summary>
    /// AutoWireViewModel="True" gives a view the view model named after it, created by the
    /// container: X.Views.NameView gets X.ViewModels.NameViewModel, X.MainWindow gets
    /// X.MainWindowViewModel. A view without such a type is left as it is.
    /// </summary>
    public static class ViewModelLocator
    {
        /// <summary>
        /// Creates a view model; set by PrismApplication to resolve from the container.
        /// </summary>
        internal static Func<Type, object> ViewModelFactory { get; set; }

        public static readonly DependencyProperty AutoWireViewModelProperty =
            DependencyProperty.RegisterAttached("AutoWireViewModel", typeof(bool), typeof(ViewModelLocator),
                new PropertyMetadata(false, AutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoWireViewModelProperty, value);
        }

        private static void AutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue || !(d is FrameworkElement view))
            {
                return;
            }

            var viewType = view.GetType();
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            var viewModelType = viewType.Assembly.GetType(name);
            if (viewModelType != null)
            {
                view.DataContext = ViewModelFactory(viewModelType);
            }
        }
    }
}
