/*
 * Loads its XAML and sets the PDF viewer's zoom on each document change.
 */
using System.Windows.Controls;
using Telerik.Windows.Documents.Fixed;

namespace JALNENIX.Modules.User.Views
{
  /// <summary>
  /// Interaction logic for PdfView.xaml.
  /// </summary>
  public partial class PdfView : UserControl
  {
    public PdfView() => this.InitializeComponent();
    private void RadPdfViewerControl_OnDocumentChanged(object sender, DocumentChangedEventArgs e)
    {
      // A new document therefore always opens at 1.4, whatever zoom was used before.
      this.RadPdfViewerControl.ScaleFactor = 1.4;
    }
  }
}
