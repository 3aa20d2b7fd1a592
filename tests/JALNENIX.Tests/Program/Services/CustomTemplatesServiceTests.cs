/*
 * Checks CustomTemplatesService, which keeps custom photo templates by name and saves them to
 * CustomTemplates.json with a backup made in the background. It also merges the saved templates
 * into the product list and turns a template into a product. The base class removes the written
 * files around each test and runs these tests one at a time.
 */
using System.IO;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Products;
using JALNENIX.Services.Products.Models;
using Xunit;

namespace JALNENIX.Tests.Program.Services
{
    public class CustomTemplatesServiceTests : ProgramFilesTest
    {
        private readonly ILoggerFacade _logger = new NLogLogger();

        private static TemplateLayoutModel Template(string name)
        {
            return new TemplateLayoutModel { Name = name, LayoutType = 3, Width = 2, Height = 2, MaxHeadTop = 0.2, MinHeadTop = 0.3, MinHeadBottom = 1.4, MaxHeadBottom = 1.6 };
        }

        [Fact]
        public void Save_KeepsABackupThatIsReadWhenTheFileIsBroken()
        {
            var service = new CustomTemplatesService(_logger);
            service.TemplateLayoutModels["Club"] = Template("Club");

            service.Save();
            // The backup is written in the background, so the test waits until it matches the
            // saved file before emptying the main one.
            Assert.True(WaitForBackup(Res("CustomTemplates.json")));
            WriteRes("CustomTemplates.json", "");

            // A new service falls back to the backup and finds the template with its 1.6.
            Assert.Equal(1.6, new CustomTemplatesService(_logger).TemplateLayoutModels["Club"].MaxHeadBottom);
        }

        [Fact]
        public void UpdateProducts_ReplacesTheCustomProductsWithTheSavedTemplates()
        {
            var service = new CustomTemplatesService(_logger);
            service.TemplateLayoutModels["Club"] = Template("Club");
            service.Save();
            var products = new ProductService().ProductModels;
            var catalogue = products.Count;
            products["Removed"] = new ProductModel { Id = "Removed", ProductTypeValue = ProductType.Custom };
            // Added in memory but never saved, so UpdateProducts must ignore it.
            service.TemplateLayoutModels["Unsaved"] = Template("Unsaved");

            service.UpdateProducts(products);

            // Club is added and Removed dropped, giving one more than the catalogue.
            Assert.Equal(catalogue + 1, products.Count);
            Assert.Equal(ProductType.Custom, products["Club"].ProductTypeValue);
            Assert.False(products.ContainsKey("Removed"));
            Assert.False(products.ContainsKey("Unsaved"));
            Assert.True(products.ContainsKey("Passport.UnitedStates"));
        }

        [Theory]
        [InlineData(MeasurementType.Inch, 2, 2, 600, 600, "2 x 2 in")]
        [InlineData(MeasurementType.Millimeter, 35, 45, 413, 531, "35 x 45 mm")]
        public void ConvertToProduct_SizesThePhotoAt300DpiOnA6x4Sheet(MeasurementType unit, double width, double height, int pixelWidth, int pixelHeight, string printSize)
        {
            // Head limits are given in the template's unit, so 0.1 x height and 0.5 x height
            // become the fractions 0.1 and 0.5.
            var template = new TemplateLayoutModel { Name = "Club", LayoutType = 2, MeasurementTypeValue = unit, Width = width, Height = height, MaxHeadTop = height / 10, MinHeadBottom = height / 2 };

            var product = new CustomTemplatesService(_logger).ConvertToProduct(template);

            Assert.Equal(ProductType.Custom, product.ProductTypeValue);
            // At 300 dpi, 2 in is 600 px; 35 mm is 35 / 25.4 x 300 = 413.4 and 45 mm is 531.5,
            // expected as 413 and 531.
            Assert.Equal(pixelWidth, product.BiometricsLayoutValue.Width);
            Assert.Equal(pixelHeight, product.BiometricsLayoutValue.Height);
            Assert.Equal(0.1, product.BiometricsLayoutValue.MaxHeadTop, 6);
            Assert.Equal(0.5, product.BiometricsLayoutValue.MinHeadBottom, 6);
            Assert.Equal(pixelWidth, product.PreviewLayoutValue.Width);
            // The sheet is 6 x 4 in at 300 dpi, 1800 x 1200 px, holding two photos.
            Assert.Equal(1800, product.OutputLayoutValue.Width);
            Assert.Equal(1200, product.OutputLayoutValue.Height);
            Assert.Equal(2, product.OutputLayoutValue.NumberOfImages);
            Assert.Equal(printSize, product.OutputLayoutValue.PrintSize);
        }
    }
}
