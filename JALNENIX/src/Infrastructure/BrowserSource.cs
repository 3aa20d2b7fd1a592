using System.Windows;
using System.Windows.Controls;

namespace JALNENIX.Infrastructure
{
    /// <summary>
    /// WebBrowser.Source cannot be bound: BrowserSource.Address="{Binding HtmlFile}" navigates the
    /// browser to each address it is given, a URL or a file path.
    /// </summary>
    public static class BrowserSource
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.RegisterAttached(
            "Address", typeof(string), typeof(BrowserSource), new PropertyMetadata(null, OnAddressChanged));

        public static string GetAddress(DependencyObject element) => (string)element.GetValue(AddressProperty);

        public static void SetAddress(DependencyObject element, string value) => element.SetValue(AddressProperty, value);

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WebBrowser browser && !string.IsNullOrEmpty((string)e.NewValue))
            {
                browser.Navigate((string)e.NewValue);
            }
        }
    }
}
