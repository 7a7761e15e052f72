using System.Windows.Forms;

namespace Rave.HierarchyBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node of the hierarchy browser's tree.
    /// </summary>
    public abstract class HeirarchyNode : TreeNode
    {
        protected HeirarchyNode(string text) : base(text)
        {
        }
    }
}
