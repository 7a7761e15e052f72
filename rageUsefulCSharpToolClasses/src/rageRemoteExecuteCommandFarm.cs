/*
 * Runs queued jobs from a shared farm folder laid out as Pending, Processing and Complete
 * subfolders. A worker calls ExecuteNextAvailableCommand, which picks a pending order at random
 * with one candidate per group of file names, or the machine/user variant, which takes a specific
 * order. Both go through ExecuteRemoteCommand. That method claims the order by moving its file
 * into Processing under a computer-specific name, runs the stored job, writes it back, and moves
 * data and schema into Complete. If anything throws, it moves the claim back to Pending instead.
 * Each run command's HTML log gets an environment report from GetEnvronmentalReport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Xml.Serialization;

namespace rageUsefulCSharpToolClasses
{
    public class rageRemoteExecuteCommandFarm
    {
        public string FarmLocation
        {
            get {return m_strFarmLocation;}
        }
        /// <summary>
        /// When set, GetEnvronmentalReport also embeds each module folder's moduleSettings.xml.
        /// </summary>
        public bool AddModuleSettings
        {
            get {return m_addModuleSettings;}
            set {m_addModuleSettings = value;}
        }
        public rageRemoteExecuteCommandFarm(string strFarmLocation)
        {
            // The location always ends up ending with '/', because every folder path here is built
            // by appending names such as "Pending" directly.
            m_strFarmLocation = strFarmLocation.Replace('\\', '/');
            if (!m_strFarmLocation.EndsWith("/"))
            {
                m_strFarmLocation += "/";
            }
            rageFileUtilities.MakeDir(m_strFarmLocation);
        }

        /// <summary>
        /// Process-wide Random, also used by rageRemoteExecuteCommand.SendToFarm for the last field
        /// of the identifier.
        /// </summary>
        public static Random RandomNumberGenerator
        {
            get {return m_sobRandomNumberGenerator;}
        }

        public bool ExecuteNextAvailableCommand()
        {
            return ExecuteNextAvailableCommand(false);
        }
        /// <summary>
        /// Returns false without touching any file when Pending is missing, empty or holds no order
        /// files. Otherwise it returns what ExecuteRemoteCommand returns, and that method's
        /// exceptions propagate.
        /// </summary>
        public bool ExecuteNextAvailableCommand(bool bVerbose)
        {
            if (!Directory.Exists(FarmLocation + "Pending"))
            {
                if (bVerbose)
                {
                    Console.WriteLine(FarmLocation + "Pending does not exist, bailing");
                }
                return false;
            }

            string[] astrPendingFiles = Directory.GetFiles(FarmLocation + "Pending", "*.xml");
            if (astrPendingFiles.Length == 0)
            {
                if (bVerbose)
                {
                    Console.WriteLine(FarmLocation + "Pending is empty, bailing");
                }
                return false;
            }

            string strPendingOrder = astrPendingFiles[0];

            // Code to randomly select results
            List<string> astrUniqueCombo = new List<string>();
            // Orders are grouped by the third underscore-separated field of their file name, and
            // only the first file seen for each value is kept. For example, if five orders share
            // one value and one order has another, each of the two groups is picked with
            // probability one half.
            List<string> astrPendingOrders = new List<string>();
            foreach (String strPendingFile in astrPendingFiles)
            {
                // The *.xml search pattern also returns .xmlschema files, because a three-letter
                // extension pattern matches longer extensions on Windows, so schema files are
                // filtered out here.
                if (strPendingFile.EndsWith(".xml"))
                {
                    string[] astrDetails = rageFileUtilities.GetFilenameFromFilePath(strPendingFile).Split('_');
                    string strUniqueCombo = astrDetails[2];

                    bool bAlreadyInThere = false;
                    foreach (string strFoundCombo in astrUniqueCombo)
                    {
                        if (strFoundCombo == strUniqueCombo)
                        {
                            bAlreadyInThere = true;
                            break;
                        }
                    }

                    if (!bAlreadyInThere)
                    {
                        astrUniqueCombo.Add(strUniqueCombo);
                        astrPendingOrders.Add(strPendingFile);
                    }

                }
            }

            // Reached when every matched file was a schema file.
            if (astrPendingOrders.Count == 0)
            {
                if (bVerbose)
                {
                    Console.WriteLine(FarmLocation + "Pending contains no commands, bailing");
                }
                return false;
            }

            // Next(n) returns 0 to n-1, so any candidate index can come back.
            strPendingOrder = astrPendingOrders[m_sobRandomNumberGenerator.Next(astrPendingOrders.Count)];

            if (bVerbose)
            {
                Console.WriteLine("Executing " + strPendingOrder);
            }
            return ExecuteRemoteCommand(strPendingOrder);
        }

        /// <summary>
        /// Unlike the general method, this takes the first match in the order Directory.GetFiles
        /// returns it, with no random pick and no logging.
        /// </summary>
        public bool ExecuteNextAvailableCommandForMachineUserCombo(string strMachineName, string strUserName)
        {
            if (!Directory.Exists(FarmLocation + "Pending"))
            {
                return false;
            }

            // Looks and the very specific machine/user order
            string[] astrPendingFiles = Directory.GetFiles(FarmLocation + "Pending", "*_" + strMachineName + "_" + strUserName + "_*.xml");
            if (astrPendingFiles.Length == 0)
            {
                return false;
            }
            return ExecuteRemoteCommand(astrPendingFiles[0]);
        }

        /// <summary>
        /// Claims, runs and completes one pending order. Returns false only when the claim fails.
        /// Any exception after the claim moves the order back to Pending and is rethrown.
        /// </summary>
        private bool ExecuteRemoteCommand(string strPendingOrder)
        {
            rageStatus obStatus;

            string strPendingOrderBasename   = rageFileUtilities.RemoveFileExtension(rageFileUtilities.GetFilenameFromFilePath(strPendingOrder));

            string strProcessingOrder        = FarmLocation + "Processing/" + strPendingOrderBasename;
            string strProcessingOrderUnique  = strProcessingOrder + "_" + Environment.GetEnvironmentVariable("COMPUTERNAME");
            // The move is the claim. Appending COMPUTERNAME gives each worker its own claim path,
            // and a move that does not succeed is treated as another worker holding the order.
            rageFileUtilities.MoveFile(strPendingOrder, strProcessingOrderUnique + ".xml", out obStatus);
            try
            {
                if (!obStatus.Success())
                {
                    Console.WriteLine("Someone else has hold of \"" + strPendingOrder + "\" so bailing");
                    // This return leaves the try normally, so the outer handler does not move
                    // anything back.
                    return false;
                }

                DataTable obRemoteExecCommandDataTable = new DataTable("TableOfRemoteExecuteCommands");
                try
                {
                    // The schema stays in Pending while the order runs; only the data file was
                    // moved into Processing.
                    obRemoteExecCommandDataTable.ReadXmlSchema(FarmLocation + "Pending/" + strPendingOrderBasename + ".xmlschema");
                    obRemoteExecCommandDataTable.ReadXml(      FarmLocation + "Processing/" + strPendingOrderBasename + "_" + Environment.GetEnvironmentVariable("COMPUTERNAME") + ".xml");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("The following exception occurred when trying to get read the files for the remote process \"" + strPendingOrderBasename + "\" : " + ex.ToString());
                    while (ex.InnerException != null)
                    {
                        Console.WriteLine("--------------------------------");
                        Console.WriteLine("The following InnerException reported: " + ex.InnerException.ToString());
                        ex = ex.InnerException;
                    }
                    // After the loop, ex is the innermost exception, so that is what gets rethrown
                    // and reaches the outer handler.
                    throw ex;
                }

                try
                {
                    // For each stored job: forward-sync its folders, set its environment
                    // variables, run each command, then sync back. The DataTable rows hold these
                    // same objects, so whatever running them changes is written out below.
                    foreach (DataRow obCommands in obRemoteExecCommandDataTable.Rows)
                    {
                        rageRemoteExecuteCommand obCommand = obCommands["ColumnOne"] as rageRemoteExecuteCommand;

                        foreach(rageRemoteExecuteCommand.SyncFolder obSyncFolder in obCommand.SyncFolders)
                        {
                            obSyncFolder.ForwardSync();
                        }
                        foreach(rageRemoteExecuteCommand.EnvironmentVariable obEnvVar in obCommand.EnvironmentVariables)
                        {
                            Console.WriteLine(obEnvVar.Name + " : " + Environment.ExpandEnvironmentVariables(obEnvVar.Value));
                            // Each value is expanded against the process environment as it stands,
                            // so a later entry can refer to one set earlier in the list. The
                            // variables stay set in this process after the order finishes.
                            Environment.SetEnvironmentVariable(
                                obEnvVar.Name, 
                                Environment.ExpandEnvironmentVariables(obEnvVar.Value)
                                );
                        }
                        Console.WriteLine("Executing " + strPendingOrderBasename);
                        foreach (rageExecuteCommand obExecCmd in obCommand.ExecuteCommands)
                        {
                            Console.WriteLine(obExecCmd.GetDosCommand());
                            // Execute overwrites obStatus, so success is judged from the command's
                            // own Status instead.
                            obExecCmd.Execute(out obStatus);
                            if (!obExecCmd.Status.Success())
                            {
                                // A failed command gets its error text at the top of its HTML log.
                                // Every command, failed or not, gets the environment report at the
                                // bottom.
                                string strErrorMessage  = "";
                                strErrorMessage         += "<h2>Exit Status</h2><p>";
                                strErrorMessage         += "<table border=0>";
                                strErrorMessage         += "<tr width=100% bgcolor=#FFEEEE><td><pre>";
                                strErrorMessage         += obExecCmd.Status.ErrorString;
                                strErrorMessage         += "</pre></td></tr>";
                                strErrorMessage         += "</table><p>";
                                obExecCmd.HtmlLog.Prologue = strErrorMessage;
                            }
                            obExecCmd.HtmlLog.Epilogue = GetEnvronmentalReport();
                        }
                        foreach(rageRemoteExecuteCommand.SyncFolder obSyncFolder in obCommand.SyncFolders)
                        {
                            obSyncFolder.BackwardsSync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("The following exception occurred when trying to execute remote command: " + ex.ToString());
                    while (ex.InnerException != null)
                    {
                        Console.WriteLine("--------------------------------");
                        Console.WriteLine("The following InnerException reported: " + ex.InnerException.ToString());
                        ex = ex.InnerException;
                    }
                    throw ex;
                }

                try
                {
                    // The table is written back: the schema into Pending again, and the data into
                    // Processing under the plain basename, separate from the computer-suffixed
                    // claim file.
                    obRemoteExecCommandDataTable.WriteXmlSchema(FarmLocation + "Pending/" + strPendingOrderBasename + ".xmlschema");
                    obRemoteExecCommandDataTable.WriteXml(      FarmLocation + "Processing/" + strPendingOrderBasename + ".xml");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("The following exception occurred when trying to write the xml schema \"" + FarmLocation + "Pending/" + strPendingOrderBasename + ".xmlschema\" : " + ex.ToString());
                    while (ex.InnerException != null)
                    {
                        Console.WriteLine("--------------------------------");
                        Console.WriteLine("The following InnerException reported: " + ex.InnerException.ToString());
                        ex = ex.InnerException;
                    }
                    throw ex;
                }

                // Data moves to Complete before the schema. GetStatus treats the schema's presence
                // in Complete as completion, so by then both files are there.
                rageFileUtilities.MoveFile(FarmLocation + "Processing/" + strPendingOrderBasename + ".xml",      FarmLocation + "Complete/" + strPendingOrderBasename + ".xml",      out obStatus);
                rageFileUtilities.MoveFile(FarmLocation + "Pending/" + strPendingOrderBasename + ".xmlschema",   FarmLocation + "Complete/" + strPendingOrderBasename + ".xmlschema",out obStatus);

                // The claim file is removed last, after its contents have reached Complete.
                rageFileUtilities.DeleteLocalFile(FarmLocation + "Processing/" + strPendingOrderBasename + "_" + Environment.GetEnvironmentVariable("COMPUTERNAME") + ".xml", out obStatus);
                Console.WriteLine("Remote command complete");
            }
            catch (Exception ex)
            {
                // Moves the claim file back to its original Pending path so the order can be
                // picked up again, then logs and rethrows the innermost exception.
                rageFileUtilities.MoveFile(strProcessingOrder + "_" + Environment.GetEnvironmentVariable("COMPUTERNAME") + ".xml", strPendingOrder, out obStatus);
                Console.WriteLine("The following exception occurred : " + ex.ToString());
                while (ex.InnerException != null)
                {
                    Console.WriteLine("--------------------------------");
                    Console.WriteLine("The following InnerException reported: " + ex.InnerException.ToString());
                    ex = ex.InnerException;
                }
                throw ex;
            }

            return true;
        }

        // Print out some useful messages
        private string GetEnvronmentalReport()
        {
            // Builds the HTML epilogue: a table of every environment variable in this process,
            // optionally each module folder's moduleSettings.xml, and the output of subst.
            string strHtml = "";

            strHtml += "<h2>Environment Report</h2><p>";
            strHtml += "<table border=0>";
            foreach( System.Collections.DictionaryEntry obEnvVar in System.Environment.GetEnvironmentVariables())
            {
                strHtml += "<tr width=100% bgcolor=#EEFFEE><td><b>" + obEnvVar.Key + "</b></td><td>" + obEnvVar.Value + "</td></tr>";
            }
            strHtml += "</table><p>";

            if (AddModuleSettings)
            {
                // RAGE_MODULE_PATH is read as a ';'-separated list of folders. When it is unset,
                // this section is skipped.
                string strModulePath = System.Environment.GetEnvironmentVariable("RAGE_MODULE_PATH");
                if (strModulePath != null)
                {
                    string[] astrPathList = strModulePath.Split(";".ToCharArray());
                    foreach(string strModPath in astrPathList)
                    {
                        if (File.Exists(strModPath + "/moduleSettings.xml"))
                        {
                            strHtml = strHtml + "<h3>" + strModPath + "/moduleSettings.xml</h3><p>";
                            strHtml += "<table border=0>";
                            strHtml += "<tr width=100% bgcolor=#EEFFEE><td><pre>";

                            System.IO.StreamReader obModSettings = System.IO.File.OpenText(strModPath + "/moduleSettings.xml");
                            string strText;
                            while ((strText = obModSettings.ReadLine()) != null)
                            {
                                // Angle brackets are escaped so the XML shows as text inside the
                                // pre block.
                                strHtml += strText.Replace("<","&lt;").Replace(">","&gt;");
                                strHtml += "\n";
                            }

                            strHtml += "</pre></td></tr>";
                            strHtml += "</table>";
                            obModSettings.Close();
                        }
                    }
                }
            }

            rageExecuteCommand obCall;
            rageStatus         obStatus;

            // With no arguments, subst lists the drive letters currently substituted on this
            // machine. Its output is read back from StdOutLog below.
            obCall = new rageExecuteCommand();
            obCall.Command                        = "subst";
            obCall.Arguments                      = "";
            obCall.UpdateLogAfterEverySoManyLines = 500;
            obCall.LogToHtmlFile                  = false;
            obCall.RemoveLog                      = true;
            obCall.UseBusySpinner                 = false;
            obCall.EchoToConsole                  = false;
            obCall.Execute(out obStatus);

            strHtml += "<h3>subst</h3><p>";
            strHtml += "<table border=0>";
            strHtml += "<tr width=100% bgcolor=#EEFFEE><td><pre>";
            // If the call fails, its error text is shown instead of the drive list.
            if (obStatus.Success())
            {
                foreach (string strLogLine in obCall.StdOutLog)
                {
                    strHtml += strLogLine + "\n";
                }
            }
            else
            {
                strHtml += obStatus.ErrorString;
            }
            strHtml += "</pre></td></tr>";
            strHtml += "</table>";
            return strHtml;
        }

        private static Random       m_sobRandomNumberGenerator   = new Random();
        private string              m_strFarmLocation;
        private bool                m_addModuleSettings;
    }
}
