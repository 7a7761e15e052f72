using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            Stubs.PutOnPath();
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
        /// A copy of the sample project in a folder of its own in the workspace, pointed at this
        /// depot, and submitted: its banks are read-only until checked out.
        /// </summary>
        public RaveSample SubmittedSample()
        {
            var sample = new RaveSample(Workspace);
            Prepare(sample);
            P4("add " + string.Join(" ", Directory.GetFiles(sample.Folder, "*", SearchOption.AllDirectories).Select(file => "\"" + file + "\"")));
            string created = P4("change -i", "Change: new\nDescription:\n\tSample project\nFiles:\n\t//depot/...\n");
            P4("submit -c " + created.Split(' ')[1]);
            return sample;
        }

        /// <summary>
        /// Runs p4 as the sample's user in the sample's workspace, with the input given on its
        /// standard input, and returns what it printed.
        /// </summary>
        public string P4(string arguments, string input = "")
        {
            return Run("p4", "-p " + Path.Combine(Folder, "Depot") + " -c RaveSample -u rave " + arguments, input);
        }

        private static string Run(string program, string arguments, string input = "")
        {
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(startInfo))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        public void Dispose()
        {
            m_Temp.Dispose();
        }
    }
}
