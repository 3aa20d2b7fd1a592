/*
 * Code-behind for the user menu view, which only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using JALNENIX.Modules.User.ViewModels;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for UserMenuView.xaml
    /// </summary>
    public partial class UserMenuView : UserControl
    {
        public UserMenuView()
        {
            InitializeComponent();
        }
    }
}
