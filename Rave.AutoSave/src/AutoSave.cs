/*
 * Keeps timed copies of every checked-out XML bank in a backup tree under the temp folder, and
 * offers to put a newer, different copy back over the live file. The static constructor creates
 * the backup root. The instance constructor deletes backups older than MaxAge days, and Start
 * begins a background thread that runs a save pass every SaveFrequency milliseconds. Save passes
 * and RunAutoRestore both go through RaveInstance.CheckedOutBanks while holding a lock on that
 * object. SaveBank locks the bank and then its Document.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Rave.AutoSave.Infrastructure.Interfaces;
using Rave.Instance;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Utils;

namespace Rave.AutoSave
{
    public class AutoSave : IAutoSave
    {
        public const string AutoSavePath = @"Rave\AutoSave";
        /// <summary>
        /// Milliseconds between save passes: 600000 ms is ten minutes.
        /// </summary>
        public const int SaveFrequency = 600000;
        /// <summary>
        /// Age in days at or beyond which cleanup deletes a backup file.
        /// </summary>
        public const int MaxAge = 7;

        private readonly Thread thread;
        /// <summary>
        /// Root of the backup tree: the temp folder combined with AutoSavePath, created once if it
        /// does not exist.
        /// </summary>
        private static readonly string AutoSaveFullPath;


        static AutoSave()
        {
            AutoSaveFullPath = Path.Combine(Path.GetTempPath(), AutoSavePath);
            if (!Directory.Exists(AutoSaveFullPath))
            {
                Directory.CreateDirectory(AutoSaveFullPath);
            }
        }

        public AutoSave()
        {
            // Old backups are pruned once per instance, before any save pass can add new ones.
            RunCleanUp();

            // The thread is a background thread, so it does not keep the process alive. It is
            // created here but only started by Start.
            thread = new Thread(Run) { IsBackground = true };
        }

        public void RunAutoRestore()
        {
            var checkouts = RaveInstance.CheckedOutBanks;
            lock (checkouts)
            {
                foreach (var bank in RaveInstance.CheckedOutBanks)
                {
                    var filePath = bank.FilePath;
                    // The bank path with the object XML root removed. For example, if that root is
                    // X:\objs\, then X:\objs\audio\Foo.xml becomes audio\Foo.xml. The backups then
                    // live in a folder named audio\Foo.xml under the root.
                    string relativeBankPath = filePath.Replace(Configuration.ObjectXmlPath, string.Empty);

                    string backedUpBankPath = Path.Combine(AutoSaveFullPath, relativeBankPath);
                    if (!Directory.Exists(backedUpBankPath))
                    {
                        continue;
                    }
                    var dir = new DirectoryInfo(backedUpBankPath);
                    var files = dir.GetFiles();

                    // The candidate for restore is the most recently written file in the bank's
                    // backup folder.
                    var latestBackedUpFile = files.OrderByDescending(f => f.LastWriteTime).FirstOrDefault();
                    if (latestBackedUpFile == null)
                    {
                        continue;
                    }

                    var fileInfo = new FileInfo(filePath);
                    // A backup that is not strictly newer than the live file is never offered.
                    if (latestBackedUpFile.LastWriteTime <= fileInfo.LastWriteTime)
                    {
                        continue;
                    }

                    // The same MD5 instance hashes both files, so a newer backup whose bytes match
                    // the live file is skipped without a prompt.
                    var md5 = MD5.Create();
                    var liveVersionStream = File.OpenRead(filePath);
                    var liveVersionHash = md5.ComputeHash(liveVersionStream);
                    liveVersionStream.Close();

                    var backedupStream = File.OpenRead(latestBackedUpFile.FullName);
                    var backedupHash = md5.ComputeHash(backedupStream);
                    backedupStream.Close();

                    md5.Clear();

                    if (backedupHash.SequenceEqual(liveVersionHash))
                    {
                        continue;
                    }

                    // The timestamps are shown as HH:mm:ss dd/MM/yy. Placing the newlines in the
                    // arguments lays out the lines of the prompt.
                    var body = string.Format("Latest backed-up version of this file is newer than live version - restore from backup?{0}"+
                                             "Backed-up timestamp: {1}Live timestamp: {2}"+
                                             "Backup path: {3}Live path: {4}",
                                             Environment.NewLine + Environment.NewLine,
                                             latestBackedUpFile.LastWriteTime.ToString("HH:mm:ss dd/MM/yy") + Environment.NewLine,
                                             fileInfo.LastWriteTime.ToString("HH:mm:ss dd/MM/yy") + Environment.NewLine + Environment.NewLine,
                                             latestBackedUpFile.FullName + Environment.NewLine,
                                             filePath);
                    var result = MessageBox.Show(RaveInstance.ActiveWindow, 
                                                 body, 
                                                 "Auto Restore File", 
                                                 MessageBoxButtons.OKCancel, 
                                                 MessageBoxIcon.Exclamation);

                    // Cancel, or closing the box, leaves this bank untouched and moves on to the
                    // next one.
                    if (result != DialogResult.OK)
                    {
                        continue;
                    }

                    try
                    {
                        // Back up the current live file first, forced even if unchanged, so the
                        // overwrite below can itself be undone from the backup folder; if that
                        // backup fails, the live file is left as it is.
                        SaveBank(bank, true);

                        // File.Copy cannot overwrite a read-only destination, so the flag is
                        // cleared first.
                        fileInfo.IsReadOnly = false;
                        File.Copy(latestBackedUpFile.FullName, filePath, true);
                        // Reload brings the in-memory bank in line with the restored file.
                        bank.Reload();
                        MessageBox.Show(RaveInstance.ActiveWindow, 
                                        "File restored from backup successfully", 
                                        "Backup Restored Successfully");
                    }
                    catch (Exception ex)
                    {
                        // A failure is reported, and the loop goes on to the remaining banks.
                        ErrorManager.HandleError("Failed to restore file: " + ex.Message, false);
                    }
                }
            }
        }

        public void RunCleanUp()
        {
            RunCleanUp(AutoSaveFullPath);
        }

        public void Start()
        {
            // If the thread is already running, a second call does nothing.
            if (thread == null || thread.IsAlive)
            {
                return;
            }

            thread.Start();
        }

        public void Stop()
        {

        }

        /// <summary>
        /// Writes the bank's current in-memory Document to a new numbered file in its backup
        /// folder. Unless forceSave is set, nothing is written when the text matches the newest
        /// backup.
        /// </summary>
        private static void SaveBank(IXmlBank bank, bool forceSave=false)
        {
            lock (bank)
            {
                string filePath = bank.FilePath;
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                string ext = Path.GetExtension(filePath);

                string relativeBankPath = filePath.Replace(Configuration.ObjectXmlPath, string.Empty);
                string backedUpBankPath = Path.Combine(AutoSaveFullPath, relativeBankPath);

                // Starts from the number of files already in the folder, so the next name is
                // normally one past that count.
                int count = 0;
                if (!Directory.Exists(backedUpBankPath))
                {
                    Directory.CreateDirectory(backedUpBankPath);
                }
                else
                {
                    var di = new DirectoryInfo(backedUpBankPath);
                    count = di.GetFiles().Length;
                }

                lock (bank.Document)
                {
                    if (!forceSave && !ChangesMadeToFile(backedUpBankPath, bank))
                    {
                        return;
                    }

                    // If the folder holds Foo_1.xml and Foo_3.xml, count is 2. Foo_3.xml already
                    // exists, so the loop moves on and the file is saved as Foo_4.xml.
                    string newFN = fileName + "_" + (++count) + ext;

                    string newFP = Path.Combine(backedUpBankPath, newFN);
                    while (File.Exists(newFP))
                    {
                        newFN = fileName + "_" + (++count) + ext;

                        newFP = Path.Combine(backedUpBankPath, newFN);
                    }

                    var doc = bank.Document;

                    try
                    {
                        doc.Save(newFP);
                    }
                    catch (Exception)
                    {
                        // Ignoring as this is used for auto-save only; the forced backup taken
                        // before a restore must not fail unseen.
                        if (forceSave)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when the newest backup loads as XML and its InnerText equals the bank
        /// Document's InnerText. A missing folder, an empty folder or a load error all count as
        /// changed.
        /// </summary>
        private static bool ChangesMadeToFile(string fileDir, IXmlBank bank)
        {
            if (!Directory.Exists(fileDir))
            {
                return true;
            }

            var di = new DirectoryInfo(fileDir);
            // Here the newest backup is chosen by creation time, whereas restore chooses by last
            // write time.
            var backedUpFile = di.GetFiles().OrderByDescending(f => f.CreationTime).FirstOrDefault();
            if (backedUpFile == null)
            {
                return true;
            }

            try
            {
                var backedUpDoc = new XmlDocument();
                using (var fs = backedUpFile.OpenRead())
                {
                    backedUpDoc.Load(fs);

                    if (backedUpDoc.InnerText == bank.Document.InnerText)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Ignoring - not vital
            }
            return true;
        }

        /// <summary>
        /// Walks the tree depth first. Files directly in dirPath itself are not examined, only
        /// files in its subfolders.
        /// </summary>
        private void RunCleanUp(string dirPath)
        {
            foreach (var dir in Directory.GetDirectories(dirPath))
            {
                //Clean that folder first
                foreach (var file in Directory.GetFiles(dir))
                {
                    var fi = new FileInfo(file);
                    // A file last written exactly MaxAge days ago or earlier is deleted.
                    if (fi.LastWriteTime <= DateTime.Now.AddDays(-MaxAge))
                    {
                        try
                        {
                            fi.Delete();
                        }
                        catch (Exception)
                        {
                            // Not too worried if this fails.
                        }
                    }
                }

                //Then recurse through subdirectories
                RunCleanUp(dir);

                //Finally, remove directory if it's empty.
                if (!Directory.EnumerateFileSystemEntries(dir).Any())
                {
                    // Runs after the recursion, so a folder whose files and subfolders were all
                    // removed is removed as well. The root passed in is never deleted.
                    Directory.Delete(dir);
                }
            }
        }

        private void Run()
        {
            // The first pass runs as soon as the thread starts, and the thread then sleeps between
            // passes. The loop has no exit, so it runs for the life of the process.
            while (true)
            {
                SaveCheckedOutBanks();
                Thread.Sleep(SaveFrequency);
            }
        }

        private void SaveCheckedOutBanks()
        {
            var checkouts = RaveInstance.CheckedOutBanks;
            // Holding this lock keeps the save pass and RunAutoRestore from working through the
            // checked-out banks at the same time.
            lock (checkouts)
            {
                foreach (var bank in RaveInstance.CheckedOutBanks)
                {
                    SaveBank(bank);
                }
            }
        }
    }
}
