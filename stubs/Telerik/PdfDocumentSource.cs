// Stand-in for Telerik's PdfDocumentSource, which is not available here. It does not parse or render
// the document: it checks the PDF header and counts the page objects, which the stand-in viewer shows.
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Telerik.Windows.Documents.Fixed.FormatProviders;

namespace Telerik.Windows.Documents.Fixed
{
    /// <summary>
    /// A PDF document read from a stream, for RadPdfViewer.DocumentSource.
    /// </summary>
    public class PdfDocumentSource
    {
        private static readonly Regex PageObject = new(@"/Type\s*/Page\b");

        internal int PageCount { get; }

        public PdfDocumentSource(Stream stream, FormatProviderSettings settings)
        {
            MemoryStream ms = new();
            stream.CopyTo(ms);
            string text = Encoding.Latin1.GetString(ms.ToArray());
            if (!text.StartsWith("%PDF-"))
            {
                throw new InvalidDataException("Not a PDF document");
            }

            PageCount = PageObject.Matches(text).Count;
        }
    }
}
