using System.Windows.Forms;
using Rave.Types.ObjectBanks;

namespace Rave.ObjectBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A bank of a browser's tree, named after it; its nodes are what the bank holds.
    /// </summary>
    public class BankNode : TreeNode
    {
        public BankNode(XmlBank bank) : base(bank.Name)
        {
            Bank = bank;
        }

        public XmlBank Bank { get; private set; }
    }
}
