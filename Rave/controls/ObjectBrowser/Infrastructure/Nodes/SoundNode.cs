using System.Windows.Forms;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// An object of the object browser, named after it, below its bank's node.
    /// </summary>
    public class SoundNode : TreeNode
    {
        public SoundNode(IObjectInstance objectInstance) : base(objectInstance.Name)
        {
            ObjectInstance = objectInstance;
        }

        public IObjectInstance ObjectInstance { get; private set; }
    }
}
