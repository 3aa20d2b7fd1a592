using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for BiometricResultView.xaml
    /// </summary>
    public partial class BiometricResultView : UserControl
    {
        /// <summary>
        /// Navigated to under the name UserModule.BiometricResultView.
        /// </summary>
        public BiometricResultView()
        {
            InitializeComponent();
        }
    }
}
