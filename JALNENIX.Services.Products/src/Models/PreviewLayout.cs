/*
 * Plain settings holder for the preview image: pixel size, DPI and an overlay file name.
 */
namespace JALNENIX.Services.Products.Models
{
    public class PreviewLayout
    {
        public int Dpi { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string OverlayFile { get; set; }
    }
}
