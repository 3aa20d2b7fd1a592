/*
 * Describes a rectangle by its origin X, Y and its width and height.
 */
namespace JALNENIX.Services.Printer.Models
{
    public class SizeModel
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
