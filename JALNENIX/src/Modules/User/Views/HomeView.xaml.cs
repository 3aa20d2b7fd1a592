using System.Windows.Controls;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for HomeView.xaml.
  /// </summary>
  public partial class HomeView : UserControl
  {
    public HomeView() => this.InitializeComponent();
  }
}
