/*
 * On a double-click, asks the data context to show the password dialog; nothing happens if the
 * data context is not an AppLogoViewModel.
 */
using System.Windows.Controls;
using System.Windows.Input;
using JALNENIX.Modules.User.ViewModels;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for AppLogoView.xaml
    /// </summary>
    public partial class AppLogoView : UserControl
    {
        public AppLogoView()
        {
            InitializeComponent();
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (DataContext as AppLogoViewModel)?.ShowPasswordDialog();
        }
    }
}
