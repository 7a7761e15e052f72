using System;
using System.Xml;

namespace Rave.TypeDefinitions
{
    /// <summary>
    /// A Field element: name, type, and for a field of type ObjectRef (it names another object)
    /// the metadata type of the object it names, when that differs from its own. A field of type
    /// TemplateRef names a template of its own metadata type.
    /// </summary>
    public class FieldDefinition
    {
        public FieldDefinition(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            XmlAttribute type = node.Attributes["type"];
            IsReference = null != type && string.Equals(type.Value, "ObjectRef", StringComparison.OrdinalIgnoreCase);
            IsTemplateReference = null != type && string.Equals(type.Value, "TemplateRef", StringComparison.OrdinalIgnoreCase);
            XmlAttribute metadataType = node.Attributes["metadataType"];
            MetadataType = null == metadataType ? null : metadataType.Value;
        }

        public string Name { get; private set; }

        public bool IsReference { get; private set; }

        public string MetadataType { get; private set; }

        public bool IsTemplateReference { get; private set; }
    }
}
