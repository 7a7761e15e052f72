using System.Windows.Forms;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.ObjectBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// A browser of the objects of one metadata type, shown as a tree.
    /// </summary>
    public interface IObjectBrowser
    {
        void FindObject(IObjectInstance objectInstance);

        void FindObjectBank(IXmlBank bank);

        TreeView GetTreeView();
    }
}
