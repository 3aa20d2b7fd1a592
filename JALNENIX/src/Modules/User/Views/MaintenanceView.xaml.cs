/*
 * Loads its XAML and routes a control double-click to the view model's ResetPassword.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JALNENIX.Modules.User.ViewModels;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for MaintenanceView.xaml.
  /// </summary>
  public partial class MaintenanceView : UserControl
  {
    public MaintenanceView() => this.InitializeComponent();

    /// <summary>
    /// A null DataContext skips the call; a DataContext of any other type makes the cast throw.
    /// </summary>
    private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) =>
      ((MaintenanceViewModel)this.DataContext)?.ResetPassword();
  }
}
