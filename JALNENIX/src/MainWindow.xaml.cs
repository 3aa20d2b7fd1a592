using System.Windows;

namespace JALNENIX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shell window, resolved from the container by App.CreateShell.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
