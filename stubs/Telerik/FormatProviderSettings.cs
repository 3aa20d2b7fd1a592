// Stand-in for Telerik's PDF format provider settings, which are not available here: the stand-in
// PdfDocumentSource always reads the whole document, so the reading mode is only accepted.
namespace Telerik.Windows.Documents.Fixed.FormatProviders
{
    /// <summary>
    /// How a PDF document is read.
    /// </summary>
    public enum ReadingMode
    {
        AllAtOnce
    }

    /// <summary>
    /// Settings for loading a PDF document.
    /// </summary>
    public class FormatProviderSettings
    {
        public FormatProviderSettings(ReadingMode readingMode)
        {
        }
    }
}
