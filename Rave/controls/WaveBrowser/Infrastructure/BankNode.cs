using System.Windows.Forms;

namespace Rave.WaveBrowser.Infrastructure
{
    /// <summary>
    /// A wave bank in the wave browser's tree, below its pack's node; its waves are its nodes.
    /// </summary>
    public class BankNode : TreeNode
    {
        public BankNode(string pack, string bank) : base(bank)
        {
            Name = bank;
            Pack = pack;
            BankName = bank;
        }

        public string Pack { get; private set; }

        public string BankName { get; private set; }

        /// <summary>
        /// pack\bank, as the pending lists and the wave slot settings name banks.
        /// </summary>
        public string Path
        {
            get { return Pack + "\\" + BankName; }
        }
    }
}
