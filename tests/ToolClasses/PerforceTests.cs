/*
 * Each test builds a new PerforceDepot, calls ragePerforce's static methods, and checks the
 * results against files in the temp folder and against what the depot's p4 prints for fstat,
 * files, changes and workspace -o. The depot starts with workspace pc1 rooted at ws/, and
 * proj/a.txt and proj/sub/b.txt submitted in change 1. Steps inside a test build on each other. A
 * Change followed by a sync to #1 leaves a file one revision behind, and a tag made before a
 * change pins the earlier revision. The depot's Dispose empties Port, WorkspaceName and UserName
 * and deletes the temp folder, so each test starts from its own depot.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    /// <summary>
    /// ragePerforce through the p4 and cmd stand-ins. ragePerforce keeps its settings and its
    /// changelist in statics, so these tests never run in parallel.
    /// </summary>
    [Collection("Perforce")]
    public class PerforceTests
    {
        [Fact]
        public void CreatesAWorkspaceFromPartsAndReadsItsClientspecBack()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                string partsRoot = depot.Temp.Path + "/parts";
                // Depot paths and local roots are passed as matching arrays: //depot/proj maps to
                // parts/, so after the sync proj/sub/b.txt lands at parts/sub/b.txt. The new
                // workspace also becomes the current WorkspaceName.
                ragePerforce.CreateWorkSpace("pc1_parts", "bob", "pc1", new[] { "//depot/proj" }, new[] { partsRoot });
                Assert.Equal("pc1_parts", ragePerforce.WorkspaceName);

                ragePerforce.ragePerforceClientspec spec = ragePerforce.GetClientspec("pc1_parts", depot.DepotFolder);
                Assert.Equal("bob", spec.Owner);
                Assert.Equal("pc1", spec.Host);
                // A workspace made this way reads back with no Root, and its view's depot side
                // comes back with a trailing slash.
                Assert.Null(spec.Root);
                Assert.Equal("//depot/proj/", spec.Views[0].PerforcePath);

                rageStatus status;
                ragePerforce.SyncFolder("//depot/proj", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("b1", File.ReadAllText(partsRoot + "/sub/b.txt"));

                // The host is asked for as "PC1" while the specs say "pc1", and both workspaces
                // are still listed, in the order pc1 then pc1_parts. An owner with no workspaces
                // gives an empty list.
                Assert.Equal(new[] { "pc1", "pc1_parts" }, ragePerforce.GetWorkspacesForAUsersOnAHostAndPort("bob", "PC1", depot.DepotFolder));
                Assert.Empty(ragePerforce.GetWorkspacesForAUsersOnAHostAndPort("alice", "pc1", depot.DepotFolder));
            }
        }

        [Fact]
        public void CreatesWorkspacesFromAClientspecAndFromTheCodeLines()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                ragePerforce.ragePerforceClientspec spec = new ragePerforce.ragePerforceClientspec();
                spec.Client = "pc1_spec";
                spec.Owner = "bob";
                spec.Host = "pc1";
                spec.Description = "From a spec.";
                spec.Root = depot.Temp.Path + "/spec";
                spec.ModTimeOption = true;
                spec.Views.Add(new ragePerforce.ragePerforceView("//depot/proj", "p"));
                spec.Views.Add(new ragePerforce.ragePerforceView("//depot/v1.0", "v1.0"));
                ragePerforce.CreateWorkSpace(spec);

                ragePerforce.ragePerforceClientspec read = ragePerforce.GetClientspec("pc1_spec", depot.DepotFolder);
                Assert.Equal("From a spec.", read.Description);
                Assert.True(read.ModTimeOption);
                Assert.False(read.AllWriteOption);
                // Options the spec left unset read back at AllWriteOption false and LineEnd Local.
                Assert.Equal(ragePerforce.ragePerforceClientspec.LineEndType.Local, read.LineEnd);
                Assert.Equal("//depot/proj/", read.Views[0].PerforcePath);
                // The local side of a view reads back as Root plus the view's folder with a
                // trailing separator, lower-cased and with backslashes: Root <temp>/spec with view
                // "p" gives <temp>\spec\p\ in lower case.
                Assert.Equal((depot.Temp.Path + "/spec/p/").ToLower().Replace('/', '\\'), read.Views[0].LocalPath);
                Assert.Equal("//depot/v1.0/", read.Views[1].PerforcePath);

                // The proj folder under //depot/ shows up in the new workspace's view as
                // //depot/proj/... mapped to //pc1_all/proj/..., and pc1_all becomes the current
                // workspace.
                ragePerforce.CreateCompleteWorkSpace("//depot/", "pc1_all", "bob", "pc1", depot.Temp.Path + "/all");
                Assert.Equal("pc1_all", ragePerforce.WorkspaceName);
                Assert.Contains("\t//depot/proj/... //pc1_all/proj/...", depot.P4("workspace -o pc1_all"));

                // A root with no folders lists no code lines; the workspace is made all the same.
                rageStatus status;
                Assert.Empty(ragePerforce.GetCodeLines("//depot/proj/sub/", out status));
                ragePerforce.CreateCompleteWorkSpace("//depot/proj/sub/", "pc1_none", "bob", "pc1", depot.Temp.Path + "/none");
                Assert.Equal("pc1_none", ragePerforce.WorkspaceName);
                // The overload that takes a spec names the workspace from spec.Client, so the
                // current workspace becomes pc1_spec.
                ragePerforce.CreateCompleteWorkSpace("//depot/proj/sub/", spec);
                Assert.Equal("pc1_spec", ragePerforce.WorkspaceName);
            }
        }

        [Fact]
        public void SyncsAFolderToALabelAndToTheLatest()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                // Every file is labelled rel1 while a.txt is still at "a1". Syncing the folder to
                // rel1 then brings back "a1", and syncing to the latest brings "a2".
                depot.P4("tag -l rel1 //depot/...");
                depot.Change("proj/a.txt", "a2");
                rageStatus status;

                ragePerforce.GetLabelOfPerforceFolder("//depot/proj", "rel1", false, out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("a1", File.ReadAllText(depot.Local("proj/a.txt")));

                ragePerforce.GetLatestPerforceFolder("//depot/proj", false, out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("a2", File.ReadAllText(depot.Local("proj/a.txt")));
            }
        }

        [Fact]
        public void SyncsAFileAndTellsWhetherItIsTheLatest()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                depot.Change("proj/a.txt", "a2");
                // This puts revision 1 of a.txt back on disk while the head is revision 2.
                // IsLocalFileLatestVersion stays false until SyncFile runs.
                depot.P4("sync //depot/proj/a.txt#1");
                rageStatus status;

                Assert.False(ragePerforce.IsLocalFileLatestVersion(depot.Local("proj/a.txt"), out status));
                ragePerforce.SyncFile(depot.Local("proj/a.txt"), out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("a2", File.ReadAllText(depot.Local("proj/a.txt")));
                Assert.True(ragePerforce.IsLocalFileLatestVersion(depot.Local("proj/a.txt"), out status));
            }
        }

        [Fact]
        public void HaveChangesetLabelsAndLocalPathOfDepotPaths()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                // a.txt carries rel1 and rel2 and b.txt carries other. The labels asked for on
                // proj/a.txt come back as rel2 then rel1, without other.
                depot.P4("tag -l rel1 //depot/proj/a.txt");
                depot.P4("tag -l rel2 //depot/proj/a.txt");
                depot.P4("tag -l other //depot/proj/sub/b.txt");
                depot.Change("proj/a.txt", "a2");
                depot.P4("sync //depot/proj/a.txt#1");
                rageStatus status;

                // The folder's have change is 1 even though change 2 exists, because a.txt was
                // synced back to revision 1.
                Assert.Equal(1, ragePerforce.GetHaveChangesetOfPerforceFolder("//depot/proj", out status));
                Assert.Equal(new[] { "rel2", "rel1" }, ragePerforce.GetPerforceLabelsForFile("//depot/", "proj", "a.txt", out status));
                Assert.Equal(depot.Local("proj/a.txt"), ragePerforce.GetLocalPathFromPerforcePath("//depot/proj/a.txt", out status));
                // A depot path outside the workspace view gives null and a failed status.
                Assert.Null(ragePerforce.GetLocalPathFromPerforcePath("//elsewhere/a.txt", out status));
                Assert.False(status.Success());
            }
        }

        [Fact]
        public void ComparesALocalFolderWithItsDepotFolder()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                // The write time of a.txt as synced is kept so that a time two hours after it can
                // be set further down.
                System.DateTime submitted = File.GetLastWriteTimeUtc(depot.Local("proj/a.txt"));
                depot.Temp.Write("ws/proj/new.txt", "n");
                File.SetAttributes(depot.Local("proj/sub/b.txt"), FileAttributes.Normal);
                File.Delete(depot.Local("proj/sub/b.txt"));
                // Moving a.txt's write time an hour ahead without changing its text still leaves
                // it in same, not newerLocal. new.txt exists only on disk and the deleted b.txt
                // only in the depot. All names are relative to proj/.
                File.SetLastWriteTime(depot.Local("proj/a.txt"), System.DateTime.Now.AddHours(1));

                List<string> onlyLocal, onlyPerforce, newerLocal, newerPerforce, same;
                ragePerforce.CompareFolders("//depot/proj", out onlyLocal, out onlyPerforce, out newerLocal, out newerPerforce, out same);

                Assert.Equal(new[] { "new.txt" }, onlyLocal);
                Assert.Equal(new[] { "sub/b.txt" }, onlyPerforce);
                Assert.Empty(newerLocal);
                Assert.Equal(new[] { "a.txt" }, same);

                // Changed and written two hours after its revision: newer, not the same.
                File.SetAttributes(depot.Local("proj/a.txt"), FileAttributes.Normal);
                File.WriteAllText(depot.Local("proj/a.txt"), "a2");
                File.SetLastWriteTimeUtc(depot.Local("proj/a.txt"), submitted.AddHours(2));
                ragePerforce.CompareFolders("//depot/proj", out onlyLocal, out onlyPerforce, out newerLocal, out newerPerforce, out same);
                Assert.Equal(new[] { "a.txt" }, newerLocal);

                // A server that cannot be reached lists nothing.
                ragePerforce.Port = "localhost:1666";
                System.Environment.SetEnvironmentVariable("P4ROOT", null);
                // This variant takes the local folder as well as the depot path. With no server to
                // reach, onlyLocal stays empty even though new.txt is still on disk.
                ragePerforce.CompareFolders_TimeBasedOnly(depot.Local("proj"), "//depot/proj", out onlyLocal, out onlyPerforce, out newerLocal, out newerPerforce, out same);
                Assert.Empty(onlyLocal);
            }
        }

        [Fact]
        public void ChecksOutAFileIntoANewChangelistAndSubmitsIt()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                rageStatus status;
                // The checkout with a description opens pending change 2. The second checkout,
                // with a null description, opens no further pending change, so only "2" is listed.
                ragePerforce.CheckOutFile(depot.Local("proj/a.txt"), "Edit a.", out status);
                Assert.True(status.Success(), status.ErrorString);
                ragePerforce.CheckOutFile(depot.Local("proj/sub/b.txt"), null, out status);
                Assert.Equal(new[] { "2" }, ragePerforce.GetPendingChangeLists("pc1", out status));
                File.WriteAllText(depot.Local("proj/a.txt"), "a2");

                // Submitting change 2 moves a.txt to revision 2. The unchanged b.txt stays at
                // revision 1 from change 1. The quoted description comes back inside changes'
                // quotes with a trailing space.
                ragePerforce.SubmitChangelist(true, "Edited \"a\".", out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Contains("//depot/proj/a.txt#2 - edit change 2", depot.P4("files //depot/..."));
                Assert.Contains("//depot/proj/sub/b.txt#1 - add change 1", depot.P4("files //depot/..."));
                Assert.Contains("'Edited \"a\". '", depot.P4("changes -m1"));
                Assert.Empty(ragePerforce.GetPendingChangeLists("pc1", out status));
            }
        }

        [Fact]
        public void AddsDeletesAndRevertsFiles()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                rageStatus status;
                depot.Temp.Write("ws/proj/new/c.txt", "c");
                depot.Temp.Write("ws/proj/new/deeper/d.txt", "d");
                depot.Temp.Write("ws/proj/new/lib.lib", "l");
                // Called with true, this also opens deeper/d.txt from a subfolder, while lib.lib
                // is not opened at all.
                ragePerforce.AddAllFilesInFolder(depot.Local("proj/new/"), true, out status);
                Assert.True(status.Success(), status.ErrorString);
                // DeleteFile opens b.txt for delete and removes it from disk.
                ragePerforce.DeleteFile(depot.Local("proj/sub/b.txt"), out status);
                Assert.False(File.Exists(depot.Local("proj/sub/b.txt")));
                string opened = depot.P4("fstat //depot/...");
                Assert.Contains("... depotFile //depot/proj/new/deeper/d.txt\n... clientFile " + depot.Local("proj/new/deeper/d.txt") + "\n... isMapped \n... action add", opened);
                Assert.DoesNotContain("lib.lib", opened);
                Assert.Contains("... action delete", opened);

                // Reverting with false restores the deleted b.txt's text. Reverting the depot
                // folder proj/new then drops the three adds, so fstat shows no open action.
                ragePerforce.RevertFile(depot.Local("proj/sub/b.txt"), false, out status);
                Assert.Equal("b1", File.ReadAllText(depot.Local("proj/sub/b.txt")));
                ragePerforce.RevertFolder("//depot/proj/new", out status);
                Assert.DoesNotContain("... action", depot.P4("fstat //depot/..."));

                ragePerforce.CheckOutFolder("//depot/proj", out status);
                File.WriteAllText(depot.Local("proj/a.txt"), "changed");
                // Both files in proj were checked out but only a.txt was edited, so only a.txt is
                // left open for edit.
                ragePerforce.RevertUnchangedFolder("//depot/proj", out status);
                opened = depot.P4("fstat //depot/...");
                Assert.Contains("a.txt\n... clientFile " + depot.Local("proj/a.txt") + "\n... isMapped \n... headAction add\n... headType text", opened);
                Assert.Equal(1, opened.Split('\n').Count(line => line == "... action edit"));
                // With true the changed a.txt stays open. With false it is reverted and its text
                // goes back to "a1".
                ragePerforce.RevertFile(depot.Local("proj/a.txt"), true, out status);
                Assert.Equal(1, depot.P4("fstat //depot/...").Split('\n').Count(line => line == "... action edit"));
                ragePerforce.RevertFile(depot.Local("proj/a.txt"), false, out status);
                Assert.Equal("a1", File.ReadAllText(depot.Local("proj/a.txt")));
            }
        }

        [Fact]
        public void DeletesOnlyEmptyPendingChangelists()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                rageStatus status;
                // Change 2 holds b.txt, so the DeleteChangelist call here leaves it in place.
                // Change 3 then takes a.txt, and reverting b.txt empties change 2. Both changes
                // are pending, listed with the higher number first.
                ragePerforce.CheckOutFile(depot.Local("proj/sub/b.txt"), "Empty soon.", out status);
                ragePerforce.DeleteChangelist(status);
                ragePerforce.CheckOutFile(depot.Local("proj/a.txt"), "Keep.", out status);
                ragePerforce.RevertFile(depot.Local("proj/sub/b.txt"), false, out status);
                Assert.Equal(new[] { "3", "2" }, ragePerforce.GetMyPendingChangeLists(out status));

                // The refused change 3 is listed first; the empty change 2 after it goes all the same.
                ragePerforce.DeleteEmptyPendingChangeLists(out status);
                Assert.Contains("Change 3 has 1 open file(s) associated with it and can't be deleted.", status.ErrorString);
                Assert.Equal(new[] { "3" }, ragePerforce.GetMyPendingChangeLists(out status));
            }
        }

        [Fact]
        public void ListsUsersAndFindsFilesOnTheClient()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                rageStatus status;
                Assert.True(ragePerforce.IsPerforceInstalled());
                ragePerforce.ragePerforceUser[] users = ragePerforce.GetUsers();
                Assert.Equal("bob", users.Single().Username);
                Assert.StartsWith("bob@", users.Single().EmailAddress);

                // A submitted file exists in the depot. A file written only to disk does not, and
                // asking about it still counts as a success.
                Assert.True(ragePerforce.FileExists(depot.Local("proj/a.txt"), out status));
                depot.Temp.Write("ws/proj/new.txt", "n");
                Assert.False(ragePerforce.FileExists(depot.Local("proj/new.txt"), out status));
                Assert.True(status.Success(), status.ErrorString);
            }
        }
    }
}
