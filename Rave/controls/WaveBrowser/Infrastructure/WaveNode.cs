using System.Drawing;
using System.Windows.Forms;
using Rave.Utils.DataTools;

namespace Rave.WaveBrowser.Infrastructure
{
    /// <summary>
    /// A wave in the wave browser's tree: a built one, or one a pending change adds. A pending add
    /// shows green, a pending remove red.
    /// </summary>
    public class WaveNode : TreeNode
    {
        public WaveNode(string wave, bool isBuilt) : base(wave)
        {
            Name = wave;
            WaveName = wave;
            IsBuilt = isBuilt;
        }

        public string WaveName { get; private set; }

        /// <summary>
        /// Whether the wave is in the built wave lists.
        /// </summary>
        public bool IsBuilt { get; private set; }

        public BankNode Bank
        {
            get { return (BankNode)Parent; }
        }

        public void SetPending(string action)
        {
            ForeColor = action == PendingWaveList.Add ? Color.Green : Color.Red;
            ToolTipText = "Pending " + action;
        }
    }
}
