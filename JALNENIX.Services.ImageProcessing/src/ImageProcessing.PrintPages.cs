/*
 * Draws the print pages with GDI+, except the receipt, which is composed as a WPF drawing and
 * rendered into a frozen bitmap. Each GDI+ page starts as a white 24-bit bitmap. Photos and logos
 * come in through LoadBitmap and DrawScaled from the other half of the class. Texts are stacked
 * with the two DrawText helpers, and each returns the y below what it drew, so every call hands
 * the next one its position. The GDI+ bitmaps are returned undisposed for the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using JALNENIX.Interfaces;
using JALNENIX.Services.Extensions;
using Media = System.Windows.Media;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// The print pages: whole-image print, ID-photo sheet, receipt and test print, all 24-bit.
    /// </summary>
    public partial class ImageProcessing
    {
        /// <summary>
        /// Both the GDI+ fonts and the WPF typeface of the receipt use this name.
        /// </summary>
        private const string FontName = "Arial";

        // Green, orange and red for the check statuses 0, 1 and 2 (and above).
        private static readonly Color[] StatusColors =
        {
            Color.FromArgb(0, 140, 0), Color.FromArgb(230, 140, 0), Color.FromArgb(200, 0, 0)
        };

        /// <summary>
        /// The photo is stretched into a rectangle of the width × height aspect, not its own pixel
        /// aspect, and whatever overflows the page is cut off.
        /// </summary>
        public Bitmap GetPrintBitmap(string finalFile, int width, int height, int printWidth, int printHeight)
        {
            var page = new Bitmap(printWidth, printHeight, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(page))
            using (var photo = LoadBitmap(finalFile))
            {
                graphics.Clear(Color.White);

                // The width × height area is scaled to cover the page and centred on it.
                var scale = Math.Max(printWidth / (double)width, printHeight / (double)height);
                // For a 1200 × 1800 page and a 600 × 600 frame, scale is max(2, 3) = 3. That gives
                // 1800 × 1800 placed at (-300, 0), so 300 pixels are cut from each side and the
                // page is filled top to bottom.
                int w = (int)Math.Round(width * scale), h = (int)Math.Round(height * scale);
                DrawScaled(graphics, photo, new Rectangle((printWidth - w) / 2, (printHeight - h) / 2, w, h));
            }

            // The page is not disposed here; the caller owns it.
            return page;
        }

        /// <summary>
        /// The photos fill rows from the top left, 1/10 inch from the edges and 1/8 inch apart;
        /// the texts, logo, results and barcode go to their right when at least an inch is left
        /// there, else below them.
        /// </summary>
        public Bitmap CreateFinalImageBitmap(IImageSettings imageSettings, IOutputLayout outputLayout, IPrintSettings printSettings,
            bool displayProcessingResults, string brandLogo)
        {
            // Dpi sets every measure. At 300 dpi the margin is 30 px, the gap 37 px, the pen 2 px,
            // bold text 37.5 px and regular text 30 px.
            var dpi = outputLayout.Dpi;
            int margin = dpi / 10, gap = dpi / 8;
            var sheet = new Bitmap(outputLayout.Width, outputLayout.Height, PixelFormat.Format24bppRgb);
            // The sheet keeps the layout's DPI, so it carries its physical size when saved or
            // printed.
            sheet.SetResolution(dpi, dpi);
            using (var graphics = Graphics.FromImage(sheet))
            using (var photo = LoadBitmap(imageSettings.FinalFile))
            using (var pen = new Pen(Color.Black, Math.Max(1, dpi / 150)))
            using (var bold = new Font(FontName, dpi / 8f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var regular = new Font(FontName, dpi / 10f, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                graphics.Clear(Color.White);
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                // The photos are copied pixel for pixel.
                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.PixelOffsetMode = PixelOffsetMode.Half;

                var count = outputLayout.NumberOfImages;
                // Columns are how many photo-plus-gap widths fit between the margins, and the
                // added gap allows for the last photo needing none. At 300 dpi a 1800 px sheet
                // with 600 px photos fits (1800 − 60 + 37) / 637 = 2 columns. The count caps the
                // number, and 1 is the floor, so a photo wider than the sheet still gets a column.
                var columns = Math.Max(1, Math.Min(count, (outputLayout.Width - 2 * margin + gap) / (photo.Width + gap)));
                // Rows round up: 5 photos in 2 columns need 3 rows.
                var rows = (count + columns - 1) / columns;
                for (var i = 0; i < count; i++)
                {
                    // Photo i goes to column i % columns and row i / columns. Photos are drawn at
                    // their own pixel size, not scaled to the sheet, so those that do not fit are
                    // clipped at its edges.
                    var area = new Rectangle(margin + i % columns * (photo.Width + gap), margin + i / columns * (photo.Height + gap),
                        photo.Width, photo.Height);
                    graphics.DrawImage(photo, area);
                    // Marks of half the gap reach only midway to a neighbouring photo, so they
                    // never run into it.
                    if (printSettings.CropMarks)
                        DrawCropMarks(graphics, pen, area, gap / 2);
                }

                // right and bottom lie just past the last column and row, one trailing gap
                // included.
                int right = margin + columns * (photo.Width + gap), bottom = margin + rows * (photo.Height + gap);
                // The info area goes to the right when at least an inch (dpi pixels) remains
                // between right and the right margin. In the 1800 px example right is 1304, which
                // leaves 466 px ≥ 300, so the texts sit beside the photos.
                var info = outputLayout.Width - margin - right >= dpi
                    ? Rectangle.FromLTRB(right, margin, outputLayout.Width - margin, outputLayout.Height - margin)
                    : Rectangle.FromLTRB(margin, bottom, outputLayout.Width - margin, outputLayout.Height - margin);

                var y = info.Y;
                // A logo whose file does not exist is skipped without error.
                var logoFile = brandLogo.GetResourceFilePath();
                if (File.Exists(logoFile))
                {
                    // DrawScaled switches this Graphics to bicubic filtering. The photos were
                    // already drawn in nearest-neighbour mode above, so the logo must come after
                    // them.
                    using (var logo = LoadBitmap(logoFile))
                    {
                        // The logo keeps its aspect and is scaled to fit both the info width and
                        // half an inch of height. A 600 × 300 logo in a 466 px area at 300 dpi
                        // gets min(0.777, 0.5) = 0.5, so it is drawn at 300 × 150.
                        var scale = Math.Min(info.Width / (double)logo.Width, dpi / 2d / logo.Height);
                        var logoHeight = (int)(logo.Height * scale);
                        DrawScaled(graphics, logo, new Rectangle(info.X, y, (int)(logo.Width * scale), logoHeight));
                        y += logoHeight + gap;
                    }
                }

                // Empty texts return y unchanged, so missing fields leave no blank lines.
                y = DrawText(graphics, printSettings.ProductName, bold, Color.Black, info, y);
                y = DrawText(graphics, printSettings.PrintSize, regular, Color.Black, info, y);
                y = DrawText(graphics, printSettings.DateTimeValue, regular, Color.Black, info, y);
                if (printSettings.PrintFilename)
                    y = DrawText(graphics, Path.GetFileName(imageSettings.OriginalFile), regular, Color.Black, info, y);

                // Each result is one dot line coloured by its Status clamped to 0–2, and its Id
                // stands in when Description is empty.
                if (displayProcessingResults && imageSettings.BiometricResults != null)
                {
                    foreach (var result in imageSettings.BiometricResults)
                        y = DrawText(graphics, "\u25CF " + (string.IsNullOrEmpty(result.Description) ? result.Id : result.Description),
                            regular, StatusColors[Math.Clamp(result.Status, 0, 2)], info, y);
                }

                // Barcode.Encode gives the bar modules and the text printed under them; null
                // modules leave the sheet without a barcode. The barcode is placed at the bottom
                // of the info area, whatever y has reached.
                var modules = Barcode.Encode(printSettings.BarcodeType, printSettings.Barcode, out var text);
                if (modules != null)
                    DrawBarcode(graphics, modules, text, regular, info, dpi);
            }

            return sheet;
        }

        public BitmapSource CreateCertificationImage(IImageSettings imageSettings, IOutputLayout outputLayout, IPrintSettings printSettings,
            int biometricsStatus)
        {
            // Drawn in device-independent units (1/96 inch), rendered at the layout's Dpi.
            double width = outputLayout.Width * 96d / outputLayout.Dpi, height = outputLayout.Height * 96d / outputLayout.Dpi;
            // A 1200 × 1800 px layout at 300 dpi gives 384 × 576 DIPs. RenderTargetBitmap at 300
            // dpi turns these back into 1200 × 1800 pixels, so the margin, font sizes and spacings
            // are all in DIPs.
            const double margin = 24;
            var visual = new Media.DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawRectangle(Media.Brushes.White, null, new System.Windows.Rect(0, 0, width, height));

                var photo = GetBitmapSource(imageSettings.FinalFile);
                // The photo takes 30% of the page width at its own pixel aspect, and the text
                // column starts one margin to its right.
                var photoWidth = width * 0.3;
                context.DrawImage(photo, new System.Windows.Rect(margin, margin, photoWidth, photoWidth * photo.PixelHeight / photo.PixelWidth));

                var x = 2 * margin + photoWidth;
                var textWidth = width - x - margin;
                // The title's colour follows biometricsStatus clamped to 0–2. The + 8 after the
                // certification text and after the date spaces out the blocks.
                var y = DrawText(context, printSettings.CertificationTitle, 20, true, StatusColors[Math.Clamp(biometricsStatus, 0, 2)], x, margin, textWidth);
                y = DrawText(context, printSettings.CertificationText, 11, false, Color.Black, x, y, textWidth) + 8;
                y = DrawText(context, printSettings.ProductName, 11, false, Color.Black, x, y, textWidth);
                y = DrawText(context, printSettings.PrintSize, 11, false, Color.Black, x, y, textWidth);
                y = DrawText(context, printSettings.DateTimeValue, 11, false, Color.Black, x, y, textWidth) + 8;

                // One group per status, in the dictionary's order (status 0, 1, 2); empty names and
                // empty groups are left out.
                var status = 0;
                // status counts every group, empty ones included, so a group's colour depends on
                // its position and not on whether earlier groups were drawn.
                foreach (var group in printSettings.BiometricResults)
                {
                    var names = group.Value.Where(n => !string.IsNullOrEmpty(n)).ToList();
                    if (names.Count > 0)
                        y = DrawText(context, group.Key, 12, true, StatusColors[Math.Min(status, 2)], x, y, textWidth);
                    foreach (var name in names)
                        y = DrawText(context, "\u2022 " + name, 11, false, Color.Black, x + 8, y, textWidth - 8);
                    status++;
                }
            }

            // The bitmap is rendered at the layout's pixel size and Dpi, and freezing lets other
            // threads use it.
            var bitmap = new RenderTargetBitmap(outputLayout.Width, outputLayout.Height, outputLayout.Dpi, outputLayout.Dpi,
                Media.PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        public Bitmap ConvertToBitmap(BitmapSource bitmapSource)
        {
            if (bitmapSource == null)
                return null;

            // Converting to Bgr24 first gives the same byte order as GDI+'s 24-bit format, so the
            // rows can be copied straight in.
            var source = new FormatConvertedBitmap(bitmapSource, Media.PixelFormats.Bgr24, null, 0);
            var bitmap = new Bitmap(source.PixelWidth, source.PixelHeight, PixelFormat.Format24bppRgb);
            // The DPI is carried over, so the converted page keeps its physical size.
            bitmap.SetResolution((float)bitmapSource.DpiX, (float)bitmapSource.DpiY);
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly,
                PixelFormat.Format24bppRgb);
            try
            {
                // Int32Rect.Empty copies the whole image. Passing the bitmap's own stride lays
                // each row onto GDI+'s rows, which are padded to four bytes.
                source.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Stride * data.Height, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }

        public BitmapSource ConvertToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null)
                return null;

            // Locking as Format24bppRgb hands out 24-bit data whatever the bitmap's own format,
            // matching the Bgr24 given to Create.
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                PixelFormat.Format24bppRgb);
            try
            {
                // The pixels are read while the bits are still locked, and freezing lets any
                // thread use the result.
                var source = BitmapSource.Create(bitmap.Width, bitmap.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
                    Media.PixelFormats.Bgr24, null, data.Scan0, data.Stride * data.Height, data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// The title centred near the top, then one row per label with its value beside it.
        /// </summary>
        public Bitmap CreateTestPrintImage(ITestPrint testPrint, string templateFile)
        {
            // LoadBitmap makes a new 24-bit bitmap from the template, so drawing on it leaves the
            // template file unchanged.
            var bitmap = LoadBitmap(templateFile);
            // Sizes follow the template height. For 1400 px, size is 50 px, the title is 70 px at
            // y 168, and the six rows start at y 420, each 110 px below the last.
            var size = bitmap.Height / 28f;
            using (var graphics = Graphics.FromImage(bitmap))
            using (var title = new Font(FontName, size * 1.4f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var font = new Font(FontName, size, FontStyle.Regular, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Color.Black))
            using (var centre = new StringFormat { Alignment = StringAlignment.Center })
            {
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                graphics.DrawString(testPrint.Title, title, brush, new RectangleF(0, bitmap.Height * 0.12f, bitmap.Width, size * 3), centre);

                var rows = new[]
                {
                    (testPrint.Device, testPrint.DeviceValue), (testPrint.Version, testPrint.VersionValue),
                    (testPrint.Firmware, testPrint.FirmwareValue), (testPrint.PrintsRemaining, testPrint.PrintsRemainingValue),
                    (testPrint.IccProfile, testPrint.IccProfileValue), (testPrint.DateTimeText, testPrint.DateTimeValue)
                };
                var y = bitmap.Height * 0.3f;
                foreach (var (label, value) in rows)
                {
                    // Labels take 10%–43% of the width and values 45%–95%; each box is three text
                    // sizes high.
                    graphics.DrawString(label, font, brush, new RectangleF(bitmap.Width * 0.1f, y, bitmap.Width * 0.33f, size * 3));
                    graphics.DrawString(value, font, brush, new RectangleF(bitmap.Width * 0.45f, y, bitmap.Width * 0.5f, size * 3));
                    y += size * 2.2f;
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Short lines in the gaps that extend each edge of the photo, for cutting.
        /// </summary>
        private static void DrawCropMarks(Graphics graphics, Pen pen, Rectangle area, int length)
        {
            // Vertical marks sit on the left and right edge lines, above and below the photo;
            // horizontal ones sit on the top and bottom lines, to its left and right. Each runs
            // from length away to 2 px short of the photo, so it never touches the print.
            foreach (var x in new[] { area.Left, area.Right })
            {
                graphics.DrawLine(pen, x, area.Top - length, x, area.Top - 2);
                graphics.DrawLine(pen, x, area.Bottom + 2, x, area.Bottom + length);
            }

            foreach (var y in new[] { area.Top, area.Bottom })
            {
                graphics.DrawLine(pen, area.Left - length, y, area.Left - 2, y);
                graphics.DrawLine(pen, area.Right + 2, y, area.Right + length, y);
            }
        }

        /// <summary>
        /// Bars of 1/100 inch per module (narrower when the area is too small), 0.4 inch high,
        /// with ten modules of quiet zone and the text under them, at the bottom of the area.
        /// </summary>
        private static void DrawBarcode(Graphics graphics, bool[] modules, string text, Font font, Rectangle area, int dpi)
        {
            // Ten quiet modules on each side make the + 20. At 300 dpi a module is 3 px unless the
            // area is narrower: 95 modules in a 230 px area give 230 / 115 = 2 px. 1 px is the
            // floor.
            var module = Math.Max(1, Math.Min(dpi / 100, area.Width / (modules.Length + 20)));
            var barHeight = dpi * 2 / 5;
            var textHeight = (int)Math.Ceiling(font.GetHeight(graphics));
            // Bars and text end on the area's bottom edge, and at 300 dpi the bars are 120 px
            // high.
            int left = area.X + 10 * module, top = area.Bottom - barHeight - textHeight;
            using (var brush = new SolidBrush(Color.Black))
            using (var centre = new StringFormat { Alignment = StringAlignment.Center })
            {
                for (var i = 0; i < modules.Length; i++)
                {
                    if (modules[i])
                        graphics.FillRectangle(brush, left + i * module, top, module, barHeight);
                }

                // The text is centred under the bars only, not the quiet zones.
                graphics.DrawString(text, font, brush, new RectangleF(left, top + barHeight, modules.Length * module, textHeight), centre);
            }
        }

        /// <summary>
        /// Draws wrapped text at y across the area's width; returns the y below it.
        /// </summary>
        private static int DrawText(Graphics graphics, string text, Font font, Color color, Rectangle area, int y)
        {
            if (string.IsNullOrEmpty(text))
                return y;

            // Measuring at the area width wraps the text as DrawString will, so the returned y
            // covers every wrapped line, rounded up to whole pixels.
            var size = graphics.MeasureString(text, font, area.Width);
            using (var brush = new SolidBrush(color))
                graphics.DrawString(text, font, brush, new RectangleF(area.X, y, area.Width, size.Height));
            return y + (int)Math.Ceiling(size.Height);
        }

        private static double DrawText(Media.DrawingContext context, string text, double size, bool bold, Color color,
            double x, double y, double width)
        {
            if (string.IsNullOrEmpty(text))
                return y;

            // Only R, G and B are taken, so the text is drawn fully opaque.
            var formatted = new Media.FormattedText(text, CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight,
                new Media.Typeface(new Media.FontFamily(FontName), System.Windows.FontStyles.Normal,
                    bold ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal),
                size, new Media.SolidColorBrush(Media.Color.FromRgb(color.R, color.G, color.B)), 1.0)
            {
                // Kept at least 1, so a text column with no room still has a positive wrap width.
                MaxTextWidth = Math.Max(1, width)
            };
            context.DrawText(formatted, new System.Windows.Point(x, y));
            // formatted.Height includes all wrapped lines.
            return y + formatted.Height;
        }
    }
}
