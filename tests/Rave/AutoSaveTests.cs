/*
 * Checks the auto-save cycle on a fresh sample copy. After Start, a backup of the one checked-out
 * bank appears. A newer, edited backup is restored into the bank when confirmed, and week-old
 * backups are removed along with their folder. Backups sit under a fixed temp folder keyed by the
 * bank's path relative to the object folder, so the test deletes that folder both before and
 * after, whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Rave.Instance;
using Rave.Utils;
using Xunit;

namespace Tests.Rave
{
    [Collection("Rave")]
    public class AutoSaveTests
    {
        /// <summary>
        /// Shared across runs and across samples, which is why the bank's own backup folder is
        /// cleared before the test starts.
        /// </summary>
        private static readonly string BackupRoot = Path.Combine(Path.GetTempPath(), @"Rave/AutoSave");

        [Fact]
        public void BacksUpRestoresAndCleansUp()
        {
            using (var sample = new RaveSample())
            {
                // Only Synths is checked out: the asset manager leaves the other banks read-only.
                foreach (string file in Directory.GetFiles(Path.Combine(sample.Folder, "Objects"), "*.xml", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, Path.GetFileName(file) == "Synths.xml" ? FileAttributes.Normal : FileAttributes.ReadOnly);
                }
                sample.Load();
                var bank = RaveInstance.AllBankManagers["SOUNDS"].FindObjectBankByName("Synths");
                Assert.Equal(new[] { bank }, RaveInstance.CheckedOutBanks);
                // Removing the object root keeps the bank's subfolder and file name, and the
                // backups of this bank go into a folder of that name under BackupRoot.
                string relativePath = bank.FilePath.Replace(Configuration.ObjectXmlPath, string.Empty);
                string backupFolder = Path.Combine(BackupRoot, relativePath);
                if (Directory.Exists(backupFolder))
                {
                    Directory.Delete(backupFolder, true);
                }

                try
                {
                    // Starting backs up every checked-out bank at once.
                    var autoSave = new global::Rave.AutoSave.AutoSave();
                    autoSave.Start();
                    string backup = Path.Combine(backupFolder, "Synths_1.xml");
                    // Polls up to 100 times at 50 ms each, so the backup has about five seconds to
                    // appear before the assert fails.
                    for (int i = 0; i < 100 && !File.Exists(backup); ++i)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.True(File.Exists(backup));
                    // The backup is written under the bank's lock: taking it waits until the write ends.
                    lock (bank) { }

                    // A newer, different backup is offered, and restored on OK.
                    string edited = File.ReadAllText(backup).Replace("<ExportForGame>no</ExportForGame>", "<ExportForGame>yes</ExportForGame>");
                    File.WriteAllText(backup, edited);
                    // Setting the bank file five minutes back makes the edited backup the newer
                    // file.
                    File.SetLastWriteTime(bank.FilePath, DateTime.Now.AddMinutes(-5));
                    using (var answer = new MessageBoxAnswer("OK"))
                    {
                        autoSave.RunAutoRestore();
                        // Both message boxes are answered OK: first the offer to restore, then the
                        // confirmation.
                        Assert.Equal(new[] { "Auto Restore File", "Backup Restored Successfully" }, answer.Captions);
                    }
                    Assert.Equal(edited, File.ReadAllText(bank.FilePath));
                    Assert.Null(bank.Document.SelectSingleNode("//ExportForGame[.='no']"));
                    // After the restore, the folder holds a second file beside Synths_1.xml.
                    Assert.Equal(2, Directory.GetFiles(backupFolder).Length);

                    // Clean-up removes backups a week old, then their emptied folders.
                    foreach (string file in Directory.GetFiles(backupFolder))
                    {
                        // Eight days back is past the week-old limit that the clean-up applies.
                        File.SetLastWriteTime(file, DateTime.Now.AddDays(-8));
                    }
                    autoSave.RunCleanUp();
                    Assert.False(Directory.Exists(backupFolder));
                }
                finally
                {
                    if (Directory.Exists(backupFolder))
                    {
                        Directory.Delete(backupFolder, true);
                    }
                }
            }
        }
    }
}
