using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for TemplatesView.xaml.
  /// </summary>
  public partial class TemplatesView : UserControl
  {
    public TemplatesView() => InitializeComponent();
  }
}
