/*
 * Exposes the product settings as a settable dictionary of product models keyed by string.
 */
using JALNENIX.Services.Products.Models;
using System.Collections.Generic;

namespace JALNENIX.Services.Products
{
    public interface IProductService
    {
        Dictionary<string, ProductModel> ProductModels { get; set; }
    }
}
