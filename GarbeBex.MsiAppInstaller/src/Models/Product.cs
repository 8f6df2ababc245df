/*
 * One named product, with Name serialized as an XML attribute, listing the tools to install.
 */
using GarbeBex.DockUtilities;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarbeBex.MsiAppInstaller.Models
{
    public class Product
    {
        [XmlAttribute]
        public string Name { get; set; }
        public List<App> InstallTools { get; set; } = new List<App>();
       
        public Product()
        {
        }
    }
}
