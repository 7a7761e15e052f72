/*
 * Tests the wave browser on the sample's built wave lists. Start loads the sample and runs the
 * start-up steps in order: create the pending lists, Init, build the slot references, then load
 * the lists into the tree. The tests check the tree's waves, colours and slot tooltips, Init
 * failing when a pack file is missing, and adding and removing waves through the pending list in a
 * depot workspace. They also check the bank and wave context menus, and SelectNode finding banks
 * and waves or showing an error.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Instance;
using Rave.WaveBrowser.WaveBrowser;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;
using Tests.Assets;
using Xunit;

namespace Tests.Rave
{
    /// <summary>
    /// The wave browser on the sample's built wave lists (Build/PC/BuildInfo), its pending list and
    /// its wave slots.
    /// </summary>
    [Collection("Rave")]
    public class WaveBrowserTests : IClassFixture<SampleDepot>
    {
        /// <summary>
        /// The class fixture, used by the pending list test, which needs a sample submitted in a
        /// workspace so the list can be checked out.
        /// </summary>
        private readonly SampleDepot m_Depot;

        public WaveBrowserTests(SampleDepot depot)
        {
            m_Depot = depot;
        }

        /// <summary>
        /// The wave browser of the loaded sample, started as the main window starts it.
        /// </summary>
        internal static ctrlWaveBrowser Start(RaveSample sample)
        {
            sample.Load();
            var browser = new ctrlWaveBrowser();
            browser.CreatePendingWaveLists();
            // Init reads each pack file and is false if one cannot be read, as the missing pack
            // file test shows; without it the tree cannot be built.
            Assert.True(browser.Init());
            // Called on the class, not on this browser.
            ctrlWaveBrowser.BuildSlotRefs();
            browser.LoadWaveLists(false);
            return browser;
        }

        internal static TreeView Tree(ctrlWaveBrowser browser)
        {
            // The tree is the one TreeView among the editor tree view's own controls.
            return ((Control)browser.GetEditorTreeView()).Controls.OfType<TreeView>().Single();
        }

        [Fact]
        public void TheTreeHoldsTheBuiltWavesWithThePendingChangesAndTheSlots()
        {
            using (var sample = new RaveSample())
            using (ctrlWaveBrowser browser = Start(sample))
            {
                TreeView tree = Tree(browser);
                Assert.Equal(new[] { "SFX_COLLISIONS", "SFX_SCRIPT", "SPEECH_PEDS" }, tree.Nodes.Cast<TreeNode>().Select(node => node.Text));
                TreeNode glass = tree.Nodes["SFX_COLLISIONS"].Nodes["GLASS"];
                // GLASS_CRACK_01.WAV follows the two built glass waves and is green, as the DOORS
                // bank's last wave is after a wave is added in the pending list test.
                Assert.Equal(new[] { "GLASS_HARD_01.WAV", "GLASS_SOFT_01.WAV", "GLASS_CRACK_01.WAV" }, glass.Nodes.Cast<TreeNode>().Select(node => node.Text));
                Assert.Equal(Color.Green, glass.LastNode.ForeColor);
                // A bank with a wave slot names it in its tooltip; the SPEECH_PEDS bank's node has
                // an empty tooltip.
                Assert.Equal("Wave slot COLLISIONS", glass.ToolTipText);
                Assert.Equal(string.Empty, tree.Nodes["SPEECH_PEDS"].Nodes[0].ToolTipText);
            }
        }

        [Fact]
        public void InitIsFalseWhenAPackFileCannotBeRead()
        {
            using (var sample = new RaveSample())
            using (var browser = new ctrlWaveBrowser())
            using (var answer = new MessageBoxAnswer("OK"))
            {
                sample.Load();
                // Removing the SFX_SCRIPT pack file makes Init fail with one error box.
                File.Delete(Path.Combine(sample.Folder, "Build/PC/BuildInfo/SFX_SCRIPT.xml"));
                Assert.False(browser.Init());
                Assert.Equal(new[] { "Error" }, answer.Captions);
            }
        }

        [Fact]
        public void AnAddedWaveIsCheckedOutInThePendingListAndSavedOnClose()
        {
            using (RaveSample sample = m_Depot.SubmittedSample())
            using (ctrlWaveBrowser browser = Start(sample))
            {
                // Set after Start, so the checkout of the pending list below goes through this
                // asset manager and the sample's workspace.
                RaveInstance.AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
                string pendingList = Path.Combine(sample.Folder, "Build/PC/BuildInfo/PendingWaves.xml");
                int modified = 0;
                browser.ChangelistModified += () => modified++;
                // With no changes yet, OnClose returns true.
                using (new MessageBoxAnswer("Cancel"))
                {
                    Assert.True(browser.OnClose());
                }
                // Giving the settings file as a wave throws; since modified ends at three, this
                // failed add raises no ChangelistModified.
                Assert.Throws<ApplicationException>(() => browser.AddWaves("SFX_SCRIPT\\DOORS", new[] { sample.SettingsPath }));

                browser.AddWaves("SFX_SCRIPT\\DOORS", new[] { Path.Combine(sample.Folder, "Waves/SFX_SCRIPT/DOORS/DOOR_KNOCK_01.wav") });
                browser.RemoveWave("SFX_SCRIPT\\DOORS", "DOOR_CREAK_01.WAV");
                browser.RemoveWave("SFX_COLLISIONS\\GLASS", "GLASS_CRACK_01.WAV");

                // One event for each change: one add and two removes make three.
                Assert.Equal(3, modified);
                // The pending list is now checked out in a changelist rather than -1.
                Assert.NotEqual(-1, RaveInstance.AssetManager.GetChangelist(pendingList));
                TreeNode doors = Tree(browser).Nodes["SFX_SCRIPT"].Nodes["DOORS"];
                Assert.Equal(Color.Red, doors.FirstNode.ForeColor);
                Assert.Equal(Color.Green, doors.LastNode.ForeColor);
                // Removing GLASS_CRACK_01 takes the GLASS bank from three waves to two, and the
                // final check shows it leaves no entry in the pending list.
                Assert.Equal(2, Tree(browser).Nodes["SFX_COLLISIONS"].Nodes["GLASS"].Nodes.Count);
                using (var answer = new MessageBoxAnswer("Cancel"))
                {
                    // With unsaved changes, OnClose asks in a box captioned Wave Browser; Cancel
                    // keeps the browser open and returns false.
                    Assert.False(browser.OnClose());
                    Assert.Equal(new[] { "Wave Browser" }, answer.Captions);
                }
                using (new MessageBoxAnswer("Yes"))
                {
                    // Answering Yes saves the pending list and lets the browser close.
                    Assert.True(browser.OnClose());
                }
                // An add keeps its wave file relative to the waves folder; a remove has no file
                // attribute, which the cast turns into null and the concatenation into an empty
                // string.
                Assert.Equal(new[] { "DOOR_KNOCK_01.WAV add SFX_SCRIPT/DOORS/DOOR_KNOCK_01.wav", "DOOR_CREAK_01.WAV remove " },
                             System.Xml.Linq.XDocument.Load(pendingList).Root.Elements().Select(wave => (string)wave.Attribute("name") + " " + (string)wave.Attribute("action") + " " + (string)wave.Attribute("file")));
            }
        }

        [Fact]
        public void ABanksMenuOpensWithAddWavesAndAWavesMenuFindsTheObjectsNamingIt()
        {
            using (var sample = new RaveSample())
            using (ctrlWaveBrowser browser = Start(sample))
            {
                TreeView tree = Tree(browser);
                TreeNode doors = tree.Nodes["SFX_SCRIPT"].Nodes["DOORS"];
                tree.SelectedNode = doors;
                // On a bank node the menu opens with its first item available.
                tree.ContextMenuStrip.Show(tree, Point.Empty);
                Assert.True(tree.ContextMenuStrip.Visible);
                Assert.True(tree.ContextMenuStrip.Items[0].Available);
                tree.ContextMenuStrip.Close();

                foreach (string wave in new[] { "DOOR_SLAM_01.WAV", "DOOR_CREAK_01.WAV" })
                {
                    tree.SelectedNode = doors.Nodes[wave];
                    tree.ContextMenuStrip.Show(tree, Point.Empty);
                    var users = (ToolStripMenuItem)tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Find Objects Using This Wave");
                    // Each wave's menu lists the one object that names it, prefixed by its type.
                    Assert.Equal(wave == "DOOR_SLAM_01.WAV" ? "SOUNDS: DOOR_OPEN_HANDLE" : "SOUNDS: DOOR_CREAK",
                                 users.DropDownItems.Cast<ToolStripItem>().Single().Text);
                    tree.ContextMenuStrip.Close();
                }
            }
        }

        [Fact]
        public void SelectNodeSelectsABankOrAWaveAndTellsOfAMissingOne()
        {
            using (var sample = new RaveSample())
            using (ctrlWaveBrowser browser = Start(sample))
            {
                TreeView tree = Tree(browser);
                browser.GetEditorTreeView().SelectNode("SFX_SCRIPT\\DOORS", null);
                Assert.Equal("DOORS", tree.SelectedNode.Text);
                // The bank path is found whatever its case and with / as separator, and a wave
                // name without .WAV finds DEBRIS_01.WAV.
                browser.GetEditorTreeView().SelectNode("sfx_collisions/metal", "DEBRIS_01");
                Assert.Equal("DEBRIS_01.WAV", tree.SelectedNode.Text);

                using (var answer = new MessageBoxAnswer("OK"))
                {
                    // A wave that is not in the bank brings up one error box and leaves the
                    // selection on the bank.
                    browser.GetEditorTreeView().SelectNode("SFX_SCRIPT\\DOORS", "DOOR_KNOCK_01");
                    Assert.Equal(new[] { "Error" }, answer.Captions);
                }
                Assert.Equal("DOORS", tree.SelectedNode.Text);
            }
        }
    }
}
