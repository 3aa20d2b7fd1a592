using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for ImageQueueView.xaml.
  /// </summary>
  public partial class ImageQueueView : UserControl
  {
    public ImageQueueView() => this.InitializeComponent();
  }
}
