/*
 * Groups a print area and a bleed area with an integer-to-integer size mapping that starts empty.
 */
using System.Collections.Generic;

namespace JALNENIX.Services.Printer.Models
{
    public class PrintSizeModel
    {
        public SizeModel PrintSize { get; set; }

        public SizeModel BleedSize { get; set; }

        public Dictionary<int, int> PrintSizeMapping { get; set; } = new Dictionary<int, int>();
    }
}
