/*
 * Runs the Perforce asset manager against the sample depot that SampleDepot builds once for the
 * whole class, with a fresh copy of the sample project loaded for each test. The depot and its
 * workspace are shared, so files a test writes, syncs or submits stay there for the tests after
 * it. xUnit runs the tests of a class one at a time, and the "Rave" collection keeps this class
 * from running beside the other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.ObjectBanks;
using Rave.Utils;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Perforce;
using Solvitra.AssetManager.Perforce.Interfaces;
using Tests.Rave;
using Xunit;

namespace Tests.Assets
{
    /// <summary>
    /// The Perforce asset manager on the sample depot, connected with the sample project's settings.
    /// </summary>
    [Collection("Rave")]
    public class AssetManagerTests : IClassFixture<SampleDepot>, IDisposable
    {
        /// <summary>
        /// Class fixture: the same depot for every test here, made in the fixture's constructor and
        /// removed in its Dispose.
        /// </summary>
        private readonly SampleDepot m_Depot;
        private readonly RaveSample m_Sample = new RaveSample();
        private readonly IAssetManager m_AssetManager;

        /// <summary>
        /// Order matters: Prepare rewrites the copy's settings to name this depot and disconnects
        /// the manager before Load reads those settings, so the manager obtained after that
        /// connects with them.
        /// </summary>
        public AssetManagerTests(SampleDepot depot)
        {
            m_Depot = depot;
            depot.Prepare(m_Sample);
            m_Sample.Load();
            m_AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
        }

        /// <summary>
        /// Only the per-test sample copy goes; the depot lives until the class is done.
        /// </summary>
        public void Dispose()
        {
            m_Sample.Dispose();
        }

        /// <summary>
        /// Takes a path relative to the workspace root, as written with "/" in the tests.
        /// </summary>
        private string LocalPath(string relativePath)
        {
            return Path.Combine(m_Depot.Workspace, relativePath);
        }

        [Fact]
        public void PathsMapBetweenDepotAndWorkspace()
        {
            Assert.Equal(LocalPath("Game/Data/peds.meta"), m_AssetManager.GetLocalPath("//depot/Game/Data/peds.meta"));
            Assert.Equal("//depot/Game/Data/peds.meta", m_AssetManager.GetDepotPath(LocalPath("Game/Data/peds.meta")));
            // A folder with its trailing separator, as App passes the compiler's folder.
            Assert.Equal("//depot/Game/Data/...", m_AssetManager.GetDepotPath(LocalPath("Game/Data") + "\\"));
            // A depot path outside //depot has no place in the workspace, so no local path is
            // expected.
            Assert.Null(m_AssetManager.GetLocalPath("//other/Game/peds.meta"));
        }

        [Fact]
        public void ExistsAsAssetOnlyForFilesInTheDepotNotDeleted()
        {
            File.WriteAllText(LocalPath("Game/Data/local.txt"), "not added");

            // peds.meta is submitted in the depot; GONE_01.wav is expected not to count as an
            // asset; local.txt was only written to disk above and never added.
            Assert.True(m_AssetManager.ExistsAsAsset(LocalPath("Game/Data/peds.meta")));
            Assert.False(m_AssetManager.ExistsAsAsset(LocalPath("Audio/Waves/Speech/GONE_01.wav")));
            Assert.False(m_AssetManager.ExistsAsAsset(LocalPath("Game/Data/local.txt")));
        }

        [Fact]
        public void GetLatestBringsAnOlderWorkspaceUpToDate()
        {
            string wave = LocalPath("Audio/Waves/Speech/HELLO_01.wav");
            string folder = LocalPath("Audio/Waves/Speech") + "\\";
            // Syncing the wave back to revision 1 leaves the folder behind the head, so HaveLatest
            // must be false until GetLatest runs.
            m_Depot.P4("sync " + wave + "#1");
            Assert.False(m_AssetManager.HaveLatest(folder));

            Assert.True(m_AssetManager.GetLatest(folder, false));

            Assert.True(m_AssetManager.HaveLatest(folder));
            // The head revision's text, which the revision 1 sync above had replaced.
            Assert.Equal("HELLO_01 take 2\n", File.ReadAllText(wave));
        }

        [Fact]
        public void GetLatestTakesARelativeSettingsPathFromTheSettingsFilesFolder()
        {
            // A submitted copy lives inside the workspace, so its files have depot paths and can
            // be changed from a second client.
            using (RaveSample sample = m_Depot.SubmittedSample())
            {
                sample.Load();
                string packs = Path.Combine(sample.Folder, "Build/PC/BuildInfo/Packs.xml");
                string depotFile = m_AssetManager.GetDepotPath(packs);
                // The same file under the second client's root: the depot path without "//depot"
                // is appended, for example "//depot/X/Packs.xml" becomes Folder/Other/X/Packs.xml.
                string other = Path.Combine(m_Depot.Folder, "Other") + depotFile.Substring("//depot".Length);
                m_Depot.P4("-c Other client -i", "Client:\tOther\nRoot:\t" + m_Depot.Folder + "/Other\nView:\n\t//depot/... //Other/...\n");
                m_Depot.P4("-c Other sync " + depotFile);
                m_Depot.P4("-c Other edit " + depotFile);
                File.WriteAllText(other, "<PackList />");
                // "change -i" prints a line whose second word is the new change number, for
                // example "Change 5 created." gives "5".
                string created = m_Depot.P4("-c Other change -i", "Change: new\nDescription:\n\tNew packs\nFiles:\n\t//depot/...\n");
                m_Depot.P4("-c Other submit -c " + created.Split(' ')[1]);

                // As App gets the latest build info at start-up.
                m_AssetManager.GetLatest(Configuration.PlatformSettings.Single().BuildInfo, false);

                // The workspace copy now holds the text submitted from the other client.
                Assert.Equal("<PackList />", File.ReadAllText(packs));
            }
        }

        [Fact]
        public void ReconnectThrowsWhenTheServerCannotBeReached()
        {
            using (var sample = new RaveSample())
            {
                // The depot address in the copied settings becomes a host that cannot be reached,
                // so Reconnect has no server to talk to. Assert.Throws passes only when the thrown
                // type is exactly Exception, not a subclass of it.
                File.WriteAllText(sample.SettingsPath, File.ReadAllText(sample.SettingsPath).Replace("/tmp/RaveSample/Depot", "nohost:1666"));
                sample.Load();

                Assert.Throws<Exception>(() => m_AssetManager.Reconnect());
            }
        }

        [Fact]
        public void GetLatestForceErrorsWritesOverALocalChangeThatGetLatestKeeps()
        {
            string wave = LocalPath("Audio/Waves/Speech/HELLO_01.wav");
            File.SetAttributes(wave, FileAttributes.Normal);
            File.WriteAllText(wave, "changed here");
            // Plain GetLatest still reports success but leaves the locally changed file as it is.
            Assert.True(m_AssetManager.GetLatest(wave, false));
            Assert.Equal("changed here", File.ReadAllText(wave));

            Assert.True(m_AssetManager.GetLatestForceErrors(wave));

            // After the forced get the file holds the head revision's text again.
            Assert.Equal("HELLO_01 take 2\n", File.ReadAllText(wave));
        }

        [Fact]
        public void ACheckOutIsOpenInItsChangelistUntilItIsReverted()
        {
            // One file already in the depot and one only on disk go into the same new changelist.
            string meta = LocalPath("Game/Data/peds.meta");
            string added = LocalPath("Game/Data/added.meta");
            File.WriteAllText(added, "new");
            int changelist = m_AssetManager.CreateChangelist("Rave check-out");

            m_AssetManager.CheckOut(meta, changelist);
            m_AssetManager.CheckOut(added, changelist);

            Assert.False(new FileInfo(meta).IsReadOnly);
            Assert.Equal(changelist, m_AssetManager.GetChangelist(meta));
            Assert.Equal("Rave check-out", m_AssetManager.GetPendingChangelists()[changelist]);
            // Both files are listed as open in the changelist; they are sorted first, so the order
            // in which they come back does not matter.
            Assert.Equal(new[] { added, meta }, m_AssetManager.GetOpenedFiles(changelist).OrderBy(path => path));

            m_AssetManager.Revert(changelist);

            Assert.True(new FileInfo(meta).IsReadOnly);
            // -1 is what GetChangelist gives for a file that is not open.
            Assert.Equal(-1, m_AssetManager.GetChangelist(meta));
            // Reverting the changelist also leaves no pending changelist.
            Assert.Empty(m_AssetManager.GetPendingChangelists());
        }

        [Fact]
        public void ABankIsCheckedOutUntilItIsRevertedOrCheckedIn()
        {
            using (RaveSample sample = m_Depot.SubmittedSample())
            {
                sample.Load();
                // The banks reach Perforce through RaveInstance.AssetManager, so it is set to this
                // test's manager.
                RaveInstance.AssetManager = m_AssetManager;
                IXmlBank synths = RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("Synths");
                Assert.Empty(RaveInstance.CheckedOutBanks);

                synths.CheckOut(false);
                Assert.Equal(new[] { synths }, RaveInstance.CheckedOutBanks);
                synths.Document.DocumentElement.RemoveAll();
                synths.Revert();
                Assert.Empty(RaveInstance.CheckedOutBanks);
                // Revert reloads the bank from its file, bringing back the six children that
                // RemoveAll cleared.
                Assert.Equal(6, synths.Document.DocumentElement.ChildNodes.Count);

                // File > Save / Check In Project: every checked-out bank is checked in, the
                // changed ones saved first.
                IXmlBank doors = RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("Doors");
                synths.CheckOut(false);
                doors.CheckOut(false);
                synths.Document.DocumentElement.RemoveAll();
                // Answers the message box with "Yes" and records its captions; the one caption
                // expected is the check-in prompt.
                using (var answer = new MessageBoxAnswer("Yes"))
                {
                    Assert.True(XmlBankManager.PromptOnExit(RaveInstance.AllBankManagers, false));
                    Assert.Equal(new[] { "Check In Banks" }, answer.Captions);
                }
                Assert.False(synths.IsDirty);
                Assert.True(new FileInfo(synths.FilePath).IsReadOnly);
                Assert.Empty(RaveInstance.CheckedOutBanks);
                // The sample's submit made revision 1, so a head revision of 2 shows that the
                // check-in reached the depot.
                Assert.Contains("headRev 2", m_Depot.P4("fstat " + synths.FilePath));
            }
        }

        [Fact]
        public void AFailedRequestCarriesPerforcesErrors()
        {
            // Change 99 does not exist in the sample depot, so the submit must fail and carry
            // Perforce's own error text.
            var request = new P4RunCmdRequest("submit", new[] { "-c", "99" });
            ((IP4RequestHandler)m_AssetManager.RequestHandler).ActionRequest(request);

            Assert.Equal(RequestStatus.Failed, request.Status);
            Assert.Equal("Change 99 unknown.", request.FormattedErrors);
        }
    }
}
