using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for TextBoxControlView.xaml.
  /// </summary>
  public partial class TextBoxControlView : UserControl
  {
    public TextBoxControlView() => this.InitializeComponent();
  }
}
