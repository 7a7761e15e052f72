using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using rageUsefulCSharpToolClasses;

namespace Tests.ToolClasses
{
    /// <summary>
    /// A depot of the Perforce stand-in in a temp folder, made through its commands: the
    /// workspace "pc1" of user "bob" on host "pc1" over //depot/... rooted in ws/, with
    /// proj/a.txt and proj/sub/b.txt submitted in change 1. ragePerforce is pointed at it through
    /// its Port (the depot folder) and the TEMP, COMPUTERNAME and USERNAME it reads.
    /// </summary>
    public sealed class PerforceDepot : IDisposable
    {
        public readonly TempFolder Temp = new TempFolder();

        public PerforceDepot()
        {
            Stubs.PutOnPath();
            Environment.SetEnvironmentVariable("TEMP", Temp.Path);
            Environment.SetEnvironmentVariable("COMPUTERNAME", "PC1");
            Environment.SetEnvironmentVariable("USERNAME", "bob");
            Environment.SetEnvironmentVariable("P4CLIENT", null);
            ragePerforce.Port = DepotFolder;
            ragePerforce.WorkspaceName = "pc1";
            ragePerforce.UserName = "bob";

            P4("client -i", "Client:\tpc1\n\nOwner:\tbob\n\nHost:\tpc1\n\nDescription:\n\tTest workspace.\n\nRoot:\t" + Workspace + "\n\nView:\n\t//depot/... //pc1/...\n");
            Temp.Write("ws/proj/a.txt", "a1");
            Temp.Write("ws/proj/sub/b.txt", "b1");
            P4("add proj/a.txt proj/sub/b.txt");
            Submit("First files.");
        }

        public string DepotFolder
        {
            get { return Temp.Path + "/depot"; }
        }

        public string Workspace
        {
            get { return Temp.Path + "/ws"; }
        }

        public string Local(string relativePath)
        {
            return Workspace + "/" + relativePath;
        }

        /// <summary>
        /// Runs the stand-in as user bob in workspace pc1, from the workspace root, and returns
        /// what it printed.
        /// </summary>
        public string P4(string arguments, string input = null)
        {
            ProcessStartInfo start = new ProcessStartInfo("p4", "-p " + DepotFolder + " -u bob -c pc1 " + arguments);
            start.UseShellExecute = false;
            start.WorkingDirectory = Workspace;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            Directory.CreateDirectory(Workspace);
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input ?? "");
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Submits every file opened in the default change; returns the change number.
        /// </summary>
        public int Submit(string description)
        {
            string created = P4("change -i", "Change:\tnew\n\nDescription:\n\t" + description + "\n\nFiles:\n\t//depot/...\n");
            int change = int.Parse(Regex.Match(created, @"Change (\d+)").Groups[1].Value);
            P4("submit -c " + change);
            return change;
        }

        /// <summary>
        /// Opens a file for edit, writes it and submits it.
        /// </summary>
        public int Change(string relativePath, string text)
        {
            P4("edit " + relativePath);
            File.WriteAllText(Local(relativePath), text);
            return Submit("Change " + relativePath + ".");
        }

        public void Dispose()
        {
            ragePerforce.DeleteChangelist(new rageStatus());
            ragePerforce.Port = "";
            ragePerforce.WorkspaceName = "";
            ragePerforce.UserName = "";
            Temp.Dispose();
        }
    }
}
