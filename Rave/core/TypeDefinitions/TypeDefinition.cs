using System.Collections.Generic;
using System.Xml;

namespace Rave.TypeDefinitions
{
    /// <summary>
    /// One object type: a TypeDefinition element with a name attribute and one Field element per
    /// field.
    /// </summary>
    public class TypeDefinition
    {
        private readonly Dictionary<string, FieldDefinition> m_Fields = new Dictionary<string, FieldDefinition>();

        public TypeDefinition(XmlNode node)
        {
            Name = node.Attributes["name"].Value;
            Fields = new List<FieldDefinition>();
            foreach (XmlNode fieldNode in node.SelectNodes("Field"))
            {
                var field = new FieldDefinition(fieldNode);
                m_Fields[field.Name] = field;
                Fields.Add(field);
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// The fields in the order they are defined.
        /// </summary>
        public IList<FieldDefinition> Fields { get; private set; }

        public FieldDefinition FindField(string name)
        {
            FieldDefinition field;
            m_Fields.TryGetValue(name, out field);
            return field;
        }
    }
}
