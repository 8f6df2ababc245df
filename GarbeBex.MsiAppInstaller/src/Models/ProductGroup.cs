/*
 * Named group of products; DockAppOpt walks its InstallProducts and tags each resolved tool with
 * the group Name.
 */
using GarbeBex.DockUtilities;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarbeBex.MsiAppInstaller.Models
{
    public class ProductGroup
    {
        [XmlAttribute]
        public string Name { get; set; }
        public List<Product> InstallProducts { get; set; } = new List<Product>();


        public ProductGroup()
        {
            
        }

       
    }
}
