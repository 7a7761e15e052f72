using System;
using System.Windows.Forms;
using Rave.ObjectBrowser.Infrastructure;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.ObjectBanks;
using Rave.Utils;

namespace Rave.ObjectBrowser
{
    /// <summary>
    /// The browser of one metadata type's objects: its banks, in their folders below the type's
    /// data path, and their objects. Selecting an object shows it; the context menu auditions and
    /// deletes objects, and checks banks out and in.
    /// </summary>
    public class ctrlObjectBrowser : BankBrowser, IObjectBrowser
    {
        private readonly ToolStripMenuItem m_Audition;
        private readonly ToolStripMenuItem m_StopAudition;
        private readonly ToolStripMenuItem m_Delete;

        public ctrlObjectBrowser()
        {
            m_Audition = AddMenuItem("Audition", () => Raise(AuditionSound, SelectedObject));
            m_StopAudition = AddMenuItem("Stop Audition", () => Raise(StopSoundAudition, SelectedObject));
            m_Delete = AddMenuItem("Delete", () =>
                {
                    IObjectInstance objectInstance = SelectedObject;
                    if (DeleteFromBank(bank => bank.DeleteObject(objectInstance)))
                    {
                        Raise(DeleteObject, objectInstance);
                    }
                });
        }

        public event Action ChangelistModified;

        public event Action<IObjectInstance> AuditionSound;

        public event Action<IObjectInstance> StopSoundAudition;

        public event Action<IObjectInstance> DeleteObject;

        public event Action<IObjectInstance> OnSoundSelect;

        /// <summary>
        /// Whether objects can be auditioned in the game: the menu offers it only then.
        /// </summary>
        public bool CanAudition { get; set; }

        /// <summary>
        /// Whether the type's objects are shown in the hierarchy browser when selected.
        /// </summary>
        public bool CanViewHierarchy { get; set; }

        private IObjectInstance SelectedObject
        {
            get { return ((SoundNode)Tree.SelectedNode).ObjectInstance; }
        }

        /// <summary>
        /// Shows the bank manager's banks, which are all of the type, in their folders below the
        /// data path (relative to the object folder).
        /// </summary>
        public void Init(string type, string dataPath, XmlBankManager bankManager, ITypeDefinitions typeDefinitions)
        {
            Build(Configuration.ObjectXmlPath + dataPath, bankManager.Banks);
        }

        public void FindObject(IObjectInstance objectInstance)
        {
            ShowNode(FindNode(Tree.Nodes, node => node is SoundNode && ((SoundNode)node).ObjectInstance == objectInstance));
        }

        public void FindObjectBank(IXmlBank bank)
        {
            ShowNode(FindNode(Tree.Nodes, node => node is BankNode && ((BankNode)node).Bank == bank));
        }

        public TreeView GetTreeView()
        {
            return Tree;
        }

        /// <summary>
        /// The first node anywhere below the tree's nodes whose text is name, ignoring case; null if none.
        /// </summary>
        public static TreeNode FindTreeNode(TreeView treeView, string name)
        {
            return FindNode(treeView.Nodes, node => string.Equals(node.Text, name, StringComparison.OrdinalIgnoreCase));
        }

        protected override void FillBank(BankNode node)
        {
            foreach (IObjectInstance objectInstance in node.Bank.Objects)
            {
                node.Nodes.Add(new SoundNode(objectInstance));
            }
        }

        protected override void OnNodeSelected(TreeNode node)
        {
            if (node is SoundNode)
            {
                Raise(OnSoundSelect, ((SoundNode)node).ObjectInstance);
            }
        }

        protected override void UpdateMenu(TreeNode node)
        {
            bool isObject = node is SoundNode;
            m_Audition.Available = m_StopAudition.Available = isObject && CanAudition;
            m_Delete.Available = isObject;
        }

        protected override void OnChangelistModified()
        {
            if (null != ChangelistModified)
            {
                ChangelistModified();
            }
        }

        private static void Raise(Action<IObjectInstance> handler, IObjectInstance objectInstance)
        {
            if (null != handler)
            {
                handler(objectInstance);
            }
        }
    }
}
