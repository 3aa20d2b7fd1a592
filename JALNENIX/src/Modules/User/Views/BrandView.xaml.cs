using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for BrandView.xaml
    /// </summary>
    public partial class BrandView : UserControl
    {
        /// <summary>
        /// Navigated to under the name UserModule.BrandView.
        /// </summary>
        public BrandView()
        {
            InitializeComponent();
        }
    }
}
