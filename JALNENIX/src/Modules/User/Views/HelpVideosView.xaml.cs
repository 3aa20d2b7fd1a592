using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views {
    /// <summary>
    /// Interaction logic for HelpVideosView.xaml
    /// </summary>
    public partial class HelpVideosView : UserControl {
        /// <summary>
        /// Navigated to under the name UserModule.HelpVideosView.
        /// </summary>
        public HelpVideosView() {
            InitializeComponent();
        }
    }
}
