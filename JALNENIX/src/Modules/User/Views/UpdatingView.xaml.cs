using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
    /// <summary>
    /// Interaction logic for UpdatingView.xaml
    /// </summary>
    public partial class UpdatingView : UserControl
    {
        /// <summary>
        /// Only loads the markup; this file holds no other logic.
        /// </summary>
        public UpdatingView()
        {
            InitializeComponent();
        }
    }
}
