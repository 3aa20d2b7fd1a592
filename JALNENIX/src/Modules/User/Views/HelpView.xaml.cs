using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  ///     Interaction logic for HelpView.xaml.
  /// </summary>
  public partial class HelpView : UserControl
  {
    public HelpView() => InitializeComponent();
  }
}
