using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for WebBrowserView.xaml
    /// </summary>
    public partial class WebBrowserView : UserControl
    {
        /// <summary>
        /// Only loads the markup; this file holds no other logic.
        /// </summary>
        public WebBrowserView()
        {
            InitializeComponent();
        }
    }
}
