using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for ImageSelectionView.xaml.
  /// </summary>
  public partial class ImageSelectionView : UserControl
  {
    public ImageSelectionView() => this.InitializeComponent();
  }
}
