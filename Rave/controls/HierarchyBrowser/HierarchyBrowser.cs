using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rage.ToolLib;
using Rave.Controls.Forms;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.TypeDefinitions;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Rave.Types.Objects;
using Rave.Utils;

namespace Rave.HierarchyBrowser
{
    /// <summary>
    /// The tree of an object and, below it, the objects its references reach, or of a template's
    /// objects. Its context menu offers, on the selected node, the actions its flags allow;
    /// actions that change a bank need the bank checked out.
    /// </summary>
    public class HierarchyBrowser : DockableWFControl
    {
        private static readonly IList<TemplateProxyObject> NoProxies = new TemplateProxyObject[0];

        private readonly TreeView m_TreeView;

        /// <summary>
        /// What the tree shows, in order: objects (IObjectInstance) and templates (ITemplate).
        /// </summary>
        private readonly List<object> m_Roots = new List<object>();

        private IRemoteControl m_RemoteControl;

        public HierarchyBrowser()
        {
            m_TreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false, ContextMenuStrip = new ContextMenuStrip() };
            m_TreeView.AfterSelect += TreeView_AfterSelect;
            SelectNodeUnderMouse(m_TreeView);
            m_TreeView.ContextMenuStrip.Opening += ContextMenu_Opening;
            Controls.Add(m_TreeView);
        }

        public event Action<IObjectInstance> AuditionObject;
        public event Action<IObjectInstance> StopAuditionObject;
        public event Action<IObjectInstance> FindObject;
        public event Action<ITemplateProxyObject> FindTemplate;
        public event Action<HeirarchyNode> NodeSelected;

        /// <summary>
        /// Raised after a bank was checked out, checked in or reverted.
        /// </summary>
        public event Action ChangeListModified;

        /// <summary>
        /// Nodes in name order rather than in the order of the fields.
        /// </summary>
        public bool SortTree
        {
            get { return m_TreeView.Sorted; }
            set { m_TreeView.Sorted = value; }
        }

        /// <summary>
        /// Every level open when a hierarchy is shown, not only the first.
        /// </summary>
        public bool ShouldExpandAll { get; set; }

        /// <summary>
        /// Each node's object type after its name.
        /// </summary>
        public bool ShouldAppendType { get; set; }

        public bool CanLocalCheckOut { get; set; }
        public bool CanCheckInOut { get; set; }
        public bool CanDelete { get; set; }
        public bool CanNavigate { get; set; }
        public bool CanMakeLocal { get; set; }
        public bool CanInsertWrapper { get; set; }
        public bool CanAudition { get; set; }
        public bool CanRemoveReference { get; set; }
        public bool CanFindInBrowser { get; set; }

        public void Init(string title, IRemoteControl remoteControl)
        {
            Init(new List<IRAVEEditorPlugin>(), title, remoteControl);
        }

        /// <summary>
        /// The title names the browser in its questions to the user; the remote control auditions
        /// objects when nothing handles AuditionObject. May be called again.
        /// </summary>
        public void Init(IList<IRAVEEditorPlugin> editorPlugins, string title, IRemoteControl remoteControl)
        {
            Text = title;
            m_RemoteControl = remoteControl;
        }

        /// <summary>
        /// Shows the object and the objects its references reach; clearTree replaces what the tree
        /// shows, otherwise the hierarchy is added to it.
        /// </summary>
        public void ShowHierarchy(IObjectInstance objectInstance, bool clearTree)
        {
            ShowRoot(objectInstance, clearTree);
        }

        /// <summary>
        /// Shows the template's objects, each below the object of the template that refers to it.
        /// </summary>
        public void ShowHierarchy(ITemplate template, bool clearTree)
        {
            ShowRoot(template, clearTree);
        }

        /// <summary>
        /// Selects the node of the object, showing its hierarchy when the tree does not hold it.
        /// </summary>
        public void ShowNode(IObjectInstance objectInstance)
        {
            HeirarchyNode node = FindNode(objectInstance);
            if (null == node)
            {
                ShowHierarchy(objectInstance, true);
                node = FindNode(objectInstance);
            }
            m_TreeView.SelectedNode = node;
            node.EnsureVisible();
        }

        /// <summary>
        /// Called once an object was deleted: it leaves the tree, and references to it show as
        /// missing.
        /// </summary>
        public void DeleteObjectInstance(IObjectInstance objectInstance)
        {
            m_Roots.Remove(objectInstance);
            UpdateTree();
        }

        public void DeleteTemplate(ITemplate template)
        {
            m_Roots.Remove(template);
            UpdateTree();
        }

        private void ShowRoot(object root, bool clearTree)
        {
            if (clearTree)
            {
                m_Roots.Clear();
            }
            if (null != root && !m_Roots.Contains(root))
            {
                m_Roots.Add(root);
            }
            Rebuild();
        }

        private void Rebuild()
        {
            m_TreeView.BeginUpdate();
            m_TreeView.Nodes.Clear();
            foreach (object root in m_Roots)
            {
                var template = root as Template;
                if (null == template)
                {
                    var objectInstance = (IObjectInstance)root;
                    var node = new ObjectNode(objectInstance, NodeText(objectInstance));
                    AddReferences(node, objectInstance, new List<IObjectInstance> { objectInstance }, NoProxies);
                    m_TreeView.Nodes.Add(node);
                    continue;
                }

                // The template's objects that no other object of it refers to, the parent first.
                List<string> referred = template.ProxyObjects.SelectMany(proxy => proxy.References).Select(reference => reference.Node.InnerText).ToList();
                foreach (TemplateProxyObject proxy in template.ProxyObjects.Where(proxy => proxy == template.Parent || !referred.Contains(proxy.Name, StringComparer.OrdinalIgnoreCase)))
                {
                    var node = new TemplateNode(proxy, NodeText(proxy));
                    AddReferences(node, proxy, new List<IObjectInstance> { proxy }, template.ProxyObjects);
                    m_TreeView.Nodes.Add(node);
                }
            }
            if (SortTree)
            {
                m_TreeView.Sort();
            }
            if (ShouldExpandAll)
            {
                m_TreeView.ExpandAll();
            }
            else
            {
                foreach (TreeNode node in m_TreeView.Nodes)
                {
                    node.Expand();
                }
            }
            m_TreeView.EndUpdate();
        }

        /// <summary>
        /// Adds a node below the parent for each reference of the owner, and below it the
        /// references of the object it names, except for an object already on the path (a loop).
        /// In a template, a name of one of the template's objects names that object.
        /// </summary>
        private void AddReferences(TreeNode parent, IObjectInstance owner, List<IObjectInstance> path, IList<TemplateProxyObject> proxies)
        {
            foreach (ObjectRef reference in owner.References)
            {
                TemplateProxyObject proxy = proxies.FirstOrDefault(p => string.Equals(p.Name, reference.Node.InnerText, StringComparison.OrdinalIgnoreCase));
                IObjectInstance referenced = proxy ?? reference.ObjectInstance;
                HeirarchyNode node;
                if (null != proxy)
                {
                    node = new TemplateNode(proxy, NodeText(proxy));
                }
                else
                {
                    node = new ObjectRefNode(reference, owner, null == referenced ? reference.Node.InnerText + " (missing)" : NodeText(referenced));
                }

                if (null == referenced)
                {
                    node.ForeColor = Color.Red;
                }
                else if (!path.Contains(referenced))
                {
                    path.Add(referenced);
                    AddReferences(node, referenced, path, null == proxy ? NoProxies : proxies);
                    path.Remove(referenced);
                }
                parent.Nodes.Add(node);
            }
        }

        private string NodeText(IObjectInstance objectInstance)
        {
            return ShouldAppendType ? objectInstance.Name + " (" + objectInstance.TypeName + ")" : objectInstance.Name;
        }

        /// <summary>
        /// After banks changed: finds every object's references again, the shown objects and
        /// templates again by name (a reverted bank holds new ones; a deleted one leaves), and
        /// shows the tree again, the selected object still selected.
        /// </summary>
        private void UpdateTree()
        {
            IObjectInstance selected = Target(m_TreeView.SelectedNode as HeirarchyNode);
            foreach (XmlBankManager bankManager in RaveInstance.AllBankManagers.Values)
            {
                bankManager.ComputeReferences();
            }
            for (int i = m_Roots.Count - 1; i >= 0; i--)
            {
                object root = FindAgain(m_Roots[i]);
                if (null == root)
                {
                    m_Roots.RemoveAt(i);
                }
                else
                {
                    m_Roots[i] = root;
                }
            }
            Rebuild();
            if (null != selected && !(selected is ITemplateProxyObject))
            {
                m_TreeView.SelectedNode = FindNode(XmlBankManager.FindObject(selected.Type, selected.Name));
            }
        }

        /// <summary>
        /// The loaded object or template of the same type and name as the one given; null if none.
        /// </summary>
        private static object FindAgain(object root)
        {
            var template = root as ITemplate;
            if (null != template)
            {
                return XmlBankManager.FindTemplate(template.TemplateBank.Type, ((Template)template).Name);
            }
            var objectInstance = (IObjectInstance)root;
            return objectInstance is ITemplateProxyObject ? objectInstance : XmlBankManager.FindObject(objectInstance.Type, objectInstance.Name);
        }

        private HeirarchyNode FindNode(IObjectInstance objectInstance)
        {
            return (HeirarchyNode)FindNode(m_TreeView.Nodes, node => null != objectInstance && Target((HeirarchyNode)node) == objectInstance);
        }

        /// <summary>
        /// The object a node shows: null for a missing reference.
        /// </summary>
        private static IObjectInstance Target(HeirarchyNode node)
        {
            var objectNode = node as ObjectNode;
            var templateNode = node as TemplateNode;
            return null != objectNode ? objectNode.ObjectInstance : null != templateNode ? templateNode.ProxyObject : null;
        }

        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (null != NodeSelected)
            {
                NodeSelected(e.Node as HeirarchyNode);
            }
        }

        /// <summary>
        /// Fills the menu with what the flags allow on the selected node; actions on a bank not
        /// checked out are shown disabled.
        /// </summary>
        private void ContextMenu_Opening(object sender, CancelEventArgs e)
        {
            ToolStripItemCollection items = m_TreeView.ContextMenuStrip.Items;
            items.Clear();
            var node = m_TreeView.SelectedNode as HeirarchyNode;
            IObjectInstance target = Target(node);
            if (null != target)
            {
                var bank = (XmlBank)target.Bank;
                bool checkedOut = bank.IsCheckedOut;
                if (CanCheckInOut)
                {
                    ToolStripMenuItem[] bankItems = BankBrowser.BankItems(() => bank, AllowMultiCheckout, BankChanged);
                    BankBrowser.ShowBankItems(bankItems, bank);
                    items.AddRange(bankItems.Where(item => item.Available).ToArray());
                }
                if (CanLocalCheckOut && !checkedOut)
                {
                    items.Add(BankBrowser.BankItem("Local Check Out", () => LocalCheckOut(bank), BankChanged));
                }
                if (CanAudition && !(target is ITemplateProxyObject))
                {
                    AddItem(items, "Audition", true, () => Audition(target));
                    AddItem(items, "Stop Audition", true, () => StopAudition(target));
                }
                if (CanFindInBrowser)
                {
                    AddItem(items, "Find in Browser", true, () => FindInBrowser(target));
                }
                if (CanDelete && node is ObjectNode)
                {
                    AddItem(items, "Delete", checkedOut, () => Delete(target));
                }
            }

            var refNode = node as ObjectRefNode;
            if (null != refNode)
            {
                AddReferenceItems(items, refNode);
            }
            e.Cancel = 0 == items.Count;
        }

        /// <summary>
        /// The actions on a reference: they change the bank of the object that holds it.
        /// </summary>
        private void AddReferenceItems(ToolStripItemCollection items, ObjectRefNode node)
        {
            IObjectInstance target = node.ObjectInstance;
            IObjectInstance owner = node.Owner;
            bool ownerCheckedOut = ((IXmlBank)owner.Bank).IsCheckedOut;
            // Objects are added only to object banks of the referenced object's own type.
            bool ownerInObjectBank = !(owner is ITemplateProxyObject) && null != target && string.Equals(owner.Type, target.Type, StringComparison.OrdinalIgnoreCase);
            if (CanNavigate && null != target)
            {
                AddItem(items, "Show Hierarchy", true, () => ShowHierarchy(target, true));
            }
            if (CanMakeLocal && ownerInObjectBank && owner.Bank != target.Bank)
            {
                AddItem(items, "Make Local", ownerCheckedOut && ((IXmlBank)target.Bank).IsCheckedOut, () => MakeLocal(node));
            }
            if (CanInsertWrapper && ownerInObjectBank)
            {
                ToolStripMenuItem wrapperMenu = AddItem(items, "Insert Wrapper", ownerCheckedOut, null);
                foreach (TypeDefinition type in ((XmlBank)owner.Bank).TypeDefinitions.Definitions)
                {
                    FieldDefinition field = type.Fields.FirstOrDefault(f => f.IsReference && (null == f.MetadataType || string.Equals(f.MetadataType, target.Type, StringComparison.OrdinalIgnoreCase)));
                    if (null != field)
                    {
                        AddItem(wrapperMenu.DropDownItems, type.Name, true, () => InsertWrapper(node, type, field));
                    }
                }
            }
            if (CanRemoveReference)
            {
                AddItem(items, "Remove Reference", ownerCheckedOut, () => RemoveReference(node));
            }
        }

        private static ToolStripMenuItem AddItem(ToolStripItemCollection items, string text, bool enabled, Action action)
        {
            var item = new ToolStripMenuItem(text) { Enabled = enabled };
            if (null != action)
            {
                item.Click += (sender, e) => action();
            }
            items.Add(item);
            return item;
        }

        private static bool AllowMultiCheckout(IXmlBank bank)
        {
            return Configuration.MetadataTypes.Any(type => string.Equals(type.Type, bank.Type, StringComparison.OrdinalIgnoreCase) && type.AllowMultiCheckout);
        }

        /// <summary>
        /// Checks out without the asset manager: the file is made writable.
        /// </summary>
        private static void LocalCheckOut(IXmlBank bank)
        {
            File.SetAttributes(bank.FilePath, File.GetAttributes(bank.FilePath) & ~FileAttributes.ReadOnly);
            ((XmlBank)bank).UpdateStatus();
        }

        /// <summary>
        /// After a bank was checked out, checked in or reverted.
        /// </summary>
        private void BankChanged()
        {
            UpdateTree();
            if (null != ChangeListModified)
            {
                ChangeListModified();
            }
        }

        private void Audition(IObjectInstance objectInstance)
        {
            if (null != AuditionObject)
            {
                AuditionObject(objectInstance);
            }
            else if (null != m_RemoteControl)
            {
                m_RemoteControl.PlaySound(objectInstance.Name);
                m_RemoteControl.StartAuditioningObject(new Hash { Value = objectInstance.Type }.Key, new Hash { Value = objectInstance.Name }.Key);
            }
        }

        private void StopAudition(IObjectInstance objectInstance)
        {
            if (null != StopAuditionObject)
            {
                StopAuditionObject(objectInstance);
            }
            else if (null != m_RemoteControl)
            {
                m_RemoteControl.StopSound();
                m_RemoteControl.StopAuditioningObject(new Hash { Value = objectInstance.Type }.Key, new Hash { Value = objectInstance.Name }.Key);
            }
        }

        private void FindInBrowser(IObjectInstance objectInstance)
        {
            var proxy = objectInstance as ITemplateProxyObject;
            if (null != proxy && null != FindTemplate)
            {
                FindTemplate(proxy);
            }
            else if (null == proxy && null != FindObject)
            {
                FindObject(objectInstance);
            }
        }

        private void Delete(IObjectInstance objectInstance)
        {
            if (DialogResult.Yes == MessageBox.Show(RaveInstance.ActiveWindow, "Delete " + objectInstance.Name + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                ((XmlBank)objectInstance.Bank).DeleteObject(objectInstance);
                DeleteObjectInstance(objectInstance);
            }
        }

        /// <summary>
        /// Moves the referenced object into the bank of the object that refers to it.
        /// </summary>
        private void MakeLocal(ObjectRefNode node)
        {
            var from = (XmlBank)node.ObjectInstance.Bank;
            var to = (XmlBank)node.Owner.Bank;
            XmlNode moved = to.Document.ImportNode(node.ObjectInstance.Node, true);
            from.DeleteObject(node.ObjectInstance);
            to.AddObject((XmlElement)moved);
            UpdateTree();
        }

        /// <summary>
        /// Adds, in the owner's bank, a new object of the type chosen whose field refers to the
        /// referenced object, and has the owner's reference name the new object instead.
        /// </summary>
        private void InsertWrapper(ObjectRefNode node, TypeDefinition type, FieldDefinition field)
        {
            var bank = (XmlBank)node.Owner.Bank;
            string name = node.ObjectInstance.Name + "_WRAPPER";
            for (int i = 2; null != XmlBankManager.FindObject(bank.Type, name); i++)
            {
                name = node.ObjectInstance.Name + "_WRAPPER_" + i;
            }
            XmlElement wrapper = bank.Document.CreateElement(type.Name);
            wrapper.SetAttribute("name", name);
            wrapper.AppendChild(bank.Document.CreateElement(field.Name)).InnerText = node.ObjectInstance.Name;
            IObjectInstance added = bank.AddObject(wrapper);
            node.Reference.Node.InnerText = name;
            UpdateTree();
            m_TreeView.SelectedNode = FindNode(added);
        }

        private void RemoveReference(ObjectRefNode node)
        {
            node.Reference.Node.ParentNode.RemoveChild(node.Reference.Node);
            UpdateTree();
        }
    }
}
