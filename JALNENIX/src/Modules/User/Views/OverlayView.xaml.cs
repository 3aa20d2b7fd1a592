using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for OverlayView.xaml.
  /// </summary>
  public partial class OverlayView : UserControl
  {
    public OverlayView() => InitializeComponent();
  }
}
