using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for SdCardView.xaml.
  /// </summary>
  public partial class SdCardView : UserControl
  {
    public SdCardView() => this.InitializeComponent();
  }
}
