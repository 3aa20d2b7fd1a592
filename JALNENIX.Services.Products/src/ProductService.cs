/*
 * The constructor reads a JSON resource file and deserializes it into ProductModels, a dictionary
 * keyed by the top-level JSON object's property names.
 */
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Products.Models;
using System.Collections.Generic;
using System.IO;

namespace JALNENIX.Services.Products
{
    public class ProductService : IProductService
    {
        public Dictionary<string, ProductModel> ProductModels { get; set; }

        public ProductService()
        {
            Load();
        }

        private void Load()
        {
            // Any read or parse error escapes the constructor, so construction fails.
            var txt = File.ReadAllText(ResourceFileExt.GetResourceFilePath("./Res/Products.json"));

            ProductModels = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, ProductModel>>(txt);
        }
    }
}
