/*
 * Code-behind for the test notification view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace JALNENIX.Modules.UserNotification.Views
{
    public partial class TestNotificationView : UserControl
    {
        public TestNotificationView()
        {
            InitializeComponent();
        }
    }
}
