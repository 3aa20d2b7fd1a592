namespace JALNENIX.Interfaces
{
    /// <summary>
    /// Colour adjustment levels; 0 is neutral.
    /// </summary>
    public interface IColorAdjustments
    {
        int Brightness { get; set; }
        int Contrast { get; set; }
        int Red { get; set; }
        int Green { get; set; }
        int Blue { get; set; }
    }
}
