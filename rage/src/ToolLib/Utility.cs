using System.Xml;
using System.Xml.Linq;

namespace rage.ToolLib
{
    /// <summary>
    /// Small helpers shared by the audio tools.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Copies an XmlNode, with its attributes and children, into a new XElement.
        /// </summary>
        public static XElement ToXElement(XmlNode node)
        {
            return XElement.Parse(node.OuterXml);
        }

        /// <summary>
        /// Copies an XmlDocument into a new XDocument.
        /// </summary>
        public static XDocument ToXDoc(this XmlDocument document)
        {
            using (var reader = new XmlNodeReader(document))
            {
                return XDocument.Load(reader);
            }
        }
    }
}
