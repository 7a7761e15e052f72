using System.Xml;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types.Infrastructure.Structs
{
    /// <summary>
    /// A reference from an object: the field node that names another object, and that object
    /// (null when no loaded object has the name).
    /// </summary>
    public struct ObjectRef
    {
        public ObjectRef(XmlNode node, IObjectInstance objectInstance) : this()
        {
            Node = node;
            ObjectInstance = objectInstance;
        }

        public XmlNode Node { get; private set; }

        public IObjectInstance ObjectInstance { get; private set; }
    }
}
