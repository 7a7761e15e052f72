using System;
using System.Xml;

namespace Rave.TypeDefinitions
{
    /// <summary>
    /// A Field element: name, type, and for a field of type ObjectRef (it names another object)
    /// or TemplateRef (it names a template) the metadata type of the object or template it
    /// names, when that differs from its own. A WaveRef field names a wave as "BANK/WAVE" (the
    /// bank's path, then the wave's name after the last '/'), a WaveBankRef field a wave bank.
    /// </summary>
    public class FieldDefinition
    {
        public FieldDefinition(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            XmlAttribute type = node.Attributes["type"];
            Type = null == type ? null : type.Value;
            IsReference = null != type && string.Equals(type.Value, "ObjectRef", StringComparison.OrdinalIgnoreCase);
            XmlAttribute metadataType = node.Attributes["metadataType"];
            MetadataType = null == metadataType ? null : metadataType.Value;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The type attribute, e.g. string, yesno, ObjectRef, TemplateRef, WaveRef, WaveBankRef.
        /// </summary>
        public string Type { get; private set; }

        public bool IsReference { get; private set; }

        public string MetadataType { get; private set; }

        public bool IsTemplateReference
        {
            get { return string.Equals(Type, "TemplateRef", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
