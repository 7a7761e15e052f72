/*
 * Exercises the static rageNXN calls against a fresh AlienbrainProject in each test, apart from
 * the registry test. Each project gets its own server folder, logon, working path and two imported
 * files. Results are checked through rageStatus, the files written to the working path or another
 * temp folder, and the exact error strings rageNXN builds. Topics covered are registry entries,
 * logon, getting the latest, listing, check-out and check-in, renaming, branches and labels, and
 * synchronising a folder while a file is held open.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    /// <summary>
    /// rageNXN through the alienbrain stand-in. rageNXN keeps its namespace helper and its logged
    /// on projects in statics, so these tests never run in parallel; they set PATH, as the
    /// Perforce tests do, so they share those tests' collection.
    /// </summary>
    [Collection("Perforce")]
    public class AlienbrainTests
    {
        [Fact]
        public void AddsAProjectToTheRegistry()
        {
            rageStatus status;
            // AddProject writes a key under the current user's registry. Hostname takes the third
            // argument, "abserver", and NxNPassword is stored empty.
            rageNXN.AddProject("RegProj", @"\\abserver\RegProj", "abserver", "bob", "abhost", out status);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\NxN\alienbrain_client\Workspace\RegProj"))
            {
                Assert.Equal("abserver", key.GetValue("Hostname"));
                Assert.Equal("", key.GetValue("NxNPassword"));
            }
            // The key is deleted so that a later run adds it afresh.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\NxN\alienbrain_client\Workspace\RegProj");
        }

        [Fact]
        public void LogsOnOnlyToAProjectOnTheServer()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                rageStatus status;
                // A project that has no folder on the server fails to log on with this message,
                // and logging off from it afterwards fails too.
                rageNXN.LogonToProject("abserver", "Missing", "bob", out status);
                Assert.Equal("An error occurred logging in to Missing", status.ErrorString);
                rageNXN.LogoffFromProject("Missing", out status);
                Assert.False(status.Success());
            }
        }

        [Fact]
        public void GetsTheLatestIntoTheWorkingPathAndIntoAnotherFolder()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                // Imported files are read-only, so the attribute is cleared before the delete.
                File.SetAttributes(project.Local("art/a.txt"), FileAttributes.Normal);
                File.Delete(project.Local("art/a.txt"));
                rageStatus status;
                // The backslash path works, and the one-argument overload writes into the working
                // path and leaves the file read-only.
                rageNXN.GetLatest(@"Proj\art", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("a1", File.ReadAllText(project.Local("art/a.txt")));
                Assert.True((File.GetAttributes(project.Local("art/a.txt")) & FileAttributes.ReadOnly) != 0);

                string other = project.Temp.Path + "/other";
                // With a destination folder, the contents of art land directly under it, as
                // sub/b.txt rather than art/sub/b.txt.
                rageNXN.GetLatest("Proj/art/", other, false, out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("b1", File.ReadAllText(other + "/sub/b.txt"));
                // GetWorkingPath maps the project path to the local folder under ws/Proj.
                Assert.Equal(project.Local("art"), rageNXN.GetWorkingPath("Proj/art"));

                rageNXN.GetLatest("Proj/none", out status);
                // The error shows the path rewritten with a /Workspace prefix and forward slashes.
                Assert.Equal("A problem occurred getting latest /Workspace/Proj/none", status.ErrorString);
            }
        }

        [Fact]
        public void ListsFilesAndFoldersAndReadsTheirProperties()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                rageStatus status;
                // Both listings go one level deep and return paths that begin with the project
                // name and have no trailing slash: art holds only a.txt and the folder sub.
                Assert.Equal(new object[] { "Proj/art/a.txt" }, rageNXN.GetFileListForFolder("Proj/art/", out status).ToArray());
                Assert.Equal(new object[] { "Proj/art/sub" }, rageNXN.GetFolderListForFolder("Proj/art/", out status).ToArray());
                rageNXN.GetFileListForFolder("Proj/none/", out status);
                Assert.False(status.Success());

                Assert.True(rageNXN.FileExists("Proj/art/a.txt", out status));
                Assert.False(rageNXN.FileExists("Proj/art/c.txt", out status));
                // An untouched imported file is the latest version, and a local edit makes the
                // check report false.
                Assert.True(rageNXN.IsLocalFileLatestVersion("Proj/art/a.txt", out status));
                Assert.True(status.Success(), status.ErrorString);
                File.SetAttributes(project.Local("art/a.txt"), FileAttributes.Normal);
                File.WriteAllText(project.Local("art/a.txt"), "a2");
                Assert.False(rageNXN.IsLocalFileLatestVersion("Proj/art/a.txt", out status));
                // The last modified time read back falls within a minute of now.
                Assert.True((System.DateTime.Now - rageNXN.GetLastModifiedTime("Proj/art/a.txt", out status)).TotalMinutes < 1);
            }
        }

        [Fact]
        public void ChecksOutChecksInUndoesAndRenames()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                string a = project.Local("art/a.txt");
                rageStatus status;
                // An empty local path means the file's place in the working path.
                rageNXN.CheckOutFile("Proj/art/a.txt", "", false, out status);
                Assert.True(status.Success(), status.ErrorString);
                File.WriteAllText(a, "a2");
                rageNXN.CheckInFile("Proj/art/a.txt", "", "Second.", out status);
                Assert.True(status.Success(), status.ErrorString);
                // Checking in makes the file read-only again. A second check-in without a new
                // check-out fails with the message below.
                Assert.True((File.GetAttributes(a) & FileAttributes.ReadOnly) != 0);
                rageNXN.CheckInFile("Proj/art/a.txt", "", "Again.", out status);
                Assert.Equal("A problem occurred checking in Proj/art/a.txt", status.ErrorString);

                File.SetAttributes(a, FileAttributes.Normal);
                File.WriteAllText(a, "stale");
                // Checking out with true overwrites the local "stale" text with the server's "a2".
                rageNXN.CheckOutFile("Proj/art/a.txt", a, true, out status);
                Assert.Equal("a2", File.ReadAllText(a));
                File.WriteAllText(a, "a3");
                // Undoing with true keeps the local "a3". Undoing again with false succeeds and
                // restores "a2".
                rageNXN.UndoCheckOutFile("Proj/art/a.txt", true, out status);
                Assert.Equal("a3", File.ReadAllText(a));
                rageNXN.UndoCheckOutFile("Proj/art/a.txt", false, out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("a2", File.ReadAllText(a));

                // A bare name renames the file within its folder. A path that starts with "/"
                // moves the folder, so sub becomes Proj/moved.
                rageNXN.RenameFile("Proj/art/a.txt", "c.txt", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.True(rageNXN.FileExists("Proj/art/c.txt", out status));
                Assert.False(rageNXN.FileExists("Proj/art/a.txt", out status));
                rageNXN.RenameFile("Proj/art/sub", "/Proj/moved", out status);
                Assert.True(rageNXN.FileExists("Proj/moved/b.txt", out status));
            }
        }

        [Fact]
        public void ListsAndSwitchesBranches()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                // Copying the server's Main folder to Dev creates the Dev branch. The next import
                // goes to Main only.
                rageFileUtilities.SyncFolder(project.Server + "/Proj/Main", project.Server + "/Proj/Dev", true);
                project.Import("art/main_only.txt", "m");
                rageStatus status;
                // Branches come back joined by "|", each name followed by a number.
                Assert.Equal("Dev|1|Main|2", rageNXN.GetAvailableBranches("Proj/art/", out status));

                rageNXN.SetActiveBranch("Proj/art/", "Dev", out status);
                Assert.True(status.Success(), status.ErrorString);
                // Once Dev is active, FileExists looks in Dev, where main_only.txt was never
                // imported.
                Assert.False(rageNXN.FileExists("Proj/art/main_only.txt", out status));
                rageNXN.SetActiveBranch("Proj/art/", "Release", out status);
                // An unknown branch fails with a message that lists the quoted available names.
                Assert.Equal("Unable to find Branch Release available branches are  \"Dev\" \"Main\"", status.ErrorString);
            }
        }

        [Fact]
        public void ReadsLabelsAndGetsALabelledVersion()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                // The label goes on b.txt's first version before the check-in below adds a second
                // version.
                project.Label("art/sub/b.txt", "rel1");
                rageStatus status;
                rageNXN.CheckOutFile("Proj/art/sub/b.txt", "", false, out status);
                File.WriteAllText(project.Local("art/sub/b.txt"), "b2");
                rageNXN.CheckInFile("Proj/art/sub/b.txt", "", "Second.", out status);

                rageNXNLabel[] labels;
                rageNXN.GetLabels("Proj/art", out labels, out status);
                // Asking for the art folder finds the label stored on its sub/b.txt, and the
                // comment is the "Release " text written by Label.
                Assert.Equal("rel1", labels.Single().Name);
                Assert.Equal("Release rel1", labels[0].Comment);

                string dest = project.Temp.Path + "/rel";
                // Asked for "rel", GetVersion fetches the b1 version labelled rel1. It writes
                // nothing for a.txt, which carries no label.
                rageNXN.GetVersion(@"\Workspace\Proj\art", dest, "rel", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("b1", File.ReadAllText(dest + "/sub/b.txt"));
                Assert.False(File.Exists(dest + "/a.txt"));
            }
        }

        [Fact]
        public void SynchronisesAFolderToALabelAndToTheLatestUnlessAFileIsHeld()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                // handle.exe is looked for in the ';'-separated PATH, as on Windows, and its folder is
                // lowercased there: run a copy from a lowercase folder, wherever the checkout is.
                string handle = project.Temp.Write("handle/handle.exe", "");
                File.Copy(Stubs.Folder + "/handle/bin/handle.exe", handle, true);
                // Appending ":;" ends the existing list with a ':' and starts a ';' entry, so the
                // copied folder is found under either separator.
                System.Environment.SetEnvironmentVariable("PATH", System.Environment.GetEnvironmentVariable("PATH") + ":;" + Path.GetDirectoryName(handle));
                project.Label("art/sub/b.txt", "rel1");
                rageStatus status;
                rageNXN.CheckOutFile("Proj/art/sub/b.txt", "", false, out status);
                File.WriteAllText(project.Local("art/sub/b.txt"), "b2");
                rageNXN.CheckInFile("Proj/art/sub/b.txt", "", "Second.", out status);
                string dest = project.Temp.Path + "/sync";
                // A file that exists only in the destination shows whether synchronising removes
                // extras.
                string old = project.Temp.Write("sync/old.txt", "old");

                // Synchronising to rel1 brings back b1 and removes old.txt. "Latest" then brings
                // the newest version of every file, including the unlabelled a.txt.
                rageNXN.SynchroniseWithVersion("Proj/art", dest, "rel1", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("b1", File.ReadAllText(dest + "/sub/b.txt"));
                Assert.False(File.Exists(old));
                rageNXN.SynchroniseWithVersion("Proj/art", dest, "Latest", out status);
                Assert.Equal("b2", File.ReadAllText(dest + "/sub/b.txt"));
                Assert.Equal("a1", File.ReadAllText(dest + "/a.txt"));

                // Holding a.txt open makes the next synchronise fail when it deletes the
                // destination, and the message names the held file.
                using (File.OpenRead(dest + "/a.txt"))
                {
                    rageNXN.SynchroniseWithVersion("Proj/art", dest, "rel1", out status);
                }
                Assert.StartsWith("Unable to delete " + dest + " because the following processes are holding onto it:", status.ErrorString);
                Assert.Contains("is holding onto " + dest + "/a.txt", status.ErrorString);
            }
        }
    }
}
