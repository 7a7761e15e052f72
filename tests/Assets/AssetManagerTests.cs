using System;
using System.IO;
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
        private readonly SampleDepot m_Depot;
        private readonly RaveSample m_Sample = new RaveSample();
        private readonly IAssetManager m_AssetManager;

        public AssetManagerTests(SampleDepot depot)
        {
            m_Depot = depot;
            depot.Prepare(m_Sample);
            m_Sample.Load();
            m_AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
        }

        public void Dispose()
        {
            m_Sample.Dispose();
        }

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
            Assert.Null(m_AssetManager.GetLocalPath("//other/Game/peds.meta"));
        }

        [Fact]
        public void ExistsAsAssetOnlyForFilesInTheDepotNotDeleted()
        {
            File.WriteAllText(LocalPath("Game/Data/local.txt"), "not added");

            Assert.True(m_AssetManager.ExistsAsAsset(LocalPath("Game/Data/peds.meta")));
            Assert.False(m_AssetManager.ExistsAsAsset(LocalPath("Audio/Waves/Speech/GONE_01.wav")));
            Assert.False(m_AssetManager.ExistsAsAsset(LocalPath("Game/Data/local.txt")));
        }

        [Fact]
        public void GetLatestBringsAnOlderWorkspaceUpToDate()
        {
            string wave = LocalPath("Audio/Waves/Speech/HELLO_01.wav");
            string folder = LocalPath("Audio/Waves/Speech") + "\\";
            m_Depot.P4("sync " + wave + "#1");
            Assert.False(m_AssetManager.HaveLatest(folder));

            Assert.True(m_AssetManager.GetLatest(folder, false));

            Assert.True(m_AssetManager.HaveLatest(folder));
            Assert.Equal("HELLO_01 take 2\n", File.ReadAllText(wave));
        }

        [Fact]
        public void GetLatestForceErrorsWritesOverALocalChangeThatGetLatestKeeps()
        {
            string wave = LocalPath("Audio/Waves/Speech/HELLO_01.wav");
            File.SetAttributes(wave, FileAttributes.Normal);
            File.WriteAllText(wave, "changed here");
            Assert.True(m_AssetManager.GetLatest(wave, false));
            Assert.Equal("changed here", File.ReadAllText(wave));

            Assert.True(m_AssetManager.GetLatestForceErrors(wave));

            Assert.Equal("HELLO_01 take 2\n", File.ReadAllText(wave));
        }

        [Fact]
        public void AFailedRequestCarriesPerforcesErrors()
        {
            var request = new P4RunCmdRequest("submit", new[] { "-c", "99" });
            ((IP4RequestHandler)m_AssetManager.RequestHandler).ActionRequest(request);

            Assert.Equal(RequestStatus.Failed, request.Status);
            Assert.Equal("Change 99 unknown.", request.FormattedErrors);
        }
    }
}
