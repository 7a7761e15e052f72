/*
 * Runs sh through rageExecuteCommand to check the process wrapper: exit codes, standard output
 * kept apart from the combined log, the log file and its HTML copy, failures reported in
 * rageStatus, and giving up after a silence. Each test removes the log files it causes, either
 * through a TempFolder, by deleting them, or with RemoveLog.
 */
using System.IO;
using System.Linq;
using rageUsefulCSharpToolClasses;
using Xunit;

namespace Tests.ToolClasses
{
    public class ExecuteCommandTests
    {
        [Fact]
        public void RunsACommandAndKeepsItsLog()
        {
            using (TempFolder temp = new TempFolder())
            {
                rageExecuteCommand command = new rageExecuteCommand();
                command.Command = "sh";
                // The script prints "one" and "three" to standard output and "two" to standard
                // error.
                command.Arguments = "-c \"echo one; echo two >&2; echo three\"";
                command.LogFilename = temp.Path + "/run.log";
                command.LogToHtmlFile = true;
                rageStatus status;
                command.Execute(out status);

                Assert.True(status.Success(), status.ErrorString);
                Assert.Equal(0, command.GetExitCode());
                // StdOutLog holds only standard output, in order. The combined log holds all three
                // lines, and because the streams arrive in no fixed order it is sorted before
                // comparing.
                Assert.Equal(new[] { "one", "three" }, command.StdOutLog);
                Assert.Equal(new[] { "one", "three", "two" }, command.GetLogAsArray().OrderBy(l => l));
                Assert.Equal(3, File.ReadAllLines(command.GetLogFilename()).Length);

                // The HTML log sits beside run.log as run.html. Setting Epilogue rewrites that
                // file, since it is read only after the assignment and ends with the epilogue
                // before the closing tags.
                command.HtmlLog.Epilogue = "<p>done</p>";
                string html = File.ReadAllText(temp.Path + "/run.html");
                Assert.Contains("three", html);
                Assert.EndsWith("<p>done</p></body></html>\n", html);
            }
        }

        [Fact]
        public void FailuresAreReportedInTheStatus()
        {
            rageStatus status;
            // This constructor runs the command at once. Exit code 3 fails the status, and the
            // printed "bad" appears both in the error string and in a log file written even though
            // no name was given.
            rageExecuteCommand failing = new rageExecuteCommand("sh", "-c \"echo bad; exit 3\"", out status);
            Assert.False(status.Success());
            Assert.Equal(3, failing.GetExitCode());
            Assert.Contains("bad", status.ErrorString);
            Assert.Equal(new[] { "bad" }, File.ReadAllLines(failing.GetLogFilename()));
            File.Delete(failing.GetLogFilename());

            rageExecuteCommand missing = new rageExecuteCommand("no-such-program-here", "", out status);
            Assert.False(status.Success());
            // A program that cannot be started gives exit code -1 and still has a log file to
            // delete.
            Assert.Equal(-1, missing.GetExitCode());
            File.Delete(missing.GetLogFilename());
        }

        [Fact]
        public void GivesUpAfterTheTimeoutWithoutOutput()
        {
            rageExecuteCommand command = new rageExecuteCommand();
            command.Command = "sh";
            command.Arguments = "-c \"echo started; sleep 20\"";
            // Half a second without output after "started" ends the run; without the timeout,
            // sleep would hold it for 20 seconds.
            command.TimeOutWithoutOutputInSeconds = 0.5f;
            command.RemoveLog = true;
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            rageStatus status;
            command.Execute(out status);

            Assert.True(watch.Elapsed.TotalSeconds < 10);
            Assert.False(status.Success());
            // The reason appears in command.Status as well as in the status passed out.
            Assert.Contains("printed nothing", command.Status.ErrorString);
            Assert.Equal(new[] { "started" }, command.GetLogAsArray());
            // RemoveLog deletes the file, but the log kept in memory still holds "started".
            Assert.False(File.Exists(command.GetLogFilename()));
        }
    }
}
