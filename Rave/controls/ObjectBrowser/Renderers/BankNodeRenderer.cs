using System.Drawing;
using Rave.ObjectBrowser.Infrastructure.Nodes;

namespace Rave.ObjectBrowser.Renderers
{
    /// <summary>
    /// Draws a bank's node as its state is: blue, with a tip saying so, while the bank is checked
    /// out; in the tree's own colour otherwise.
    /// </summary>
    public static class BankNodeRenderer
    {
        public static void Render(BankNode node)
        {
            node.ForeColor = node.Bank.IsCheckedOut ? Color.Blue : Color.Empty;
            node.ToolTipText = node.Bank.IsCheckedOut ? "Checked out" : string.Empty;
        }
    }
}
