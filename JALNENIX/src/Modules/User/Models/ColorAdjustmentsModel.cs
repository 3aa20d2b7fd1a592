/*
 * Holds brightness, contrast and red, green and blue levels as integers, and is the JSON form of
 * the color adjustment settings.
 */
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Models
{
    public class ColorAdjustmentsModel : IColorAdjustments
    {
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }
    }
}
