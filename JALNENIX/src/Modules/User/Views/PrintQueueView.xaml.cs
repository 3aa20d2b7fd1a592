/*
 * Loads its XAML and resets the print queue tabs on load.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using JALNENIX.Interfaces;
using JALNENIX.Modules.User.Models;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for PrintQueueView.xaml.
  /// </summary>
  public partial class PrintQueueView : UserControl
  {
    public PrintQueueView() => InitializeComponent();
    /// <summary>
    /// Loaded fires again whenever the view rejoins the visual tree, discarding any earlier tab
    /// choice.
    /// </summary>
    private void PrintQueueView_OnLoaded(object sender, RoutedEventArgs e) => this.TabControlPrintQueue.SelectedIndex = 0;
  }
}
