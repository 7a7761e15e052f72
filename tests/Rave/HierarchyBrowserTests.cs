/*
 * Exercises the hierarchy browser on the loaded sample inside a shown form. The first test shows
 * an object's references as child nodes, including a missing reference, and a template's proxy
 * objects. The second uses the node context menu for a check-out and a wrapper insertion. Sound
 * looks objects up by name in the SOUNDS lookup table under the BASE id, so each call sees the
 * table's current content, including objects that menu actions add.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.HierarchyBrowser;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.ObjectBanks;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class HierarchyBrowserTests
    {
        internal static IObjectInstance Sound(string name)
        {
            return RaveInstance.ObjectLookupTables[new ObjectLookupId("SOUNDS", "BASE")][name];
        }

        /// <summary>
        /// The loaded sample and a browser in a shown window.
        /// </summary>
        private static HierarchyBrowser ShowBrowser(RaveSample sample, Form form)
        {
            sample.Load();
            // SortTree orders the nodes; the child lists asserted below are in alphabetical order.
            var browser = new HierarchyBrowser { Dock = DockStyle.Fill, SortTree = true };
            browser.Init("Hierarchy Viewer", null);
            form.Controls.Add(browser);
            form.Show();
            return browser;
        }

        /// <summary>
        /// Selects the node and opens its context menu.
        /// </summary>
        private static ToolStripItem[] OpenMenu(TreeView tree, TreeNode node)
        {
            tree.SelectedNode = node;
            // The items are copied while the menu is open, so their enabled and visible state is
            // the one set for the selected node.
            tree.ContextMenuStrip.Show(tree, Point.Empty);
            ToolStripItem[] items = tree.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
            tree.ContextMenuStrip.Close();
            return items;
        }

        [Fact]
        public void ShowsWhatAnObjectsReferencesReachAMissingOneAsSuchAndATemplatesObjects()
        {
            using (var sample = new RaveSample())
            using (var form = new Form())
            {
                HierarchyBrowser browser = ShowBrowser(sample, form);
                // ShouldAppendType adds the type in brackets to each node's text, or "(missing)"
                // when a reference finds no object.
                browser.ShouldAppendType = true;
                HeirarchyNode selected = null;
                browser.NodeSelected += node => selected = node;
                TreeView tree = browser.Controls.OfType<TreeView>().Single();

                browser.ShowHierarchy(Sound("DOOR_OPEN"), true);
                var root = (ObjectNode)tree.Nodes.Cast<TreeNode>().Single();
                Assert.Same(Sound("DOOR_OPEN"), root.ObjectInstance);
                Assert.Equal(new[] { "DOOR_OPEN_HANDLE (WaveSound)", "DOOR_OPEN_LATCH (missing)", "DOOR_OPEN_SWING (BankLoadSound)" },
                             root.Nodes.Cast<TreeNode>().Select(node => node.Text));
                // A reference that reaches no object keeps a null ObjectInstance.
                Assert.Null(((ObjectRefNode)root.Nodes[1]).ObjectInstance);
                Assert.Equal("DOOR_SLAM (TemplateSound)", root.Nodes[2].Nodes[0].Text);
                // ShowNode finds the nested object's node and raises NodeSelected with it.
                browser.ShowNode(Sound("DOOR_SLAM"));
                Assert.Same(Sound("DOOR_SLAM"), ((ObjectRefNode)selected).ObjectInstance);

                // A template's root is a TemplateNode, and its children carry proxy objects
                // instead of bank instances.
                browser.ShowHierarchy(XmlBankManager.FindTemplate("SOUNDS", "COLLISION_IMPACT"), true);
                var impact = (TemplateNode)tree.Nodes.Cast<TreeNode>().Single();
                Assert.Equal("IMPACT (MultitrackSound)", impact.Text);
                Assert.Equal("IMPACT_LAYER", ((TemplateNode)impact.Nodes.Cast<TreeNode>().Single()).ProxyObject.Name);
            }
        }

        [Fact]
        public void TheMenuOffersWhatTheFlagsAllowAndAWrapperGoesIntoACheckedOutBank()
        {
            using (var sample = new RaveSample())
            using (var form = new Form())
            {
                HierarchyBrowser browser = ShowBrowser(sample, form);
                browser.CanLocalCheckOut = browser.CanInsertWrapper = browser.CanRemoveReference = true;
                int changes = 0;
                browser.ChangeListModified += () => changes++;
                TreeView tree = browser.Controls.OfType<TreeView>().Single();
                var doors = (XmlBank)Sound("DOOR_OPEN").Bank;
                // Once the status is refreshed, the read-only file means the bank is not checked
                // out, so the menu offers Local Check Out.
                File.SetAttributes(doors.FilePath, FileAttributes.ReadOnly);
                doors.UpdateStatus();
                browser.ShowHierarchy(Sound("DOOR_OPEN"), true);

                ToolStripItem[] items = OpenMenu(tree, tree.Nodes[0].Nodes[0]);
                Assert.Equal(new[] { "Local Check Out", "Insert Wrapper", "Remove Reference" }, items.Select(item => item.Text));
                // Insert Wrapper is shown but disabled while the bank is not checked out.
                Assert.False(items[1].Enabled);
                items[0].PerformClick();
                Assert.Contains(doors, RaveInstance.CheckedOutBanks);
                Assert.Equal(1, changes);

                // Once the bank is checked out, the first item is the wrapper menu, which lists
                // the types a wrapper can have.
                var wrapperTypes = (ToolStripMenuItem)OpenMenu(tree, tree.Nodes[0].Nodes[0])[0];
                Assert.Equal(new[] { "MultitrackSound", "ModularSynthSound", "SoundSet", "BankLoadSound" },
                             wrapperTypes.DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
                // Choosing MultitrackSound creates DOOR_OPEN_HANDLE_WRAPPER referencing the handle
                // and points DOOR_OPEN at it, which dirties the bank and selects the new object.
                wrapperTypes.DropDownItems[0].PerformClick();

                Assert.True(doors.IsDirty);
                Assert.Equal("DOOR_OPEN_HANDLE_WRAPPER", doors.Document.SelectSingleNode("//MultitrackSound[@name='DOOR_OPEN']/SoundRef").InnerText);
                Assert.Equal("DOOR_OPEN_HANDLE", Sound("DOOR_OPEN_HANDLE_WRAPPER").Node["SoundRef"].InnerText);
                Assert.Equal("DOOR_OPEN_HANDLE", tree.Nodes[0].Nodes[0].Nodes[0].Text);
                Assert.Same(Sound("DOOR_OPEN_HANDLE_WRAPPER"), ((ObjectNode)tree.SelectedNode).ObjectInstance);
            }
        }
    }
}
