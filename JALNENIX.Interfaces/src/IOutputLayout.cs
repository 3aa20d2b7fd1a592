namespace JALNENIX.Interfaces
{
    /// <summary>
    /// The printed sheet: size in pixels at Dpi, the print size text and the number of photos.
    /// </summary>
    public interface IOutputLayout
    {
        int Dpi { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        string PrintSize { get; set; }
        int NumberOfImages { get; set; }
    }
}
