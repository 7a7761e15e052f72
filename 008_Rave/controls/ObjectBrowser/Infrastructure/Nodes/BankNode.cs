using System.Windows.Forms;
using Rave.Instance;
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

        public bool CheckedOut
        {
            get
            {
                lock (RaveInstance.CheckedOutBanks)
                {
                    return RaveInstance.CheckedOutBanks.Contains(Bank);
                }
            }
        }
    }
}
