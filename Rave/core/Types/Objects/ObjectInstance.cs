using System.Collections.Generic;
using System.Xml;
using Rave.TypeDefinitions;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;

namespace Rave.Types.Objects
{
    /// <summary>
    /// An object of an XML bank: an element whose name is the object's type and whose name
    /// attribute is the object's name; its child elements are its fields.
    /// </summary>
    public class ObjectInstance : IObjectInstance
    {
        private readonly XmlBank m_Bank;
        private readonly List<ObjectRef> m_References = new List<ObjectRef>();

        public ObjectInstance(XmlNode node, XmlBank bank)
        {
            Node = node;
            m_Bank = bank;
        }

        public string Name
        {
            get { return Node.Attributes["name"].Value; }
        }

        public string Type
        {
            get { return m_Bank.Type; }
        }

        public string TypeName
        {
            get { return Node.Name; }
        }

        public XmlNode Node { get; private set; }

        public IObjectBank Bank
        {
            get { return m_Bank; }
        }

        public IEnumerable<ObjectRef> References
        {
            get { return m_References; }
        }

        public IObjectInstance Copy()
        {
            var document = new XmlDocument();
            document.AppendChild(document.ImportNode(Node, true));
            return new ObjectInstance(document.DocumentElement, m_Bank);
        }

        /// <summary>
        /// Finds the fields that the object's type definition marks as references, and the objects
        /// they name among the loaded objects of the field's metadata type (the object's own type
        /// when the field names none).
        /// </summary>
        public void ComputeReferences()
        {
            m_References.Clear();
            TypeDefinition typeDefinition = m_Bank.TypeDefinitions.FindTypeDefinition(TypeName);
            if (null == typeDefinition)
            {
                return;
            }

            foreach (XmlNode field in Node.ChildNodes)
            {
                FieldDefinition fieldDefinition = typeDefinition.FindField(field.Name);
                if (null != fieldDefinition && fieldDefinition.IsReference)
                {
                    IObjectInstance referenced = XmlBankManager.FindObject(fieldDefinition.MetadataType ?? Type, field.InnerText);
                    m_References.Add(new ObjectRef(field, referenced));
                }
            }
        }
    }
}
