/*
 * Reads image files, changes or re-renders their pixels, and writes them back as JPEG, PNG or BMP.
 * Every load goes through File.ReadAllBytes into memory, so a stage can be read and then
 * overwritten at the same path, and no file stays open. The colour stages share one path:
 * TryProcess loads a 24-bit copy, hands its PixelBuffer to a PixelMath step, copies the bytes back
 * and saves. The final and passport images instead draw the source through a matrix in Render.
 * Most public methods log failures and return false or the input path. AdjustColors faults its
 * task, while the thumbnail, bitmap, size and background-level reads let exceptions through.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using JALNENIX.Interfaces;
using JALNENIX.Services.Logging;
using Matrix = System.Windows.Media.Matrix;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// Holds only the logger, so one instance serves every thread.
    /// </summary>
    public partial class ImageProcessing : IImageProcessing
    {
        /// <summary>
        /// Tag 0x0112 (274) is the EXIF Orientation tag, the same one ReadOrientation queries.
        /// </summary>
        private const int OrientationTag = 0x0112;
        /// <summary>
        /// This is the decode width of thumbnails, taken before any EXIF turn.
        /// </summary>
        private const int ThumbnailWidth = 300;
        /// <summary>
        /// Quality 95 is used for every JPEG save except the passport copy.
        /// </summary>
        private const long JpegQuality = 95;
        /// <summary>
        /// The passport copy is held between 600 and 1200 pixels and at most 240 × 1024 = 245,760
        /// bytes.
        /// </summary>
        private const int MinPassportSize = 600;
        private const int MaxPassportSize = 1200;
        private const int MaxPassportBytes = 240 * 1024;

        /// <summary>
        /// This is the only field, so calls from several threads share no other state here.
        /// </summary>
        private readonly ILoggerFacade _loggerFacade;

        public ImageProcessing(ILoggerFacade loggerFacade)
        {
            _loggerFacade = loggerFacade;
        }

        #region -- Files --

        public string ResizeImageFile(string filePath, int maxImageSize)
        {
            try
            {
                // When the image is both scaled and turned, the name says _resized. For 4000 ×
                // 3000 and a maxImageSize of 2000, the result is 2000 × 1500 in name_resized.jpg.
                using (var bitmap = LoadUpright(filePath, maxImageSize, out var resized, out var rotated))
                {
                    // An upright image already within the limit keeps its path, and no file is
                    // written.
                    if (!resized && !rotated)
                        return filePath;

                    var newPath = Path.Combine(Path.GetDirectoryName(filePath),
                        Path.GetFileNameWithoutExtension(filePath) + (resized ? "_resized.jpg" : "_rotated.jpg"));
                    SaveBitmap(bitmap, newPath, JpegQuality);
                    return newPath;
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "ImageProcessing::ResizeImageFile({0}) exception", filePath);
                // Any failure falls back to the input path, so callers always get a path back.
                return filePath;
            }
        }

        public BitmapSource CreateThumbnail(string path)
        {
            // The file is read once, and the same bytes feed both the decoder and the orientation
            // read.
            var bytes = File.ReadAllBytes(path);
            BitmapSource image = LoadBitmapImage(bytes, ThumbnailWidth);

            // WPF ignores the EXIF orientation, so the quarter turns are applied here.
            var orientation = ReadOrientation(bytes);
            // Only the pure turns 3, 6 and 8 are handled, so the mirrored orientations 2, 4, 5 and
            // 7 are shown unturned. An orientation 6 photo comes out 300 px tall, because its
            // width was decoded before the 90° turn.
            var angle = orientation == 3 ? 180 : orientation == 6 ? 90 : orientation == 8 ? 270 : 0;
            if (angle != 0)
                image = new TransformedBitmap(image, new System.Windows.Media.RotateTransform(angle));

            // Freezing lets the thumbnail be used from other threads.
            image.Freeze();
            return image;
        }

        public bool Resize(string srcFile, string dstFile, int maxSize)
        {
            try
            {
                // Both flags are dropped, so the copy is written even when nothing changed. A
                // maxSize of 0 or less writes a full-size upright copy.
                using (var bitmap = LoadUpright(srcFile, maxSize, out _, out _))
                    SaveBitmap(bitmap, dstFile, JpegQuality);
                return true;
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "ImageProcessing::Resize({0}) exception", srcFile);
                return false;
            }
        }

        public BitmapSource GetBitmapSource(string file)
        {
            // A decode width of 0 keeps the full size.
            var image = LoadBitmapImage(File.ReadAllBytes(file), 0);
            image.Freeze();
            return image;
        }

        public Size GetImageSize(string file)
        {
            // With validation off only the header is read. The size is the stored one, before any
            // EXIF turn.
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var image = Image.FromStream(stream, false, false))
                return image.Size;
        }

        public bool SaveImage(Bitmap bitmap, ImageFormat imageFormat, string path)
        {
            try
            {
                // Formats are compared by Guid. JPEG goes through SaveBitmap for the quality
                // setting, and SaveBitmap picks the encoder from the path's extension, so a .png
                // or .bmp path is saved in that format even here.
                if (imageFormat.Guid == ImageFormat.Jpeg.Guid)
                    SaveBitmap(bitmap, path, JpegQuality);
                else
                    bitmap.Save(path, imageFormat);
                return true;
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "ImageProcessing::SaveImage({0}) exception", path);
                return false;
            }
        }

        #endregion

        #region -- Photo stages --

        public Task<int> GetColorAdjustmentCurvesRevised(string originalFile)
        {
            return Task.Run(() =>
            {
                // PixelMath.BackgroundLevel works on the 24-bit pixels of the whole original. A
                // failure faults the task and is not logged.
                using (var bitmap = LoadBitmap(originalFile))
                    return PixelMath.BackgroundLevel(ReadPixels(bitmap));
            });
        }

        public Task<bool> ProcessImageBackgroundRevisedTask(string file, int backgroundAdjust)
        {
            // Source and target are the same file. This works because LoadBitmap holds the bytes
            // in memory before the save overwrites the path.
            return Task.Run(() => TryProcess(file, file, p => PixelMath.Background(p, backgroundAdjust)));
        }

        public Task<bool> ProcessBrightnessContrastBackgroundRevisedTask(string file)
        {
            return Task.Run(() => TryProcess(file, file, PixelMath.AutoBrightnessContrast));
        }

        public Task AdjustColors(string file, IColorAdjustments colorAdjustments, bool blackAndWhite)
        {
            return Task.Run(() =>
            {
                // Unlike the other stages, a failure (already logged by TryProcess) becomes an
                // exception, so the returned Task faults.
                if (!TryProcess(file, file, p => PixelMath.AdjustColors(p, colorAdjustments.Brightness, colorAdjustments.Contrast,
                        colorAdjustments.Red, colorAdjustments.Green, colorAdjustments.Blue, blackAndWhite)))
                    throw new InvalidOperationException($"AdjustColors failed for {file}");
            });
        }

        public Task<bool> CreatePreProcessedImage(string originalFile, string preProcessedFile, bool tonalAdjustment,
            bool brightnessContrast, int backgroundLevel, bool blackAndWhite)
        {
            // The steps run on one pixel buffer in a fixed order. Background runs on every call,
            // with backgroundLevel 0 as its neutral value. The result has the original's size,
            // because the frame is full and uncropped.
            return Task.Run(() => TryProcess(originalFile, preProcessedFile, p =>
            {
                if (tonalAdjustment)
                    PixelMath.TonalAdjustment(p);
                PixelMath.Background(p, backgroundLevel);
                if (brightnessContrast)
                    PixelMath.AutoBrightnessContrast(p);
                if (blackAndWhite)
                    PixelMath.Grayscale(p);
            }));
        }

        public Task<bool> CreateFinalImage(string sourceFile, string finalFile, int width, int height, Matrix matrix)
        {
            return Task.Run(() =>
            {
                try
                {
                    // LoadBitmap gives the 24-bit source, which Render places through the matrix.
                    using (var source = LoadBitmap(sourceFile))
                    using (var final = Render(source, width, height, matrix))
                        SaveBitmap(final, finalFile, JpegQuality);
                    return true;
                }
                catch (Exception exception)
                {
                    _loggerFacade.Error(exception, "ImageProcessing::CreateFinalImage({0}) exception", sourceFile);
                    return false;
                }
            });
        }

        public Task<bool> CreatePassportDigitalCopy(string sourceFile, string targetFile, int width, int height, Matrix matrix)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Source pixels per frame pixel, kept within the size limits.
                    var factor = 1 / Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
                    // The length of the matrix's first row is frame pixels per source pixel, so
                    // its inverse renders the frame at the source's own resolution. The Max/Min
                    // pair holds the short side at 600 or more and the long side at 1200 or less,
                    // and the long-side limit wins when both cannot hold. A 600 × 600 frame cut
                    // from 1200 source pixels has scale 0.5 and factor 2, giving 1200 × 1200.
                    factor = Math.Min(Math.Max(factor, MinPassportSize / (double)Math.Min(width, height)),
                        MaxPassportSize / (double)Math.Max(width, height));
                    // Matrix is a struct, so only this copy changes. Scale appends, enlarging the
                    // whole mapped frame by factor.
                    matrix.Scale(factor, factor);

                    using (var source = LoadBitmap(sourceFile))
                    using (var copy = Render(source, (int)Math.Round(width * factor), (int)Math.Round(height * factor), matrix))
                    {
                        byte[] bytes = null;
                        // Qualities 90, 80, 70, 60 and 50 are tried in turn until one encodes to
                        // 240 KB or less; if none does, the quality 50 bytes are written.
                        for (var quality = 90L; quality >= 50 && (bytes == null || bytes.Length > MaxPassportBytes); quality -= 10)
                            bytes = EncodeJpeg(copy, quality);
                        File.WriteAllBytes(targetFile, bytes);
                    }

                    return true;
                }
                catch (Exception exception)
                {
                    _loggerFacade.Error(exception, "ImageProcessing::CreatePassportDigitalCopy({0}) exception", sourceFile);
                    return false;
                }
            });
        }

        #endregion

        #region -- Helpers --

        /// <summary>
        /// Reads <paramref name="sourceFile"/>, changes its pixels and writes them to
        /// <paramref name="targetFile"/> at the same size; false, logged, when anything fails.
        /// </summary>
        private bool TryProcess(string sourceFile, string targetFile, Action<PixelBuffer> process)
        {
            try
            {
                using (var bitmap = LoadBitmap(sourceFile))
                {
                    // ReadPixels copies whole rows with their stride padding, and WritePixels
                    // copies the same number of bytes back, so the bitmap must keep its size
                    // between them.
                    var pixels = ReadPixels(bitmap);
                    process(pixels);
                    WritePixels(bitmap, pixels);
                    // Saving comes last, so a failing step leaves the target file untouched.
                    SaveBitmap(bitmap, targetFile, JpegQuality);
                }

                return true;
            }
            catch (Exception exception)
            {
                _loggerFacade.Error(exception, "ImageProcessing::TryProcess({0}) exception", sourceFile);
                return false;
            }
        }

        /// <summary>
        /// A 24-bit copy of the image file on white, at its pixel size and DPI; the file is read
        /// into memory first, so it is not held open.
        /// </summary>
        internal static Bitmap LoadBitmap(string file)
        {
            // GDI+ needs the stream alive while the image is in use, so the copy is made inside
            // both using blocks.
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var image = Image.FromStream(stream))
                return To24Bit(image, image.Width, image.Height);
        }

        private static Bitmap To24Bit(Image image, int width, int height)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            // The DPI is kept, so the physical size carries over.
            bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                // Clearing to white turns transparent parts white in the 24-bit copy.
                graphics.Clear(Color.White);
                DrawScaled(graphics, image, new Rectangle(0, 0, width, height));
            }

            return bitmap;
        }

        /// <summary>
        /// The image file turned upright by its EXIF orientation and scaled down to
        /// <paramref name="maxSize"/> on the long side (0 or less: no limit).
        /// </summary>
        private static Bitmap LoadUpright(string file, int maxSize, out bool resized, out bool rotated)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (var image = Image.FromStream(stream))
            {
                // A missing tag counts as 1, upright.
                var orientation = image.PropertyIdList.Contains(OrientationTag)
                    ? BitConverter.ToUInt16(image.GetPropertyItem(OrientationTag).Value, 0)
                    : 1;
                // The scale is worked out on the stored, unturned size, because a quarter turn
                // swaps width and height but keeps the long side. A 4000 × 3000 orientation 6
                // photo with maxSize 1000 becomes 1000 × 750, then 750 × 1000 after
                // Rotate90FlipNone.
                var scale = maxSize > 0 ? Math.Min(1d, maxSize / (double)Math.Max(image.Width, image.Height)) : 1d;
                resized = scale < 1;
                // Values outside 2–8 are treated as upright.
                rotated = orientation >= 2 && orientation <= 8;

                // Math.Max keeps each side at least 1 pixel for very thin images.
                var bitmap = To24Bit(image, Math.Max(1, (int)Math.Round(image.Width * scale)),
                    Math.Max(1, (int)Math.Round(image.Height * scale)));
                // The table is indexed by orientation − 2, one RotateFlipType for each EXIF
                // orientation from 2 to 8.
                if (rotated)
                    bitmap.RotateFlip(new[]
                    {
                        RotateFlipType.RotateNoneFlipX, RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate180FlipX,
                        RotateFlipType.Rotate90FlipX, RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate270FlipX,
                        RotateFlipType.Rotate270FlipNone
                    }[orientation - 2]);
                return bitmap;
            }
        }

        /// <summary>
        /// The EXIF orientation of a JPEG; 1 (upright) for other formats or none given.
        /// </summary>
        private static int ReadOrientation(byte[] bytes)
        {
            try
            {
                using (var stream = new MemoryStream(bytes))
                {
                    // DelayCreation reads the metadata without decoding the pixels.
                    var frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                    // The query reaches the Orientation tag in the JPEG APP1 EXIF block. For other
                    // formats the query fails or gives null, and both cases return 1.
                    var value = (frame.Metadata as BitmapMetadata)?.GetQuery("/app1/ifd/{ushort=274}");
                    return value == null ? 1 : Convert.ToInt32(value);
                }
            }
            catch (Exception)
            {
                return 1;
            }
        }

        private static BitmapImage LoadBitmapImage(byte[] bytes, int decodePixelWidth)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes everything at EndInit, so the image does not depend on the stream
            // afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            // With only the width set, the height follows the aspect ratio; 0 keeps the full size.
            image.DecodePixelWidth = decodePixelWidth;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            return image;
        }

        /// <summary>
        /// The source drawn through the matrix onto a white width × height 24-bit bitmap.
        /// </summary>
        private static Bitmap Render(Bitmap source, int width, int height, Matrix matrix)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            // The output keeps the source's DPI.
            bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);
            using (var graphics = Graphics.FromImage(bitmap))
            using (var transform = new System.Drawing.Drawing2D.Matrix((float)matrix.M11, (float)matrix.M12,
                       (float)matrix.M21, (float)matrix.M22, (float)matrix.OffsetX, (float)matrix.OffsetY))
            {
                graphics.Clear(Color.White);
                // The transform maps source pixel coordinates into the frame. For a crop rectangle
                // (100, 200, 600, 800) and a width of 300, s = 0.5 and the offset is (-50, -100),
                // so source pixel (100, 200) lands at (0, 0) and (700, 1000) at (300, 400).
                graphics.Transform = transform;
                DrawScaled(graphics, source, new Rectangle(0, 0, source.Width, source.Height));
            }

            return bitmap;
        }

        /// <summary>
        /// Draws the whole image into the area with the bicubic filter.
        /// </summary>
        private static void DrawScaled(Graphics graphics, Image image, Rectangle area)
        {
            // These modes override whatever the caller set on this Graphics, and they stay set
            // afterwards.
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            using (var attributes = new ImageAttributes())
            {
                // Keeps the filter from pulling the white around the image into its own edges.
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                // The source rectangle is the whole image in pixels, so the image's DPI does not
                // change the drawn size.
                graphics.DrawImage(image, area, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
        }

        internal static PixelBuffer ReadPixels(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);
            try
            {
                // Stride includes each row's padding to four bytes, so the buffer is Stride ×
                // Height, not Width × 3 × Height.
                var bytes = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                return new PixelBuffer(data.Width, data.Height, data.Stride, bytes);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        private static void WritePixels(Bitmap bitmap, PixelBuffer pixels)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly,
                PixelFormat.Format24bppRgb);
            try
            {
                // The buffer must come from a bitmap of this size and stride, because it is copied
                // back byte for byte.
                Marshal.Copy(pixels.Data, 0, data.Scan0, pixels.Data.Length);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Saves by the file's extension (PNG, BMP, else JPEG), encoded in memory and written in
        /// one short write.
        /// </summary>
        private static void SaveBitmap(Bitmap bitmap, string path, long quality)
        {
            // Extensions are compared in lower case; .jpg, .jpeg, any other extension or none
            // gives JPEG.
            var extension = Path.GetExtension(path).ToLowerInvariant();
            if (extension == ".png" || extension == ".bmp")
            {
                // The image is encoded in memory first, so a failing encode leaves any existing
                // file as it was.
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, extension == ".png" ? ImageFormat.Png : ImageFormat.Bmp);
                    File.WriteAllBytes(path, stream.ToArray());
                }
            }
            else
            {
                File.WriteAllBytes(path, EncodeJpeg(bitmap, quality));
            }
        }

        private static byte[] EncodeJpeg(Bitmap bitmap, long quality)
        {
            // The quality is passed as a long from 0 to 100 in the GDI+ Quality parameter of the
            // JPEG encoder.
            var codec = ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                bitmap.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        #endregion
    }
}
