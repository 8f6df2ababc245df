using System;
using System.Xml;
using System.Xml.Serialization;

namespace GarbeBex.MsiAppInstaller.Utils
{
    public static class XmlSerializerUtils
    {
        public static object DeserializeXmlFromPath(Type type, string path)
        {
            using (var reader = XmlReader.Create(path))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }

        /// <summary>
        /// The text of the first element of that name, or null when there is none.
        /// </summary>
        public static string RetrieveXmlElementValue(XmlReader reader, string elementName)
        {
            return reader.ReadToFollowing(elementName) ? reader.ReadElementContentAsString() : null;
        }
    }
}
