/*
 * Plain settings holder for pixel size, DPI and the minimum and maximum bounds for the head-top
 * and chin positions.
 */
namespace JALNENIX.Services.Products.Models
{
    public class BiometricsLayout
    {
        public int Dpi { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        // head top
        public double MaxHeadTop { get; set; }
        public double MinHeadTop { get; set; }

        // chin
        public double MinHeadBottom { get; set; }
        public double MaxHeadBottom { get; set; }
    }
}
