using System.Collections.Generic;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.TypeDefinitions
{
    /// <summary>
    /// The object types of one metadata type, read from its ObjectDefinition files: XML files whose
    /// root holds TypeDefinition elements. When the type names a schema, each file is validated
    /// against it.
    /// </summary>
    public class TypeDefinitions : ITypeDefinitions
    {
        private readonly string m_SchemaPath;
        private Dictionary<string, TypeDefinition> m_TypeDefinitions;

        public TypeDefinitions(string[] paths, string schemaPath)
        {
            m_SchemaPath = schemaPath;
            Load(paths);
        }

        /// <summary>
        /// Reads the definition files again, replacing what was loaded; a type defined twice keeps
        /// its last definition.
        /// </summary>
        public void Load(string[] paths)
        {
            var settings = new XmlReaderSettings();
            if (null != m_SchemaPath)
            {
                settings.Schemas.Add(null, m_SchemaPath);
                settings.ValidationType = ValidationType.Schema;
            }

            var typeDefinitions = new Dictionary<string, TypeDefinition>();
            foreach (string path in paths)
            {
                var document = new XmlDocument();
                using (XmlReader reader = XmlReader.Create(path, settings))
                {
                    document.Load(reader);
                }
                foreach (XmlNode node in document.DocumentElement.SelectNodes("TypeDefinition"))
                {
                    var typeDefinition = new TypeDefinition(node);
                    typeDefinitions[typeDefinition.Name] = typeDefinition;
                }
            }
            m_TypeDefinitions = typeDefinitions;
        }

        public IEnumerable<TypeDefinition> Definitions
        {
            get { return m_TypeDefinitions.Values; }
        }

        public TypeDefinition FindTypeDefinition(string typeName)
        {
            TypeDefinition typeDefinition;
            m_TypeDefinitions.TryGetValue(typeName, out typeDefinition);
            return typeDefinition;
        }
    }
}
