/*
 * WPF UserControl code-behind whose only work is building its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for StorageControlView.xaml.
  /// </summary>
  public partial class StorageControlView : UserControl
  {
    /// <summary>
    /// The constructor adds no setup beyond the XAML.
    /// </summary>
    public StorageControlView() => this.InitializeComponent();

  }

}
