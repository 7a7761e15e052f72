/*
 * Builds a farm in a temp folder and queues a rageRemoteExecuteCommand that syncs job/ into
 * worker/, sets one environment variable and runs a shell copy. The farm then runs the command,
 * and the test checks its status, the copied file, the log and the HTML report.
 */
using System;
using System.IO;
using System.Linq;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    /// <summary>
    /// A command queued into a farm folder and run by a farm worker. The worker reads
    /// COMPUTERNAME and sets the command's environment for the whole process, so it shares the
    /// Perforce tests' collection.
    /// </summary>
    [Collection("Perforce")]
    public class RemoteExecuteCommandTests
    {
        [Fact]
        public void QueuesACommandThatAWorkerRunsWithItsEnvironmentAndFolders()
        {
            using (TempFolder temp = new TempFolder())
            {
                Environment.SetEnvironmentVariable("COMPUTERNAME", "PC1");
                Environment.SetEnvironmentVariable("USERNAME", "bob");
                rageRemoteExecuteCommandFarm farm = new rageRemoteExecuteCommandFarm(temp.Path + @"\farm");
                // A farm with nothing queued has nothing to run.
                Assert.False(farm.ExecuteNextAvailableCommand());

                temp.Write("job/input.txt", "in");
                rageRemoteExecuteCommand order = new rageRemoteExecuteCommand();
                order.AddSyncFolder(new rageRemoteExecuteCommand.SyncFolder(temp.Path + "/job", temp.Path + "/worker"));
                // With USERNAME set to bob above, %USERNAME%_output.txt is expected to become
                // bob_output.txt. The copy runs in worker/, yet the test finds the file in job/,
                // the sync folder's source.
                order.AddEnvironmentVariable(new rageRemoteExecuteCommand.EnvironmentVariable("FARM_TEST_OUTPUT", "%USERNAME%_output.txt"));
                rageExecuteCommand copy = new rageExecuteCommand();
                copy.Command = "sh";
                copy.Arguments = "-c \"cp input.txt $FARM_TEST_OUTPUT; echo copied\"";
                copy.WorkingDirectory = temp.Path + "/worker";
                copy.LogFilename = temp.Path + "/copy.log";
                copy.LogToHtmlFile = true;
                order.AddExecuteCommand(copy);
                rageStatus status;
                order.SendToFarm(farm, out status);
                // The command stays Pending until a worker runs it and reads Complete afterwards.
                // After that nothing is left for PC1 and bob.
                Assert.Equal(rageRemoteExecuteCommand.Status.Pending, order.GetStatus(farm));

                Assert.True(farm.ExecuteNextAvailableCommand(true));
                Assert.Equal(rageRemoteExecuteCommand.Status.Complete, order.GetStatus(farm));
                Assert.Equal("in", File.ReadAllText(temp.Path + "/job/bob_output.txt"));
                Assert.Equal("copied", File.ReadAllLines(order.ExecuteCommands.Single().LogFilename).Single());
                // With LogToHtmlFile set, an .html report with an environment section sits next to
                // copy.log.
                Assert.Contains("<h2>Environment Report</h2>", File.ReadAllText(temp.Path + "/copy.html"));
                Assert.False(farm.ExecuteNextAvailableCommandForMachineUserCombo("PC1", "bob"));
            }
        }
    }
}
