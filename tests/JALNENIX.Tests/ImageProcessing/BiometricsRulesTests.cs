/*
 * Checks BiometricsRules.Analyse, which takes a detected face rectangle, the image size, a photo
 * layout and a strictness level, and returns a crop rectangle, a list of results keyed by rule id
 * and an overall status. Here 0 means passed and 2 failed. The tests check that the square crop
 * stays inside the image and puts the crown and chin within the layout's fractions.
 */
using System.Drawing;
using System.Linq;
using JALNENIX.Services.ImageProcessing;
using JALNENIX.Services.Products.Models;
using Xunit;

namespace JALNENIX.Tests.ImageProcessing
{
    public class BiometricsRulesTests
    {
        // A 2 x 2 in photo at 300 dpi: crown 10-20 % and chin 65-80 % of the height from the top.
        private static readonly BiometricsLayout Layout = new BiometricsLayout
        {
            Dpi = 300, Width = 600, Height = 600,
            MaxHeadTop = 0.2, MinHeadTop = 0.1, MinHeadBottom = 0.65, MaxHeadBottom = 0.8
        };

        private static int StatusOf(BiometricsAnalysis analysis, string id)
        {
            return analysis.Results.Single(x => x.Id == id).Status;
        }

        [Fact]
        public void Crop_puts_crown_and_chin_inside_the_limits()
        {
            var face = new Rectangle(900, 800, 500, 700);
            var analysis = BiometricsRules.Analyse(face, 2000, 3000, Layout, 2);
            var crop = analysis.CropRectangle;

            Assert.Equal(crop.Width, crop.Height);
            Assert.True(new Rectangle(0, 0, 2000, 3000).Contains(crop));
            // Crown and chin as fractions of the crop height measured from its top, the same
            // measure as the layout's MinHeadTop to MaxHeadBottom limits.
            var crown = (face.Top - crop.Top) / (double)crop.Height;
            var chin = (face.Bottom - crop.Top) / (double)crop.Height;
            Assert.InRange(crown, 0.1, 0.2);
            Assert.InRange(chin, 0.65, 0.8);
            Assert.All(analysis.Results, x => Assert.Equal(0, x.Status));
            Assert.Equal(0, analysis.Status);
        }

        [Theory]
        [InlineData(980, 1400, 40, 56, BiometricsRules.Resolution)] // head too small: the crop must be enlarged
        [InlineData(900, 0, 500, 700, BiometricsRules.HeadTop)]      // crown at the top edge
        [InlineData(1900, 800, 100, 140, BiometricsRules.HeadCentered)] // face at the right edge
        [InlineData(100, 200, 1800, 2600, BiometricsRules.HeadHeight)]  // head fills the picture
        public void Head_too_small_or_at_an_edge_fails(int x, int y, int width, int height, string failingId)
        {
            // Level 0, the most lenient, still fails each of these faces.
            var analysis = BiometricsRules.Analyse(new Rectangle(x, y, width, height), 2000, 3000, Layout, 0);

            Assert.Equal(2, StatusOf(analysis, failingId));
            Assert.Equal(2, analysis.Status);
            // Even when a rule fails, the crop is kept inside the 2000 x 3000 image.
            Assert.True(new Rectangle(0, 0, 2000, 3000).Contains(analysis.CropRectangle));
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        [InlineData(2, 2)]
        public void Higher_levels_are_stricter(int level, int expected)
        {
            // A crop of 428 source pixels enlarged to 600: 1.4 times.
            var analysis = BiometricsRules.Analyse(new Rectangle(900, 1000, 200, 246), 2000, 3000, Layout, level);

            // 600 / 428 is about 1.40, the enlargement the comment above names; the rows show the
            // same crop rated 0, 1 and 2 as the level rises.
            Assert.Equal(428, analysis.CropRectangle.Height);
            Assert.Equal(expected, StatusOf(analysis, BiometricsRules.Resolution));
        }
    }
}
