/*
 * Runs a ragePerforceSourceControlProvider against a fresh PerforceDepot and checks each call by
 * file attributes, file text and what p4 fstat prints. The provider is a clone of one built with
 * the depot folder, workspace pc1 and user bob. The steps share one depot, so each starts from the
 * state the one before it left.
 */
using System.IO;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    [Collection("Perforce")]
    public class PerforceSourceControlProviderTests
    {
        [Fact]
        public void ProviderRunsItsOperationsThroughPerforce()
        {
            using (PerforceDepot depot = new PerforceDepot())
            {
                // The depot set the static WorkspaceName to pc1, and it is emptied here; the steps
                // below still expect the provider to reach workspace pc1.
                ragePerforce.WorkspaceName = "";
                rageSourceControlProvider provider = new ragePerforceSourceControlProvider(depot.DepotFolder, "pc1", "bob").Clone();
                string a = depot.Local("proj/a.txt");
                rageStatus status;
                provider.Validate(out status);
                Assert.True(status.Success());
                new ragePerforceSourceControlProvider().Validate(out status);
                Assert.Equal("The following items need to be provided before continuing:  Project/Workspace.", status.ErrorString);

                Assert.True(provider.IsSourceControlled(a, out status));
                Assert.False(provider.IsSourceControlled(depot.Local("proj/missing.txt"), out status));
                Assert.False(status.Success());

                provider.CheckOut(a, out status);
                Assert.True(status.Success(), status.ErrorString);
                // The read-only flag being off shows the checkout; the file was not edited, so it
                // turns read-only again after RevertIfUnchanged.
                Assert.True((File.GetAttributes(a) & FileAttributes.ReadOnly) == 0);
                provider.RevertIfUnchanged(a, out status);
                Assert.True((File.GetAttributes(a) & FileAttributes.ReadOnly) != 0);
                ragePerforce.DeleteChangelist(status);

                depot.Change("proj/a.txt", "a2");
                // Revision 1 is back on disk while the head is revision 2, so HaveLatestVersion is
                // false until Sync brings in "a2".
                depot.P4("sync //depot/proj/a.txt#1");
                Assert.False(provider.HaveLatestVersion(a, out status));
                provider.Sync(a, out status);
                Assert.Equal("a2", File.ReadAllText(a));
                Assert.True(provider.HaveLatestVersion(a, out status));

                depot.Temp.Write("ws/proj/more/c.txt", "c");
                depot.Temp.Write("ws/proj/more/deeper/d.txt", "d");
                // AddDirectory opens c.txt but not d.txt from the deeper subfolder.
                provider.AddDirectory(depot.Local("proj/more"), out status);
                Assert.True(status.Success(), status.ErrorString);
                string opened = depot.P4("fstat //depot/proj/more/...");
                Assert.Contains("//depot/proj/more/c.txt", opened);
                Assert.DoesNotContain("d.txt", opened);
                provider.Add(a, out status);
                Assert.True(status.Success(), status.ErrorString);
            }
        }
    }
}
