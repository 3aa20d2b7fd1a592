// Stand-in for Telerik's PdfDocumentSource, which is not available here. It does not parse or render
// the document: it checks the PDF header and counts the page objects, which the stand-in viewer shows.
using System.IO;
using System.IO.Compression;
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
            byte[] data = ms.ToArray();
            string text = Encoding.Latin1.GetString(data);
            if (!text.StartsWith("%PDF-"))
            {
                throw new InvalidDataException("Not a PDF document");
            }

            PageCount = PageObject.Matches(text).Count;
            // PDF 1.5 and later may keep the page objects in compressed object streams.
            for (int i = text.IndexOf("/ObjStm"); i >= 0; i = text.IndexOf("/ObjStm", i + 1))
            {
                int start = text.IndexOf("stream", i) + "stream".Length;
                start += text[start] == '\r' ? 2 : 1;
                using ZLibStream zlib = new(new MemoryStream(data, start, data.Length - start), CompressionMode.Decompress);
                using StreamReader reader = new(zlib, Encoding.Latin1);
                PageCount += PageObject.Matches(reader.ReadToEnd()).Count;
            }
        }
    }
}
