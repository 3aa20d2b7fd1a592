/*
 * Loads its XAML and scrolls each expander into view when it opens.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for SettingsView.xaml.
  /// </summary>
  public partial class SettingsView : UserControl
  {
    public SettingsView() => InitializeComponent();

    private void Expander_OnExpanded(object sender, RoutedEventArgs e)
    {
      // A sender that is not an Expander yields null, and nothing is scrolled.
      var expander = sender as Expander;
      expander?.BringIntoView();
    }
  }
}
