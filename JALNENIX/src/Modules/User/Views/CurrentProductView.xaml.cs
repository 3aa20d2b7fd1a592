using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for CurrentProductView.xaml
    /// </summary>
    public partial class CurrentProductView : UserControl
    {
        /// <summary>
        /// Placed into CurrentProductRegion by UserModule when it initializes.
        /// </summary>
        public CurrentProductView()
        {
            InitializeComponent();
        }
    }
}
