using System.Windows.Controls;

namespace JALNENIX.Modules.Test.Views
{
    /// <summary>
    ///     Interaction logic for TestView.xaml
    /// </summary>
    public partial class TestView : UserControl
    {
        public TestView()
        {
            this.InitializeComponent();
        }
    }
}
