using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// An object reached through a reference field of the object above it (the owner).
    /// </summary>
    public class ObjectRefNode : ObjectNode
    {
        public ObjectRefNode(ObjectRef reference, IObjectInstance owner, string text) : base(reference.ObjectInstance, text)
        {
            Reference = reference;
            Owner = owner;
        }

        public ObjectRef Reference { get; private set; }

        public IObjectInstance Owner { get; private set; }
    }
}
