using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JALNENIX.Services.Products.Models;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// One check of a photo: Id is the text key (sections Certification and Biometrics), Status 0
    /// pass, 1 warning, 2 fail.
    /// </summary>
    public class BiometricsCheck
    {
        public BiometricsCheck(string id, int status)
        {
            Id = id;
            Status = status;
        }

        public string Id { get; }
        public int Status { get; }
    }

    /// <summary>
    /// The outcome of a photo's analysis: the crop rectangle in source pixels (the product's
    /// aspect) and the checks; Status is the worst check status.
    /// </summary>
    public class BiometricsAnalysis
    {
        public Rectangle CropRectangle { get; set; }
        public List<BiometricsCheck> Results { get; set; }
        public int Status => Results.Max(x => x.Status);
    }

    /// <summary>
    /// The program's crop and check rules, from a face box (Y the crown, Bottom the chin) and the
    /// product's BiometricsLayout, whose head limits are fractions of the photo height from the
    /// top. Levels: Low 0, Medium 1, High 2; a higher level allows less before warning or failing.
    /// </summary>
    public static class BiometricsRules
    {
        public const string HeadTop = "HeadTop";
        public const string Chin = "Chin";
        public const string HeadHeight = "HeadHeight";
        public const string HeadCentered = "HeadCentered";
        public const string Resolution = "Resolution";

        // Per level: how far a crown or chin may lie outside its limits, in fractions of the photo
        // height, to pass / to warn.
        private static readonly double[] PositionPass = { 0.02, 0.01, 0 };
        private static readonly double[] PositionWarn = { 0.05, 0.03, 0.015 };

        // Per level: how far the face centre may lie from the photo's middle, in fractions of its
        // width.
        private static readonly double[] CenterPass = { 0.10, 0.07, 0.05 };
        private static readonly double[] CenterWarn = { 0.20, 0.15, 0.10 };

        // Per level: how much the source may be enlarged to fill the photo's pixels.
        private static readonly double[] ScalePass = { 1.5, 1.25, 1 };
        private static readonly double[] ScaleWarn = { 3, 2, 1.25 };

        /// <summary>
        /// Crops so crown and chin fall in the middle of their limits; when that crop does not fit
        /// in the image it is shrunk and then moved inside it, and the checks measure where crown,
        /// chin and face then lie. Null for an empty face box.
        /// </summary>
        public static BiometricsAnalysis Analyse(Rectangle face, int imageWidth, int imageHeight, BiometricsLayout layout, int level)
        {
            if (face.Height <= 0 || face.Width <= 0)
                return null;

            level = Math.Clamp(level, 0, 2);
            double topMin = Math.Min(layout.MinHeadTop, layout.MaxHeadTop), topMax = Math.Max(layout.MinHeadTop, layout.MaxHeadTop);
            double chinMin = Math.Min(layout.MinHeadBottom, layout.MaxHeadBottom), chinMax = Math.Max(layout.MinHeadBottom, layout.MaxHeadBottom);
            double aspect = layout.Width / (double)layout.Height;

            // Source height of the crop that puts the head at the middle of its range, within the
            // image.
            var crownTarget = (topMin + topMax) / 2;
            var chinTarget = (chinMin + chinMax) / 2;
            var cropHeight = face.Height / (chinTarget - crownTarget);
            cropHeight = Math.Min(cropHeight, Math.Min(imageHeight, imageWidth / aspect));

            var middle = face.Y + face.Height / 2d - (crownTarget + chinTarget) / 2 * cropHeight;
            var height = Math.Max(1, (int)Math.Round(cropHeight));
            var width = Math.Clamp((int)Math.Round(height * aspect), 1, imageWidth);
            var x = Math.Clamp((int)Math.Round(face.X + face.Width / 2d - width / 2d), 0, imageWidth - width);
            var y = Math.Clamp((int)Math.Round(middle), 0, imageHeight - height);
            var crop = new Rectangle(x, y, width, height);

            var crown = (face.Y - crop.Y) / (double)crop.Height;
            var chin = (face.Bottom - crop.Y) / (double)crop.Height;
            var center = Math.Abs((face.X + face.Width / 2d - crop.X) / crop.Width - 0.5);
            var scale = layout.Height / (double)crop.Height;

            return new BiometricsAnalysis
            {
                CropRectangle = crop,
                Results = new List<BiometricsCheck>
                {
                    new BiometricsCheck(HeadTop, Rate(Outside(crown, topMin, topMax), PositionPass, PositionWarn, level)),
                    new BiometricsCheck(Chin, Rate(Outside(chin, chinMin, chinMax), PositionPass, PositionWarn, level)),
                    new BiometricsCheck(HeadHeight, Rate(Outside(chin - crown, chinMin - topMax, chinMax - topMin), PositionPass, PositionWarn, level)),
                    new BiometricsCheck(HeadCentered, Rate(center, CenterPass, CenterWarn, level)),
                    new BiometricsCheck(Resolution, Rate(scale, ScalePass, ScaleWarn, level))
                }
            };
        }

        private static double Outside(double value, double min, double max)
        {
            return value < min ? min - value : value > max ? value - max : 0;
        }

        private static int Rate(double value, double[] pass, double[] warn, int level)
        {
            // A small allowance keeps rounding to whole pixels from counting as a miss.
            return value <= pass[level] + 0.005 ? 0 : value <= warn[level] + 0.005 ? 1 : 2;
        }
    }
}
