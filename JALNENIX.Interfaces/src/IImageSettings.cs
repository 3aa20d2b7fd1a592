using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace JALNENIX.Interfaces
{
    /// <summary>
    /// A photo's files at each stage, its previews, crop, checks and processing settings.
    /// </summary>
    public interface IImageSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// File paths, one per stage. The print sheet draws FinalFile and, when asked, the file
        /// name of OriginalFile.
        /// </summary>
        string OriginalFile { get; set; }
        string OriginalCroppedFile { get; set; }
        string PreProcessedFile { get; set; }
        string UserEditedFile { get; set; }
        string FinalFile { get; set; }
        BitmapSource PreviewBitmapSource { get; set; }
        BitmapSource CertificationBitmapSource { get; set; }
        /// <summary>
        /// May be null, in which case the sheet lists no results. Each entry shows its Description,
        /// or its Id when that is empty.
        /// </summary>
        ObservableCollection<IBiometricResult> BiometricResults { get; set; }
        Rectangle CroppedRectangle { get; set; }
        IColorAdjustments ColorAdjustmentsModel { get; set; }
        int OriginalImageWidth { get; set; }
        int OriginalImageHeight { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        int RotateAngle { get; set; }
        bool TonalAdjustment { get; set; }
        bool BrightnessContrast { get; set; }
        int Rgb { get; set; }
        int BiometricsLevel { get; set; }
        bool BlackAndWhite { get; set; }
    }
}
