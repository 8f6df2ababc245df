using System.Collections.Generic;

namespace GarbeBex.T4RDock.Models
{
    public enum ProductType
    {
        Product,
        Features,
    }

    /// <summary>
    /// A product of the app store: a Features product lists its apps, a Product groups other
    /// products.
    /// </summary>
    public class ProductModel
    {
        public string Name { get; set; }
        public bool IsRootProduct { get; set; }
        public ProductType Type { get; set; }
        public List<ProductModel> Products { get; set; } = new List<ProductModel>();
        public List<AppModel> Features { get; set; } = new List<AppModel>();
    }
}
