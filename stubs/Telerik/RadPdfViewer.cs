// Stand-in for Telerik's RadPdfViewer, which is not available here. A PDF viewer is a renderer: this
// one does not draw the pages, it shows the document plainly as its page count, scaled by ScaleFactor.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Telerik.Windows.Documents.Fixed;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows the PDF document set in DocumentSource and raises DocumentChanged when it changes.
    /// </summary>
    public class RadPdfViewer : ContentControl
    {
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(
            nameof(DocumentSource), typeof(PdfDocumentSource), typeof(RadPdfViewer), new PropertyMetadata(null, OnDocumentSourceChanged));

        private readonly TextBlock _textBlock = new() { FontSize = 16, Margin = new Thickness(10) };
        private double _scaleFactor = 1;

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public RadPdfViewer()
        {
            Content = new ScrollViewer
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = _textBlock
            };
        }

        public PdfDocumentSource DocumentSource
        {
            get => (PdfDocumentSource)GetValue(DocumentSourceProperty);
            set => SetValue(DocumentSourceProperty, value);
        }

        public double ScaleFactor
        {
            get => _scaleFactor;
            set
            {
                _scaleFactor = value;
                _textBlock.LayoutTransform = new ScaleTransform(value, value);
            }
        }

        private static void OnDocumentSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadPdfViewer viewer = (RadPdfViewer)d;
            PdfDocumentSource source = (PdfDocumentSource)e.NewValue;
            viewer._textBlock.Text = source == null ? "" : $"PDF document, {source.PageCount} page(s)";
            viewer.DocumentChanged?.Invoke(viewer, new DocumentChangedEventArgs());
        }
    }
}
