/*
 * Code-behind with no logic of its own; the constructor only loads the XAML-defined layout.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NLog;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for TemplateEditView.xaml.
  /// </summary>
  public partial class TemplateEditView : UserControl
  {
    public TemplateEditView() => this.InitializeComponent();
  }
}
