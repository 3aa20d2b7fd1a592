/*
 * Keeps custom template layouts keyed by string, can persist them with Save, and can turn a layout
 * into a ProductModel or apply layouts to a product dictionary.
 */
using System.Collections.Generic;
using JALNENIX.Services.Products.Models;
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Services
{
    public interface ICustomTemplatesService
    {
        Dictionary<string, TemplateLayoutModel> TemplateLayoutModels { get; set; }

        void Save();

        void UpdateProducts(Dictionary<string, ProductModel> productModels);

        ProductModel ConvertToProduct(TemplateLayoutModel model);
    }
}
