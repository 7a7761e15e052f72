/*
 * Drives the asset manager view against a sample synced from the shared depot fixture. Two banks
 * of different metadata types are checked out, then the view is initialised and built, and its
 * tree, its selection event and its Revert command are checked. The handlers are attached before
 * Init and store the selected path, the list of changed bank paths and the changelist number, so
 * the asserts after the revert can read them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Rave.AssetBrowser;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;
using Tests.Assets;
using Xunit;

namespace Tests.Rave
{
    /// <summary>
    /// The asset manager view on the sample depot.
    /// </summary>
    [Collection("Rave")]
    public class AssetBrowserTests : IClassFixture<SampleDepot>
    {
        private readonly SampleDepot m_Depot;

        /// <summary>
        /// xunit passes in the one SampleDepot fixture that all tests in this class share.
        /// </summary>
        public AssetBrowserTests(SampleDepot depot)
        {
            m_Depot = depot;
        }

        [Fact]
        public void TheViewListsTheOpenedBanksAndARevertRaisesTheStatusChange()
        {
            using (RaveSample sample = m_Depot.SubmittedSample())
            {
                sample.Load();
                // Set before the check-outs below, so they and the view's listing go through the
                // depot-backed asset manager.
                RaveInstance.AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
                IXmlBank synths = RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("Synths");
                IXmlBank collisions = RaveInstance.AllBankManagers["GAMEOBJECTS"].FindObjectBankByName("Collisions");
                synths.CheckOut(false);
                collisions.CheckOut(false);
                ctrlVisualAssetManager view = ctrlVisualAssetManager.Instance;
                string selected = null, changelist = null;
                List<string> changed = null;
                view.BankSelected += path => selected = path;
                view.BankStatusChangedStringList += paths => changed = paths;
                view.ChangelistStatusChange += number => changelist = number;
                view.Init();
                // Creates the control without showing a window, so its tree and context menu can
                // be read.
                view.CreateControl();

                TreeView tree = view.Controls.OfType<TreeView>().Single();
                // Each top-level node must hold exactly one child whose text is a bank path;
                // Single throws if a group holds more than one.
                Assert.Equal(new[] { synths.FilePath, collisions.FilePath }, tree.Nodes.Cast<TreeNode>().Select(node => node.Nodes.Cast<TreeNode>().Single().Text));
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Assert.Equal(synths.FilePath.ToUpper(), selected);

                int synthsChangelist = RaveInstance.AssetManager.GetChangelist(synths.FilePath);
                // Emptying the document gives the revert something to undo: afterwards the bank
                // must hold its six submitted children again.
                synths.Document.DocumentElement.RemoveAll();
                using (new MessageBoxAnswer("Yes"))
                {
                    tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Revert").PerformClick();
                }

                Assert.Equal(new[] { synths.FilePath }, changed);
                Assert.Equal(synthsChangelist.ToString(), changelist);
                Assert.Equal(6, synths.Document.DocumentElement.ChildNodes.Count);
                Assert.Equal(new[] { collisions.FilePath }, tree.Nodes.Cast<TreeNode>().Select(node => node.Nodes[0].Text));
            }
        }
    }
}
