using System.Windows.Controls;
using JALNENIX.Modules.User.ViewModels;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for TemplateOverlayView.xaml.
  /// </summary>
  public partial class TemplateOverlayView : UserControl
  {
    public TemplateOverlayView() => InitializeComponent();
  }
}
