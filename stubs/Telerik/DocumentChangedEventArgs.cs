// Stand-in for Telerik's DocumentChangedEventArgs, which is not available here.
using System;

namespace Telerik.Windows.Documents.Fixed
{
    /// <summary>
    /// Raised by RadPdfViewer when its document source changes.
    /// </summary>
    public class DocumentChangedEventArgs : EventArgs
    {
    }
}
