using System;
using System.Diagnostics;
using System.IO;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;
using Tests.Rave;
using Tests.ToolClasses;
using Xunit;

namespace Tests.Assets
{
    /// <summary>
    /// The sample depot, made in a temp folder by the sample's make-depot.sh through the Perforce
    /// stand-in.
    /// </summary>
    public sealed class SampleDepot : IDisposable
    {
        public SampleDepot()
        {
            Run("bash", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RaveSample", "make-depot.sh") + "\" " + Folder);
        }

        private readonly TempFolder m_Temp = new TempFolder();

        public string Folder
        {
            get { return m_Temp.Path; }
        }

        public string Workspace
        {
            get { return Path.Combine(Folder, "Workspace"); }
        }

        /// <summary>
        /// Points a copy of the sample project at this depot and its wiki page, and has the asset
        /// manager connect afresh with the copy's settings.
        /// </summary>
        public void Prepare(RaveSample sample)
        {
            File.WriteAllText(sample.SettingsPath, File.ReadAllText(sample.SettingsPath).Replace("/tmp/RaveSample", Folder));
            AssetManagerFactory.GetInstance(AssetManagerType.Perforce).Disconnect();
        }

        /// <summary>
        /// Runs p4 as the sample's user in the sample's workspace.
        /// </summary>
        public void P4(string arguments)
        {
            Run("p4", "-p " + Path.Combine(Folder, "Depot") + " -c RaveSample -u rave " + arguments);
        }

        private static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            m_Temp.Dispose();
        }
    }
}
