/*
 * Plain settings holder for the output image: pixel size, DPI, print size text and image count.
 */
namespace JALNENIX.Services.Products.Models
{
    public class OutputLayout
    {
        public int Dpi { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string PrintSize { get; set; }
        public int NumberOfImages { get; set; }
    }
}
