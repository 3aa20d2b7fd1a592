/*
 * Loads its XAML and readies the password box each time the view is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for PasswordView.xaml.
  /// </summary>
  public partial class PasswordView : UserControl
  {
    public PasswordView() => InitializeComponent();
    private void PasswordView_OnLoaded(object sender, RoutedEventArgs e)
    {
      this.PasswordBoxControl.Focus();
      // Clearing on every load drops whatever was typed the previous time the view was shown.
      this.PasswordBoxControl.Password = "";
      this.Keyboard.IsOpen = true;
    }
  }
}
