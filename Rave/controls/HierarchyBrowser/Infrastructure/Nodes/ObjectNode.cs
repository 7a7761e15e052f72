using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// An object the hierarchy starts from.
    /// </summary>
    public class ObjectNode : HeirarchyNode
    {
        public ObjectNode(IObjectInstance objectInstance, string text) : base(text)
        {
            ObjectInstance = objectInstance;
        }

        /// <summary>
        /// The object shown; null for a reference to an object that is not loaded.
        /// </summary>
        public IObjectInstance ObjectInstance { get; private set; }
    }
}
