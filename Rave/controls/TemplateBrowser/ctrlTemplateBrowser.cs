/*
 * Fills the tree with template banks, adds one TemplateTreeNode per template, and turns selection,
 * the context menu and deletion on those nodes into events for the host. Init has to run before
 * the menu is used, because it stores the type and type definitions that the search for a
 * template's users reads. Each time the menu updates, that search goes through every loaded object
 * of the type. An object counts when one of its child fields is defined as a template reference
 * and its text equals the template's name, ignoring case. Delete removes the template through its
 * bank and raises TemplateDeleted only when DeleteFromBank reports success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Rave.ObjectBrowser.Infrastructure;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.TemplateBrowser.Infrastructure;
using Rave.TemplateBrowser.Infrastructure.Interfaces;
using Rave.TypeDefinitions;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.ObjectBanks;
using Rave.Types.Objects;
using Rave.Utils;

namespace Rave.TemplateBrowser
{
    /// <summary>
    /// The browser of one metadata type's templates: its template banks, in their folders below the
    /// type's template path, and their templates. Selecting a template shows it; the context menu
    /// lists the objects that use a template (their TemplateRef fields name it), deletes templates,
    /// and checks banks out and in.
    /// </summary>
    public class ctrlTemplateBrowser : BankBrowser, ITemplateBrowser
    {
        private readonly ToolStripMenuItem m_ObjectsUsingIt;
        private readonly ToolStripMenuItem m_Delete;
        private string m_Type;
        private ITypeDefinitions m_TypeDefinitions;

        public ctrlTemplateBrowser()
        {
            // Its items, the objects using the template, are made as the menu opens.
            m_ObjectsUsingIt = new ToolStripMenuItem("Find Objects Using It");
            Tree.ContextMenuStrip.Items.Add(m_ObjectsUsingIt);
            m_Delete = AddMenuItem("Delete", () =>
                {
                    // The cast depends on UpdateMenu, which makes Delete available only while a
                    // template node is selected.
                    Template template = ((TemplateTreeNode)Tree.SelectedNode).Template;
                    if (DeleteFromBank(bank => bank.DeleteTemplate(template)) && null != TemplateDeleted)
                    {
                        TemplateDeleted(template);
                    }
                });
        }

        public event Action<ITemplate> TemplateSelected;

        public event Action<ITemplate> TemplateDeleted;

        public event Action ChangeListModified;

        public event Action<IObjectInstance> FindObject;

        public void Init(XmlBankManager bankManager, string templatePath, string type, ITypeDefinitions typeDefinitions)
        {
            // Stored before Build because ObjectsUsing and NamesTemplate read them whenever the
            // menu updates.
            m_Type = type;
            m_TypeDefinitions = typeDefinitions;
            // templatePath is relative to the configured object XML path.
            Build(Path.Combine(Configuration.ObjectXmlPath, templatePath), bankManager.Banks);
        }

        public void FindTemplate(ITemplate template)
        {
            // Searches the whole tree and compares each TemplateTreeNode's template with the one
            // given using ==.
            ShowNode(FindNode(Tree.Nodes, node => node is TemplateTreeNode && ((TemplateTreeNode)node).Template == template));
        }

        protected override void FillBank(BankNode node)
        {
            foreach (Template template in node.Bank.Templates)
            {
                node.Nodes.Add(new TemplateTreeNode(template));
            }
        }

        protected override void OnNodeSelected(TreeNode node)
        {
            if (node is TemplateTreeNode && null != TemplateSelected)
            {
                TemplateSelected(((TemplateTreeNode)node).Template);
            }
        }

        protected override void UpdateMenu(TreeNode node)
        {
            var templateNode = node as TemplateTreeNode;
            // Both items are hidden on bank or folder nodes. The drop-down is cleared every time
            // so that users of the previously selected template do not pile up.
            m_ObjectsUsingIt.Available = m_Delete.Available = null != templateNode;
            m_ObjectsUsingIt.DropDownItems.Clear();
            if (null == templateNode)
            {
                return;
            }

            foreach (IObjectInstance objectInstance in ObjectsUsing(templateNode.Template))
            {
                // Copied into a local so that each click handler captures its own object.
                IObjectInstance user = objectInstance;
                m_ObjectsUsingIt.DropDownItems.Add(objectInstance.Name, null, (sender, e) =>
                    {
                        if (null != FindObject)
                        {
                            FindObject(user);
                        }
                    });
            }
            if (0 == m_ObjectsUsingIt.DropDownItems.Count)
            {
                // A disabled placeholder keeps the submenu from opening empty.
                m_ObjectsUsingIt.DropDownItems.Add(new ToolStripMenuItem("No object uses it") { Enabled = false });
            }
        }

        protected override void OnChangelistModified()
        {
            if (null != ChangeListModified)
            {
                ChangeListModified();
            }
        }

        /// <summary>
        /// The loaded objects of the type, by name, with a TemplateRef field naming the template.
        /// </summary>
        private IEnumerable<IObjectInstance> ObjectsUsing(Template template)
        {
            // For example, an object with a template-reference field holding "loud" is listed for
            // a template named "Loud". The results come out sorted by object name.
            return XmlBankManager.FindObjects(m_Type)
                .Where(objectInstance => objectInstance.Node.ChildNodes.Cast<XmlNode>().Any(field => NamesTemplate(objectInstance, field, template)))
                .OrderBy(objectInstance => objectInstance.Name);
        }

        private bool NamesTemplate(IObjectInstance objectInstance, XmlNode field, Template template)
        {
            // A field counts only when the object's type has a definition and that definition has
            // a field of the same name. A child of an undefined type never matches.
            TypeDefinition typeDefinition = m_TypeDefinitions.FindTypeDefinition(objectInstance.TypeName);
            FieldDefinition fieldDefinition = null == typeDefinition ? null : typeDefinition.FindField(field.Name);
            return null != fieldDefinition && fieldDefinition.IsTemplateReference
                   && string.Equals(field.InnerText, template.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
