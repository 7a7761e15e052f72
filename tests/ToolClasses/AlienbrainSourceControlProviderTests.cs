/*
 * Runs the provider returned by Clone() on a rageAlienBrainSourceControlProvider over a fresh
 * AlienbrainProject, checking each result against files on disk and against direct rageNXN calls.
 * It covers whether a file is controlled, check-out and revert, catching up after a check-in made
 * from another folder, and adding a directory. It shares the collection of the other rageNXN tests
 * because logon state is static.
 */
using System.IO;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    [Collection("Perforce")]
    public class AlienbrainSourceControlProviderTests
    {
        [Fact]
        public void ProviderRunsItsOperationsThroughAlienbrain()
        {
            using (AlienbrainProject project = new AlienbrainProject())
            {
                // The tests use the clone rather than the original, so the clone must carry the
                // server, project and user.
                rageSourceControlProvider provider = new rageAlienBrainSourceControlProvider("abserver", "Proj", "bob").Clone();
                string a = project.Local("art/a.txt");
                rageStatus status;
                Assert.True(provider.IsSourceControlled(a, out status));
                // A file written under the working path but never imported is reported as not
                // controlled, and that answer still counts as success.
                Assert.False(provider.IsSourceControlled(project.Temp.Write("ws/Proj/art/new.txt", "n"), out status));
                Assert.True(status.Success(), status.ErrorString);

                provider.CheckOut(a, out status);
                Assert.True(status.Success(), status.ErrorString);
                File.WriteAllText(a, "a2");
                // RevertIfUnchanged keeps the edited "a2". Revert then restores the server's "a1"
                // and makes the file read-only again.
                provider.RevertIfUnchanged(a, out status);
                Assert.Equal("a2", File.ReadAllText(a));
                provider.Revert(a, out status);
                Assert.Equal("a1", File.ReadAllText(a));
                Assert.True((File.GetAttributes(a) & FileAttributes.ReadOnly) != 0);

                // Checking out to a second folder and checking in from there makes the server
                // newer than the working copy, so HaveLatestVersion turns false until Sync.
                rageNXN.CheckOutFile("Proj/art/a.txt", project.Temp.Path + "/elsewhere/a.txt", true, out status);
                File.WriteAllText(project.Temp.Path + "/elsewhere/a.txt", "a3");
                rageNXN.CheckInFile("Proj/art/a.txt", project.Temp.Path + "/elsewhere/a.txt", "Elsewhere.", out status);
                Assert.False(provider.HaveLatestVersion(a, out status));
                provider.Sync(a, out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal("a3", File.ReadAllText(a));
                Assert.True(provider.HaveLatestVersion(a, out status));

                project.Temp.Write("ws/Proj/more/c.txt", "c");
                project.Temp.Write("ws/Proj/more/deeper/d.txt", "d");
                // AddDirectory imports only the folder's own files: more/c.txt reaches the server,
                // while more/deeper/d.txt does not.
                provider.AddDirectory(project.Local("more"), out status);
                Assert.True(status.Success(), status.ErrorString);
                Assert.True(rageNXN.FileExists("Proj/more/c.txt", out status));
                Assert.False(rageNXN.FileExists("Proj/more/deeper/d.txt", out status));
            }
        }
    }
}
