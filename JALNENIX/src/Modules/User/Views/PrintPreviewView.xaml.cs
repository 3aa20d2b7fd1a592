/*
 * WPF UserControl code-behind that only loads its content from the paired XAML and keeps no state.
 */
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using JALNENIX.Interfaces;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for PrintPreviewView.xaml.
  /// </summary>
  public partial class PrintPreviewView : UserControl
  {
    /// <summary>
    /// Named XAML elements exist only after InitializeComponent has run.
    /// </summary>
    public PrintPreviewView() => InitializeComponent();
  }
}
