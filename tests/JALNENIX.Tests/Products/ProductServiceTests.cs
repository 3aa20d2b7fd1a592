/*
 * Loads the product catalogue shipped with the program and checks that it is keyed by product id
 * and carries the expected types, layouts and print products.
 */
using System.Linq;
using JALNENIX.Services.Products;
using JALNENIX.Services.Products.Models;
using Xunit;

namespace JALNENIX.Tests.Products
{
    public class ProductServiceTests
    {
        [Fact]
        public void Loads_TheCatalogueKeyedById()
        {
            // ProductService reads the catalogue when it is constructed; no further call is
            // needed.
            var products = new ProductService().ProductModels;

            // Each key matches the Id inside its product.
            Assert.All(products, x => Assert.Equal(x.Key, x.Value.Id));
            Assert.Contains("Passport.UnitedStates", products.Keys);
            Assert.Contains("Generic.Print_4.5x6", products.Keys);
            Assert.Equal(ProductType.Resident, products["Resident.Canada"].ProductTypeValue);
            Assert.Equal(0.18, products["Passport.UnitedStates"].BiometricsLayoutValue.MaxHeadTop);
            // Whole-image print products are the ones under 1000 px in a dimension.
            Assert.Equal(new[] { "Generic.Print_4x6", "Generic.Print_4.5x6" },
                products.Values.Where(x => x.OutputLayoutValue.Width < 1000 || x.OutputLayoutValue.Height < 1000).Select(x => x.Id));
        }
    }
}
