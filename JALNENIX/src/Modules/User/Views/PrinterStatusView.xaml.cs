using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for PrinterStatusView.xaml.
  /// </summary>
  public partial class PrinterStatusView : UserControl
  {
    public PrinterStatusView() => this.InitializeComponent();
  }
}
