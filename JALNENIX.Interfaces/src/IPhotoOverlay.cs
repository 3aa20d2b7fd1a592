using System.ComponentModel;

namespace JALNENIX.Interfaces
{
    /// <summary>
    /// The head guide boxes drawn over a photo, in pixels of the product's frame.
    /// </summary>
    public interface IPhotoOverlay : INotifyPropertyChanged
    {
        IPhotoOverlay Copy();
        bool ShowOverlay { get; set; }
        int FaceHeight { get; set; }
        int FaceWidth { get; set; }
        int FaceY { get; set; }
        int FaceX { get; set; }
        int MinFaceHeight { get; set; }
        int MinFaceWidth { get; set; }
        int MinFaceY { get; set; }
        int MinFaceX { get; set; }
    }
}
