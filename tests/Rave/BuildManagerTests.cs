/*
 * Runs metadata builds and build-set builds on a UI thread context, then reads the results from
 * the build output windows they open. Each test loads a sample copy whose settings point at the
 * compiler in the Stubs folder and at a build server port. FinishedBuild pumps the UI thread until
 * a window with the given title no longer ends in "building". It then returns the window's title,
 * output text and result label. Dispose closes every build window and the context, then asserts
 * that none are still open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using Rave.BuildManager;
using Rave.BuildManager.Infrastructure.Enums;
using Rave.BuildManager.Popups;
using Rave.Utils;
using Tests.ToolClasses;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class BuildManagerTests : IDisposable
    {
        /// <summary>
        /// Made in each test, since xunit sets its own context after the constructor.
        /// </summary>
        private UiThreadContext m_Ui;

        /// <summary>
        /// On a UI thread, the sample's copy, loaded, with the metadata compiler stand-in and the
        /// build server on the given port.
        /// </summary>
        private RaveSample LoadSample(int serverPort)
        {
            m_Ui = new UiThreadContext();
            var sample = new RaveSample();
            // The settings file is edited on disk before Load, since Load reads the compiler path
            // and server port from it.
            XDocument settings = XDocument.Load(sample.SettingsPath);
            settings.Root.Element("MetadataSettings").Element("MetadataCompilerPath").Value = Path.Combine(Stubs.Folder, "MetadataCompiler", "bin", "MetadataCompiler.exe");
            settings.Root.Element("BuildServer").Element("ServerPort").Value = serverPort.ToString();
            settings.Save(sample.SettingsPath);
            sample.Load();
            return sample;
        }

        private static int FreePort()
        {
            // Port 0 asks the OS for an unused port; the port is read back and the listener
            // released, so the server or client can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The finished build window with the title given; its output and its result.
        /// </summary>
        private string[] FinishedBuild(string title)
        {
            // The window is looked up afresh on each call, so the title, text box and label come
            // from whichever form matches after pumping; Single throws if the form has more than
            // one TextBox or Label.
            Func<frmBuildOutput> window = () => Application.OpenForms.OfType<frmBuildOutput>().SingleOrDefault(w => w.Text.StartsWith(title) && !w.Text.EndsWith("building"));
            m_Ui.RunUntil(() => null != window());
            return new[] { window().Text, window().Controls.OfType<TextBox>().Single().Text.Replace("\r\n", "\n"), window().Controls.OfType<Label>().Single().Text };
        }

        /// <summary>
        /// Builds the sample's build set and gives onFinished's result.
        /// </summary>
        private bool BuildSet(string platform)
        {
            bool? succeeded = null;
            // The build set named Audio must appear exactly once in the sample's configuration;
            // the callback receives the build's success or failure.
            new BuildManager(null).Build(Configuration.BuildSets.Single(buildSet => buildSet.Name == "Audio"), platform, result => succeeded = result);
            // Pumps the UI context until the callback has set the result, so Value is only read
            // once it exists.
            m_Ui.RunUntil(() => succeeded.HasValue);
            return succeeded.Value;
        }

        public void Dispose()
        {
            frmBuildOutput.CloseAllBuildWindows();
            m_Ui.Dispose();
            // Checked after closing, so a window left open by a test makes it fail at teardown.
            Assert.Empty(Application.OpenForms.OfType<frmBuildOutput>());
        }

        [Fact]
        public void MetadataBuildsSaveTheBanksThenCompileTheTypesDefinitionsOrBanks()
        {
            using (var sample = LoadSample(FreePort()))
            {
                int saved = 0;
                var manager = new BuildManager(null);
                // Each metadata build raises SaveAllBanks before compiling, so the two builds
                // count two saves.
                manager.SaveAllBanks += () => saved++;
                manager.Build(MetadataBuildType.Code, Configuration.MetadataTypes[0]);
                manager.Build(MetadataBuildType.Data, Configuration.MetadataTypes[0]);

                Assert.Equal(2, saved);
                Assert.Equal("SOUNDS code build - succeeded", FinishedBuild("SOUNDS code")[0]);
                Assert.Equal(new[] { "SimpleSound", "MultitrackSound", "ModularSynthSound", "SoundSet", "ModularSynth", "WaveSound", "BankLoadSound", "TemplateSound" },
                             File.ReadAllLines(Path.Combine(sample.Folder, "Code", "SOUNDS.h")));
                string[] data = FinishedBuild("SOUNDS data");
                Assert.Equal("SOUNDS data build - succeeded", data[0]);
                Assert.Contains("Compiling the data of SOUNDS for PC", data[1]);
                Assert.Equal(new[] { "Collisions", "Doors", "ScriptSounds", "Synths" },
                             File.ReadAllLines(Path.Combine(sample.Folder, "Build", "PC", "SOUNDS.dat")).OrderBy(bank => bank));
            }
        }

        [Fact]
        public void ABuildSetsJobGoesToTheBuildServerAndItsAnswerShows()
        {
            int port = FreePort();
            // The server gets the port as its argument, and its output is redirected so that its
            // first line can confirm it is listening before the sample connects.
            var server = Process.Start(new ProcessStartInfo(Path.Combine(Stubs.Folder, "BuildServer", "bin", "BuildServer.exe"), port.ToString())
                                           { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Assert.Equal("Listening for jobs on port " + port, server.StandardOutput.ReadLine());
                using (LoadSample(port))
                {
                    Assert.True(BuildSet("All Platforms"));
                    string[] build = FinishedBuild("Audio build for All Platforms");
                    Assert.Equal("Audio build for All Platforms - succeeded", build[0]);
                    Assert.Equal("Job Audio for All Platforms\nBuilding Metadata SOUNDS\nBuilt Metadata SOUNDS\n"
                                 + "Building Metadata GAMEOBJECTS\nBuilt Metadata GAMEOBJECTS\n", build[1]);
                }
            }
            finally
            {
                // Runs in finally, so the server process is stopped even when an assert throws.
                server.Kill();
            }
        }

        [Fact]
        public void ABuildWhoseServerIsNotListeningIsReportedAsFailed()
        {
            using (LoadSample(FreePort()))
            {
                Assert.False(BuildSet("PC"));
                string[] build = FinishedBuild("Audio build for PC");
                Assert.Equal("Audio build for PC - failed", build[0]);
                // The result label names the unreachable server by its loopback address.
                Assert.StartsWith("The build server 127.0.0.1:", build[2]);
                Assert.Contains("cannot be reached", build[2]);
            }
        }
    }
}
