using System.Windows.Controls;

namespace JALNENIX.Modules.Camera.Views
{
    /// <summary>
    ///     Interaction logic for CameraStatusView.xaml
    /// </summary>
    public partial class CameraStatusView : UserControl
    {
        /// <summary>
        /// Loads the XAML only and has no code-behind logic.
        /// </summary>
        public CameraStatusView()
        {
            this.InitializeComponent();
        }
    }
}
