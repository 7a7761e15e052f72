/*
 * Tests the SOUNDS object browser in a shown form. It covers banks grouped under folder nodes,
 * finding objects and banks, auditioning, and the bank commands Check Out, Delete and Revert.
 * ShowSounds docks the browser and only then initialises it with the sound bank manager and type
 * definitions. The check-out test uses a sample synced from the depot fixture and opens the bank
 * in a second client, so a plain check-out is refused. Click acts on whichever node is selected,
 * so each command follows a FindObject or FindObjectBank call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Instance;
using Rave.ObjectBrowser;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.ObjectBanks;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;
using Tests.Assets;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class ObjectBrowserTests : IClassFixture<SampleDepot>
    {
        private readonly SampleDepot m_Depot;

        /// <summary>
        /// The fixture is shared by this class's tests, and its P4 helper runs commands against the
        /// same depot the sample comes from.
        /// </summary>
        public ObjectBrowserTests(SampleDepot depot)
        {
            m_Depot = depot;
        }

        /// <summary>
        /// Shows the control in the window, as the main window docks it.
        /// </summary>
        internal static TreeView Show(Form form, Control browser)
        {
            browser.Dock = DockStyle.Fill;
            form.Controls.Add(browser);
            form.Show();
            // Single expects exactly one TreeView among the browser's direct child controls.
            return browser.Controls.OfType<TreeView>().Single();
        }

        /// <summary>
        /// Clicks the item of the tree's context menu, on the node selected.
        /// </summary>
        internal static void Click(TreeView tree, string text)
        {
            tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == text).PerformClick();
        }

        private static ctrlObjectBrowser ShowSounds(Form form)
        {
            var browser = new ctrlObjectBrowser();
            Show(form, browser);
            browser.Init("SOUNDS", "Sounds/", RaveInstance.AllBankManagers["SOUNDS"], RaveInstance.AllTypeDefinitions["SOUNDS"]);
            return browser;
        }

        [Fact]
        public void ShowsTheBanksInTheirFoldersAndFindsObjects()
        {
            using (var sample = new RaveSample())
            using (var form = new Form())
            {
                sample.Load();
                ctrlObjectBrowser browser = ShowSounds(form);
                var selected = new List<IObjectInstance>();
                browser.OnSoundSelect += selected.Add;
                TreeView tree = browser.GetTreeView();

                // The lowercase search below still finds the SCRIPT_TRIGGERED folder, whose only
                // child is the ScriptSounds bank node.
                Assert.Equal(new[] { "Collisions", "Doors", "SCRIPT_TRIGGERED", "Synths" }, tree.Nodes.Cast<TreeNode>().Select(node => node.Text));
                TreeNode scriptSounds = ctrlObjectBrowser.FindTreeNode(tree, "script_triggered").Nodes.Cast<TreeNode>().Single();
                Assert.Equal(new[] { "SoundSet", "SimpleSound" }, scriptSounds.Nodes.Cast<SoundNode>().Select(node => node.ObjectInstance.TypeName));

                IObjectInstance creak = XmlBankManager.FindObject("SOUNDS", "DOOR_CREAK");
                // FindObject selects the object's node and raises OnSoundSelect exactly once.
                browser.FindObject(creak);
                Assert.Equal(new[] { creak }, selected);
                Assert.Same(creak, ((SoundNode)tree.SelectedNode).ObjectInstance);
                // FindObjectBank selects the bank's own node, the same node reached through its
                // folder above.
                browser.FindObjectBank((XmlBank)creak.Bank);
                Assert.Same(scriptSounds, tree.SelectedNode);
            }
        }

        [Fact]
        public void AnObjectIsAuditionedWhenTheTypeCanAudition()
        {
            using (var sample = new RaveSample())
            using (var form = new Form())
            {
                sample.Load();
                ctrlObjectBrowser browser = ShowSounds(form);
                var auditions = new List<string>();
                browser.AuditionSound += sound => auditions.Add("play " + sound.Name);
                browser.StopSoundAudition += sound => auditions.Add("stop " + sound.Name);
                TreeView tree = browser.GetTreeView();
                IObjectInstance glass = XmlBankManager.FindObject("SOUNDS", "GLASS_HARD");
                browser.FindObject(glass);

                // The flag is applied each time the menu is shown: Audition is hidden while the
                // flag is false and available once it is true.
                foreach (bool canAudition in new[] { false, true })
                {
                    browser.CanAudition = canAudition;
                    tree.ContextMenuStrip.Show(tree, Point.Empty);
                    Assert.Equal(canAudition, tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Audition").Available);
                    tree.ContextMenuStrip.Close();
                }
                // Audition and Stop Audition each raise their event once, for the selected object.
                Click(tree, "Audition");
                Click(tree, "Stop Audition");
                Assert.Equal(new[] { "play GLASS_HARD", "stop GLASS_HARD" }, auditions);
            }
        }

        [Fact]
        public void ABankIsCheckedOutAsAllowedAndDeletedFromOnlyOnceCheckedOut()
        {
            using (RaveSample sample = m_Depot.SubmittedSample())
            using (var form = new Form())
            {
                sample.Load();
                RaveInstance.AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
                ctrlObjectBrowser browser = ShowSounds(form);
                var changes = new List<string>();
                browser.ChangelistModified += () => changes.Add("changed");
                browser.DeleteObject += objectInstance => changes.Add("deleted " + objectInstance.Name);
                TreeView tree = browser.GetTreeView();
                IObjectInstance glass = XmlBankManager.FindObject("SOUNDS", "GLASS_SOFT");
                var bank = (XmlBank)glass.Bank;

                browser.FindObject(glass);
                using (var answer = new MessageBoxAnswer("OK"))
                {
                    // Deleting from a bank that is not checked out shows one Information box and
                    // leaves the bank clean.
                    Click(tree, "Delete");
                    Assert.Equal(new[] { "Information" }, answer.Captions);
                }
                Assert.False(bank.IsDirty);

                // Another workspace has the bank open: only a multiple check-out is allowed.
                string depotPath = RaveInstance.AssetManager.GetDepotPath(bank.FilePath);
                // Creates a second client rooted under the depot folder, then syncs and opens the
                // bank's file in it, so the bank is open in another workspace.
                m_Depot.P4("-c Other client -i", "Client:\tOther\nRoot:\t" + m_Depot.Folder + "/Other\nView:\n\t//depot/... //Other/...\n");
                m_Depot.P4("-c Other sync " + depotPath);
                m_Depot.P4("-c Other edit " + depotPath);
                browser.FindObjectBank(bank);
                using (var answer = new MessageBoxAnswer("OK"))
                {
                    Click(tree, "Check Out");
                    // The refused check-out shows an Error box and leaves the file read-only.
                    Assert.Equal(new[] { "Error" }, answer.Captions);
                }
                Assert.True(new FileInfo(bank.FilePath).IsReadOnly);
                // With multiple check-outs allowed, the same command succeeds: the file becomes
                // writable and the bank node turns blue.
                browser.AllowMultiCheckout = true;
                Click(tree, "Check Out");
                Assert.False(new FileInfo(bank.FilePath).IsReadOnly);
                Assert.Equal(Color.Blue, tree.SelectedNode.ForeColor);
                browser.FindObject(glass);
                Click(tree, "Delete");
                // Deleting now raises ChangelistModified and then DeleteObject, removes the object
                // from the lookup and the tree, and dirties the bank.
                Assert.Equal(new[] { "changed", "deleted GLASS_SOFT" }, changes);
                Assert.True(bank.IsDirty);
                Assert.Null(XmlBankManager.FindObject("SOUNDS", "GLASS_SOFT"));
                Assert.Null(ctrlObjectBrowser.FindTreeNode(tree, "GLASS_SOFT"));

                browser.FindObjectBank(bank);
                // Revert throws away the unsaved delete: the file is read-only again and the
                // object's node comes back.
                Click(tree, "Revert");
                Assert.True(new FileInfo(bank.FilePath).IsReadOnly);
                Assert.NotNull(ctrlObjectBrowser.FindTreeNode(tree, "GLASS_SOFT"));
            }
        }
    }
}
