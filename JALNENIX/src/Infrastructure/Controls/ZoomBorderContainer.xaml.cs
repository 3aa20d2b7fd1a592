/*
 * Builds its content from the paired XAML; no behaviour is added in code.
 */
using System.Windows;
using System.Windows.Controls;

namespace JALNENIX.Infrastructure.Controls
{
    public partial class ZoomBorderContainer : UserControl
    {
        public ZoomBorderContainer()
        {
            this.InitializeComponent();
        }
    }
}
