using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JALNENIX.Interfaces;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// Image files, photo stages and print pages. One shared instance is called from several
    /// threads; files are read through a copy, so none stays locked, and BitmapSources come back
    /// frozen. Colour levels run from -100 to 100 with 0 neutral, the background level from 0
    /// (unchanged) to 100 (white).
    /// </summary>
    public interface IImageProcessing
    {
        /// <summary>
        /// Turns the image upright by its EXIF orientation and scales it down to
        /// <paramref name="maxImageSize"/> pixels on its long side; the result is a new JPEG beside
        /// it named "name_resized.jpg" (scaled) or "name_rotated.jpg" (only turned). Returns that
        /// path, or <paramref name="filePath"/> when nothing changes or anything fails.
        /// </summary>
        string ResizeImageFile(string filePath, int maxImageSize);

        /// <summary>
        /// A small upright preview of an image file.
        /// </summary>
        BitmapSource CreateThumbnail(string path);

        /// <summary>
        /// Writes an upright copy of <paramref name="srcFile"/> at most <paramref name="maxSize"/>
        /// pixels on its long side to <paramref name="dstFile"/>.
        /// </summary>
        bool Resize(string srcFile, string dstFile, int maxSize);

        /// <summary>
        /// The whole image file as a BitmapSource.
        /// </summary>
        BitmapSource GetBitmapSource(string file);

        /// <summary>
        /// The pixel size of an image file, read from its header.
        /// </summary>
        Size GetImageSize(string file);

        /// <summary>
        /// The automatic background level of the picture, from the lightness of its edges.
        /// </summary>
        Task<int> GetColorAdjustmentCurvesRevised(string originalFile);

        /// <summary>
        /// Lifts the background of the file towards white by <paramref name="backgroundAdjust"/>,
        /// in place; false when it fails.
        /// </summary>
        Task<bool> ProcessImageBackgroundRevisedTask(string file, int backgroundAdjust);

        /// <summary>
        /// Automatic brightness and contrast of the file, in place; false when it fails.
        /// </summary>
        Task<bool> ProcessBrightnessContrastBackgroundRevisedTask(string file);

        /// <summary>
        /// The user's colour levels and black-and-white, in place; the task faults when it fails.
        /// </summary>
        Task AdjustColors(string file, IColorAdjustments colorAdjustments, bool blackAndWhite);

        /// <summary>
        /// Writes the pre-processed stage: the full original frame with, in this order, the tonal
        /// adjustment, the background lifted by <paramref name="backgroundLevel"/> (0 leaves it),
        /// automatic brightness and contrast, and grey for black-and-white; false when it fails.
        /// </summary>
        Task<bool> CreatePreProcessedImage(string originalFile, string preProcessedFile, bool tonalAdjustment,
            bool brightnessContrast, int backgroundLevel, bool blackAndWhite);

        /// <summary>
        /// Writes the <paramref name="width"/> × <paramref name="height"/> photo: each pixel of
        /// <paramref name="sourceFile"/> (the pre-processed or edited stage) goes where
        /// <paramref name="matrix"/> maps it, as ZoomBorder shows it. The matrix holds any
        /// rotation; a crop rectangle r gives the matrix scale s = width / r.Width with offset
        /// (-r.X·s, -r.Y·s). Parts outside the source are white; false when it fails.
        /// </summary>
        Task<bool> CreateFinalImage(string sourceFile, string finalFile, int width, int height, Matrix matrix);

        /// <summary>
        /// Writes the digital copy of a US passport photo: the frame of CreateFinalImage rendered
        /// at the source's own resolution, held between 600 and 1200 pixels, as a JPEG of at most
        /// 240 KB; false when it fails.
        /// </summary>
        Task<bool> CreatePassportDigitalCopy(string sourceFile, string targetFile, int width, int height, Matrix matrix);

        /// <summary>
        /// A whole-image print: the final image at the <paramref name="width"/> ×
        /// <paramref name="height"/> aspect filling a <paramref name="printWidth"/> ×
        /// <paramref name="printHeight"/> page.
        /// </summary>
        Bitmap GetPrintBitmap(string finalFile, int width, int height, int printWidth, int printHeight);

        /// <summary>
        /// The ID-photo sheet at the layout's size and Dpi: NumberOfImages copies of the final
        /// photo, crop marks, barcode, file name, product name, print size, date, brand logo and,
        /// when <paramref name="displayProcessingResults"/>, the check results.
        /// </summary>
        Bitmap CreateFinalImageBitmap(IImageSettings imageSettings, IOutputLayout outputLayout, IPrintSettings printSettings,
            bool displayProcessingResults, string brandLogo);

        /// <summary>
        /// The receipt page: the photo, the certification title and text, product, size, date and
        /// the result groups of <paramref name="printSettings"/>. Call on the UI thread.
        /// </summary>
        BitmapSource CreateCertificationImage(IImageSettings imageSettings, IOutputLayout outputLayout, IPrintSettings printSettings,
            int biometricsStatus);

        /// <summary>
        /// A 24-bit copy of the BitmapSource at its DPI; null for null.
        /// </summary>
        Bitmap ConvertToBitmap(BitmapSource bitmapSource);

        /// <summary>
        /// A BitmapSource copy of the bitmap; null for null.
        /// </summary>
        BitmapSource ConvertToBitmapSource(Bitmap bitmap);

        /// <summary>
        /// The test print: the labels and values drawn onto the template image.
        /// </summary>
        Bitmap CreateTestPrintImage(ITestPrint testPrint, string templateFile);

        bool SaveImage(Bitmap bitmap, ImageFormat imageFormat, string path);
    }
}
