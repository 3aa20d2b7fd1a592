using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views {
    /// <summary>
    /// Interaction logic for DisplayNumberImagesView.xaml
    /// </summary>
    public partial class DisplayNumberImagesView : UserControl {
        /// <summary>
        /// Navigated to under the name UserModule.DisplayNumberImagesView.
        /// </summary>
        public DisplayNumberImagesView() {
            InitializeComponent();
        }
    }
}
