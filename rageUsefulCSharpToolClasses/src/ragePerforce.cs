/*
 * Drives the Perforce command-line client p4 through static methods: each builds arguments
 * starting with CommonPerforceOptions, made from the static WorkspaceName, Port and UserName, runs
 * them with rageExecuteCommand and parses the captured log lines. Workspace and changelist
 * creation instead write a spec form under TEMP and a one-line batch file that pipes it into p4
 * with -i. A successful workspace creation stores its name in WorkspaceName for later commands.
 * CheckOutFile opens a pending changelist kept in a static field, which SubmitChangelist and
 * DeleteChangelist consume and clear. Folder comparison joins a recursive depot listing, local
 * file times and a diff pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.DirectoryServices;

namespace rageUsefulCSharpToolClasses
{
	/// <summary>
	/// Summary description for ragePerforce.
	/// </summary>
	public class ragePerforce
	{
		//statics
		private static string m_perforceCommand				= "p4";						//normal
		/// <summary>
		/// When true, every method prints its full command line before running it and hands the
		/// same flag to the executor; the console lines written by the folder comparison code print
		/// regardless of it.
		/// </summary>
		private static bool m_bEchoToConsole				= false;
		/// <summary>
		/// The pending changelist this class opened; null means the next CheckOutFile creates a new
		/// one, and SubmitChangelist and DeleteChangelist set it back to null.
		/// </summary>
		private static ragePerforce.Changelist m_currentChangelist = null;
        /// <summary>
        /// Empty means CommonPerforceOptions adds no -c option, so p4 uses its own client setting;
        /// the workspace creation methods set it on success.
        /// </summary>
        private static string m_strWorkspaceName = "";
        /// <summary>
        /// Empty means no -u option; when set it also replaces the USERNAME variable as the
        /// workspace owner in CreateCompleteWorkSpace and as the changelist User in
        /// CreateChangelist.
        /// </summary>
        private static string m_strUserName = "";
        /// <summary>
        /// Empty means no -p option; GetUsers reads it directly, while the workspace listing
        /// methods take their port as a parameter instead.
        /// </summary>
        private static string m_strPort = "";
        /// <summary>
        /// Set while CreateCompleteWorkSpace makes its one retry.
        /// </summary>
        private static bool m_bRetryingCompleteWorkSpace = false;
		

        /// <summary>
        /// Runs p4 with only the common options and no subcommand; the answer is just whether the
        /// executor reports success, so any failing p4 run, not only a missing executable, gives
        /// false.
        /// </summary>
        public static bool IsPerforceInstalled()
        {
            rageStatus obStatus;
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions;
            // The same executor settings recur in every method below (log update every 500 lines,
            // no HTML log, RemoveLog, no busy spinner, echo following EchoToConsole); only
            // Command, Arguments and sometimes WorkingDirectory change between methods.
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            // Only the status is used; nothing in the log is read.
            obExecuteCommand.Execute(out obStatus);

            return obStatus.Success();
        }

        /// <summary>
        /// Create a mirroring codeline for example based on the orignal code line and then creates a
        /// workspace that maps this code line to the local drive.
        /// </summary>
        /// <param name="strDepotRoot"></param>
        public static void CreateCompleteWorkSpace(string strDepotRoot)
        {
            // The local root defaults to "C:/soft/"; the workspace name, owner and host then come
            // from the environment in the next overload.
            CreateCompleteWorkSpace(strDepotRoot, "C:/soft/");
        }

        public static void CreateCompleteWorkSpace(string strDepotRoot, string strLocalDestinationFolder)
        {
            // Workspace name and host are both the lowercased COMPUTERNAME variable, so on a
            // machine named PC1 the workspace is "pc1" restricted to host "pc1"; the owner is
            // UserName when set, otherwise USERNAME. COMPUTERNAME must be set, since ToLower is
            // called on it.
            CreateCompleteWorkSpace(strDepotRoot, Environment.GetEnvironmentVariable("COMPUTERNAME").ToLower(),
                (UserName != "" ? UserName : Environment.GetEnvironmentVariable("USERNAME")), Environment.GetEnvironmentVariable("COMPUTERNAME").ToLower(), strLocalDestinationFolder);
        }

        /// <summary>
        /// Lists the code lines under strDepotRoot, writes a full client spec mapping each one to a
        /// folder of the same name inside the workspace, and feeds it to "p4 client -i" through a
        /// batch file. WorkspaceName changes only when every step succeeds; a failing step returns
        /// silently, since this overload reports no status.
        /// </summary>
        public static void CreateCompleteWorkSpace(string strDepotRoot, string strWorkspaceName, string strOwnerName, string strHostName, string strLocalDestinationFolder)
        {
            rageStatus obStatus = null;

            // GetCodeLines returns null on failure, so its status must be checked before the array
            // is touched.
            string[] astrCodeLines = GetCodeLines(strDepotRoot, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            // The spec file goes under TEMP, which must be set, with a time-based name from
            // rageFileUtilities.
            string strCompleteWorkspaceDescriptionFileName = Environment.GetEnvironmentVariable("TEMP") + "/CompleteWorkSpaceDescription_" + rageFileUtilities.GenerateTimeBasedFilename() + ".txt";
            StreamWriter objWriter = System.IO.File.CreateText(strCompleteWorkspaceDescriptionFileName);

            objWriter.WriteLine("# A Perforce Client Specification.");
            objWriter.WriteLine("#");
            objWriter.WriteLine("#  Client:      The client name.");
            objWriter.WriteLine("#  Update:      The date this specification was last modified.");
            objWriter.WriteLine("#  Access:      The date this client was last used in any way.");
            objWriter.WriteLine("#  Owner:       The user who created this client.");
            objWriter.WriteLine("#  Host:        If set, restricts access to the named host.");
            objWriter.WriteLine("#  Description: A short description of the client (optional).");
            objWriter.WriteLine("#  Root:        The base directory of the client workspace.");
            objWriter.WriteLine("#  AltRoots:    Up to two alternate client workspace roots.");
            objWriter.WriteLine("#  Options:     Client options:");
            objWriter.WriteLine("#                      [no]allwrite [no]clobber [no]compress");
            objWriter.WriteLine("#                      [un]locked [no]modtime [no]rmdir");
            objWriter.WriteLine("#  LineEnd:     Text file line endings on client: local/unix/mac/win/share.");
            objWriter.WriteLine("#  View:        Lines to map depot files into the client workspace.");
            objWriter.WriteLine("#");
            objWriter.WriteLine("# Use 'p4 help client' to see more about client views and options.");
            objWriter.WriteLine("");
            // From here the form is written as "Field:\tvalue" lines separated by blank lines, the
            // same shape ParseClientspec reads back by taking the text after the last tab.
            objWriter.WriteLine("Client:\t" + strWorkspaceName);
            objWriter.WriteLine("");
            objWriter.WriteLine("Update:\t2006/09/08 10:38:53");
            objWriter.WriteLine("");
            objWriter.WriteLine("Access:\t2006/09/08 10:38:53");
            objWriter.WriteLine("");
            objWriter.WriteLine("Owner:\t" + strOwnerName);
            objWriter.WriteLine("");
            objWriter.WriteLine("Host:\t" + strHostName);
            objWriter.WriteLine("");
            objWriter.WriteLine("Description:");
            objWriter.WriteLine("\tCreated by CreateCompleteWorkSpace.");
            objWriter.WriteLine("");
            // Root is the local destination folder; each view line below maps into it through the
            // "//workspace/" prefix, so root "C:/soft/" with code line "rage" puts the files under
            // C:/soft/rage.
            objWriter.WriteLine("Root:\t" + strLocalDestinationFolder);
            objWriter.WriteLine("");
            // Every option is written in its off form, with LineEnd local; none of them can be
            // chosen through this overload.
            objWriter.WriteLine("Options:\tnoallwrite noclobber nocompress unlocked nomodtime normdir");
            objWriter.WriteLine("");
            objWriter.WriteLine("LineEnd:\tlocal");
            objWriter.WriteLine("");
            objWriter.WriteLine("View:");

            foreach (string strCodeLine in astrCodeLines)
            {
                // strDepotRoot must end with "/" because the code line is appended directly: root
                // "//depot/projects/", code line "rage" and workspace "pc1" give
                // "\t//depot/projects/rage/...\t//pc1/rage/...".
                objWriter.WriteLine("\t" + strDepotRoot + strCodeLine + "/..." + "\t" + "//" + strWorkspaceName + "/" + strCodeLine + "/...");
            }
            // Closing flushes the form to disk before the batch file reads it.
            objWriter.Close();

            //Create and setup our batch file to change the perforce workspace
            string strBatchfileName = Environment.GetEnvironmentVariable("TEMP") + "/CompleteWorkspaceCreatingBatFile_" + rageFileUtilities.GenerateTimeBasedFilename() + ".bat";
            StreamWriter objSWBatchFile;

            objSWBatchFile = System.IO.File.CreateText(strBatchfileName);

            // The batch line is type "<spec path>" | p4 <options> client -i, so p4 reads the form
            // from standard input; the path is given backslashes for cmd's type command, and the
            // common options decide which server and user receive it.
            objSWBatchFile.WriteLine("type \"" + strCompleteWorkspaceDescriptionFileName.Replace("/", "\\") + "\" | p4 " + CommonPerforceOptions + " client -i");
            objSWBatchFile.Close();

            //execute that file now
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            // The batch file itself is the command and takes no arguments.
            obExecuteCommand.Command = strBatchfileName;

            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            // A failed client command returns before WorkspaceName is touched, so later commands
            // keep using the previous workspace.
            if (!obStatus.Success())
            {
                return;
            }

            // This retry runs once when the listing produced no code lines; the retry keeps the
            // workspace it makes even if it finds none either.
            if (astrCodeLines.Length == 0 && !m_bRetryingCompleteWorkSpace) //Sometimes this doesn't complete correctly.  Try one more time to create the workspace if no code lines are found
            {
                // The flag is a static shared with the clientspec overload, so while it is set
                // neither overload starts another retry; it is cleared once the nested attempt
                // returns.
                m_bRetryingCompleteWorkSpace = true;
                ragePerforce.CreateCompleteWorkSpace(strDepotRoot, strWorkspaceName, strOwnerName, strHostName, strLocalDestinationFolder);
                m_bRetryingCompleteWorkSpace = false;
                // The nested attempt has already set WorkspaceName if it succeeded, so this frame
                // returns without setting it again.
                return;
            }

            // From here on CommonPerforceOptions adds "-c" with this name to every command.
            WorkspaceName = strWorkspaceName;
            return;
        }

        /// <summary>
        /// Works like the string overload, but the caller's clientspec supplies every field except
        /// the view, which is rebuilt from the code lines and then passed to
        /// CreateWorkSpace(clientspec); the object is modified in place.
        /// </summary>
        public static void CreateCompleteWorkSpace(string strDepotRoot, ragePerforceClientspec clientspec)
        {
            rageStatus obStatus = null;

            string[] astrCodeLines = GetCodeLines(strDepotRoot, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            // Any views the caller put in clientspec are discarded.
            clientspec.Views.Clear();
            foreach (string strCodeLine in astrCodeLines)
            {
                // Example: root "//depot/projects/", code line "rage" and Client "pc1" give the
                // pair "//depot/projects/rage/..." and "//pc1/rage/..."; GetFullDescription later
                // writes them unchanged, since both end in "." and the local side already has the
                // workspace prefix.
                clientspec.Views.Add(new ragePerforceView(strDepotRoot + strCodeLine + "/...", "//" + clientspec.Client + "/" + strCodeLine + "/..."));
            }

            // CreateWorkSpace reports no status, so this overload cannot tell whether the client
            // was written.
            ragePerforce.CreateWorkSpace(clientspec);

            // As in the other overload, an empty code line list triggers one more full attempt.
            if (astrCodeLines.Length == 0 && !m_bRetryingCompleteWorkSpace) //Sometimes this doesn't complete correctly.  Try one more time to create the workspace if no code lines are found
            {
                m_bRetryingCompleteWorkSpace = true;
                ragePerforce.CreateCompleteWorkSpace(strDepotRoot, clientspec);
                m_bRetryingCompleteWorkSpace = false;
                return;
            }

            // WorkspaceName is set here whether or not CreateWorkSpace succeeded.
            WorkspaceName = clientspec.Client;
            return;
        }

        /// <summary>
        /// Builds a client spec from parallel arrays: entry i maps astrPerforcePaths[i]/... to
        /// //workspace/astrLocalPaths[i]/..., so astrLocalPaths needs at least as many entries as
        /// astrPerforcePaths. The rest of the form and the batch-file path match
        /// CreateCompleteWorkSpace, except that Root is left as "null".
        /// </summary>
        public static void CreateWorkSpace(string strWorkspaceName, string strOwnerName, string strHostName, string[] astrPerforcePaths, string[] astrLocalPaths)
        {
            rageStatus obStatus;

            string strCompleteWorkspaceDescriptionFileName = Environment.GetEnvironmentVariable("TEMP") + "/CompleteWorkSpaceDescription_" + rageFileUtilities.GenerateTimeBasedFilename() + ".txt";
            StreamWriter objWriter = System.IO.File.CreateText(strCompleteWorkspaceDescriptionFileName);

            objWriter.WriteLine("# A Perforce Client Specification.");
            objWriter.WriteLine("#");
            objWriter.WriteLine("#  Client:      The client name.");
            objWriter.WriteLine("#  Update:      The date this specification was last modified.");
            objWriter.WriteLine("#  Access:      The date this client was last used in any way.");
            objWriter.WriteLine("#  Owner:       The user who created this client.");
            objWriter.WriteLine("#  Host:        If set, restricts access to the named host.");
            objWriter.WriteLine("#  Description: A short description of the client (optional).");
            objWriter.WriteLine("#  Root:        The base directory of the client workspace.");
            objWriter.WriteLine("#  AltRoots:    Up to two alternate client workspace roots.");
            objWriter.WriteLine("#  Options:     Client options:");
            objWriter.WriteLine("#                      [no]allwrite [no]clobber [no]compress");
            objWriter.WriteLine("#                      [un]locked [no]modtime [no]rmdir");
            objWriter.WriteLine("#  LineEnd:     Text file line endings on client: local/unix/mac/win/share.");
            objWriter.WriteLine("#  View:        Lines to map depot files into the client workspace.");
            objWriter.WriteLine("#");
            objWriter.WriteLine("# Use 'p4 help client' to see more about client views and options.");
            objWriter.WriteLine("");
            objWriter.WriteLine("Client:\t" + strWorkspaceName);
            objWriter.WriteLine("");
            objWriter.WriteLine("Update:\t2006/09/08 10:38:53");
            objWriter.WriteLine("");
            objWriter.WriteLine("Access:\t2006/09/08 10:38:53");
            objWriter.WriteLine("");
            objWriter.WriteLine("Owner:\t" + strOwnerName);
            objWriter.WriteLine("");
            objWriter.WriteLine("Host:\t" + strHostName);
            objWriter.WriteLine("");
            objWriter.WriteLine("Description:");
            objWriter.WriteLine("\tCreated by CreateWorkSpace.");
            objWriter.WriteLine("");
            // The literal "null" is the same token ParseClientspec turns back into a null Root and
            // GetFullDescription writes for an empty one.
            objWriter.WriteLine("Root:\tnull");
            objWriter.WriteLine("");
            objWriter.WriteLine("Options:\tnoallwrite noclobber nocompress unlocked nomodtime normdir");
            objWriter.WriteLine("");
            objWriter.WriteLine("LineEnd:\tlocal");
            objWriter.WriteLine("");
            objWriter.WriteLine("View:");

            for (int i = 0; i < astrPerforcePaths.Length; i++)
            {
                // Example: workspace "pc1", Perforce path "//depot/tools" and local path "tools"
                // give "\t//depot/tools/...\t//pc1/tools/..."; neither array entry may end with
                // "/" or the line gets a doubled slash.
                objWriter.WriteLine("\t" + astrPerforcePaths[i] + "/..." + "\t" + "//" + strWorkspaceName + "/" + astrLocalPaths[i] + "/...");
            }
            objWriter.Close();

            //Create and setup our batch file to change the perforce workspace
            string strBatchfileName = Environment.GetEnvironmentVariable("TEMP") + "/CompleteWorkspaceCreatingBatFile_" + rageFileUtilities.GenerateTimeBasedFilename() + ".bat";
            StreamWriter objSWBatchFile;

            objSWBatchFile = System.IO.File.CreateText(strBatchfileName);

            objSWBatchFile.WriteLine("type \"" + strCompleteWorkspaceDescriptionFileName.Replace("/", "\\") + "\" | p4 " + CommonPerforceOptions + " client -i");
            objSWBatchFile.Close();

            //execute that file now
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = strBatchfileName;

            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return;
            }

            // Only a successful client command switches later commands to this workspace.
            WorkspaceName = strWorkspaceName;
            return;
        }

        /// <summary>
        /// Creates a workspace from the specified clientspec.
        /// </summary>
        /// <param name="clientspec"></param>
        public static void CreateWorkSpace(ragePerforceClientspec clientspec)
        {
            // Writes the clientspec's GetFullDescription() text as the spec form and pipes it to
            // "p4 client -i" exactly as the other overloads do; clientspec.Port is not used, so
            // the server comes from the static Port through CommonPerforceOptions.
            rageStatus obStatus;

            string strCompleteWorkspaceDescriptionFileName = System.Environment.GetEnvironmentVariable("TEMP") + "/CompleteWorkSpaceDescription_" + rageFileUtilities.GenerateTimeBasedFilename() + ".txt";
            StreamWriter objWriter = File.CreateText(strCompleteWorkspaceDescriptionFileName);

            // The form carries no comment header and no AltRoots, even when clientspec.AltRoots
            // has entries.
            objWriter.Write(clientspec.GetFullDescription());

            objWriter.Close();

            //Create and setup our batch file to change the perforce workspace
            string strBatchfileName = System.Environment.GetEnvironmentVariable("TEMP") + "/CompleteWorkspaceCreatingBatFile_" + rageFileUtilities.GenerateTimeBasedFilename() + ".bat";
            StreamWriter objSWBatchFile;

            objSWBatchFile = File.CreateText(strBatchfileName);

            objSWBatchFile.WriteLine("type \"" + strCompleteWorkspaceDescriptionFileName.Replace("/", "\\") + "\" | p4 " + CommonPerforceOptions + " client -i");

            objSWBatchFile.Close();

            //execute that file now
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = strBatchfileName;

            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return;
            }

            // WorkspaceName takes the clientspec's Client only after p4 accepts the form.
            WorkspaceName = clientspec.Client;
            return;
        }

        /// <summary>
        /// Returns a string array of the code lines in the specified depot root
        /// </summary>
        /// <param name="strDepotRoot">the depot from which to to get the code lines,
        /// for example "//depot/projects/"
        /// </param>
        /// <returns>The code lines in the depot.</returns>
        public static string[] GetCodeLines(string strDepotRoot, out rageStatus obStatus)
        {
            // Runs "p4 dirs <root>*", which lists the folders directly under the root, and returns
            // their names with the root stripped. Returns null with a failed status if p4 fails,
            // and an empty array if the root has no folders.
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // The "*" is appended straight to strDepotRoot, so the root needs its trailing "/":
            // without it, "//depot/projects*" would also match sibling folders such as
            // "//depot/projects2".
            obExecuteCommand.Arguments = CommonPerforceOptions + "dirs " + strDepotRoot + "*";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return null;
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            // A root with no folders gives only the "no such file(s)." message, which is no code
            // line.
            if (obLogLines.Count == 1 && obLogLines[0].Contains("no such file(s)."))
            {
                obLogLines.Clear();
            }
            string[] astrCodeLines = new string[obLogLines.Count];
            int i = 0;
            foreach (string strLogLine in obLogLines)
            {
                // Each line is a full depot folder path, so the root's length is cut off:
                // "//depot/projects/rage" minus "//depot/projects/" leaves "rage". A line shorter
                // than the root makes Substring throw.
                astrCodeLines[i] = strLogLine.Substring(strDepotRoot.Length);
                i++;
            }

            return astrCodeLines;
        }


        public static void GetLatestPerforceFolder(string strDepotRoot, string strCodeLine, string strFolder, bool bForceSync, out rageStatus obStatus)
        {
            // Builds "<root><code line>/<folder>" and syncs it to head; "Latest" is the label
            // value the five-argument overload treats as head.
            ragePerforce.GetLabelOfPerforceFolder(strDepotRoot + strCodeLine + "/" + strFolder, "Latest", bForceSync, out obStatus);
        }

        public static void GetLatestPerforceFolder(string strPerforcePath, bool bForceSync, out rageStatus obStatus)
        {
            // Same, for a ready-made depot path.
            ragePerforce.GetLabelOfPerforceFolder(strPerforcePath, "Latest", bForceSync, out obStatus);
        }

        public static void GetLabelOfPerforceFolder(string strDepotRoot, string strCodeLine, string strFolder, string strLabel, bool bForceSync, out rageStatus obStatus)
        {
            // Joins the three parts exactly as GetLatestPerforceFolder does and asks for a label
            // instead of head.
            ragePerforce.GetLabelOfPerforceFolder(strDepotRoot + strCodeLine + "/" + strFolder, strLabel, bForceSync, out obStatus);
        }

        public static void GetLabelOfPerforceFolder(string strPerforcePath, string strLabel, bool bForceSync, out rageStatus obStatus)
        {
            ragePerforce.GetLabelOfPerforceFolder(strPerforcePath, strLabel, bForceSync, true, out obStatus);
        }

        /// <summary>
        /// Obtains the label of specified perforce folder path and any subfolders
        /// </summary>
        /// <param name="strPerforcePath">The root folder in Perforce from which to obtain all subfolders and files.</param>
        /// <param name="strLabel">The perforce label you would like the folder and all files and subfolders set to.</param>
        public static void GetLabelOfPerforceFolder(string strPerforcePath, string strLabel, bool bForceSync, bool bAppendSlashAsterixToPerforcePath, out rageStatus obStatus)
        {
            string strPerforcePathToUse = strPerforcePath;
            if (bAppendSlashAsterixToPerforcePath)
            {
                strPerforcePathToUse += "/*";
            }

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = CommonPerforceOptions + "sync" + (bForceSync ? " -f " : " ") + "\"" + strPerforcePathToUse + "\"";
            // Only the exact, case-sensitive string "Latest" means head, so a label actually named
            // Latest cannot be synced through this method.
            if (strLabel != "Latest")
            {
                obExecuteCommand.Arguments = obExecuteCommand.Arguments + "@" + strLabel;
            }
            else
            {
                obExecuteCommand.Arguments += "#head";
            }
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            obExecuteCommand.UseBusySpinner = false;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            // The result reaches the caller only through obStatus.
            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        public static int GetHaveChangesetOfPerforceFolder(string strDepotRoot, string strCodeLine, string strFolder, out rageStatus obStatus)
        {
            // The path is built as "<root><code line>/<folder>", like the sync helpers.
            return GetHaveChangesetOfPerforceFolder(strDepotRoot + strCodeLine + "/" + strFolder, out obStatus);
        }

        public static int GetHaveChangesetOfPerforceFolder(string strPerforcePath, out rageStatus obStatus)
        {
            return GetHaveChangesetOfPerforceFolder(strPerforcePath, true, out obStatus);
        }

        /// <summary>
        /// Obtains the changelist of specified perforce folder path
        /// </summary>
        /// <param name="strPerforcePath">The root folder in Perforce from which to obtain all subfolders and files.</param>
        public static int GetHaveChangesetOfPerforceFolder(string strPerforcePath, bool bAppendSlashAsterixToPerforcePath, out rageStatus obStatus)
        {
            // Runs "p4 changes -m1 <path>#have", which reports the newest changelist among the
            // revisions this workspace has, and returns its number; it returns -1 with a status
            // message when p4 fails, prints nothing, or prints something other than a Change line.
            string strPerforcePathToUse = strPerforcePath;
            if (bAppendSlashAsterixToPerforcePath)
            {
                strPerforcePathToUse += "/*";
            }

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = CommonPerforceOptions + "changes -m1 \"" + strPerforcePathToUse + "#have\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            obExecuteCommand.UseBusySpinner = false;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return -1;
            }

            List<string> Result = obExecuteCommand.GetLogAsArray();

            if (Result.Count == 0)
            {
                obStatus = new rageStatus("No results found.");
                return -1;
            }

            // Split() with no arguments splits on any whitespace, so a line such as "Change 1234
            // on ..." gives Parsed[1] = "1234"; Int32.Parse throws if that word is not a number.
            string[] Parsed = Result[0].Split();

            if (Parsed.Length >= 2 && Parsed[0] == "Change")
            {
                return Int32.Parse(Parsed[1]);
            }
            else
            {
                obStatus = new rageStatus("Could not parse result \"" + Result[0] + "\".");
                return -1;
            }
        }

        public static string[] GetPerforceLabelsForFile(string strDepotRoot, string strCodeLine, string strPathAndFilename, out rageStatus obStatus)
        {
            // Joins root, code line and file with one "/" between the code line and the file.
            return GetPerforceLabelsForFile(strDepotRoot + strCodeLine + "/" + strPathAndFilename, out obStatus);
        }

        /// <summary>
        /// Obtains the labels of specified perforce folder path and any subfolders
        /// </summary>
        /// <param name="strPerforcePath">The root folder in Perforce from which to obtain all subfolders and files.</param>
        public static string[] GetPerforceLabelsForFile(string strPerforcePath, out rageStatus obStatus)
        {
            // Escapes %, @, # and * so p4 treats them as part of the name; "p4 labels" with a file
            // argument then lists the labels that include this file.
            strPerforcePath = CleanFilenameOfWildcards(strPerforcePath);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = CommonPerforceOptions + "labels \"" + strPerforcePath + "\"";
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            // The Execute status is returned as is, and the log is parsed whether or not the run
            // succeeded.
            obExecuteCommand.Execute(out obStatus);

            //Update my labels
            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            
            List<string> vAlabels = new List<string>();
            // Walks the output from the last line to the first, so the returned labels are in the
            // reverse of p4's order.
            for (int i=obLogLines.Count-1; i>=0; i--)
            {
                string strLogLine = obLogLines[i];
                
                string[] vAlineParts = strLogLine.Split(' ');
                // A line such as "Label v1 ..." contributes its second space-separated word; any
                // other line is skipped.
                if (vAlineParts.Length >= 2 && vAlineParts[0] == "Label")
                {
                    vAlabels.Add(vAlineParts[1]);
                }
            }

            return vAlabels.ToArray();
        }

        public static string GetLocalPathFromPerforcePath(string strDepotRoot, string strCodeLine, string strPathAndFilename, out rageStatus obStatus)
        {
            // Joins root, code line and path with one "/" before the path.
            return GetLocalPathFromPerforcePath(strDepotRoot+strCodeLine+"/"+strPathAndFilename, out obStatus);
        }

        public static string GetLocalPathFromPerforcePath(string strPerforcePath, out rageStatus obStatus)
        {
            if (strPerforcePath.EndsWith("/")) //folders must be specified with an "..." or "*"   And DOS/P4 don't like things like "//folder/...;"  It likes "//folder/...***;"  stupid hacky code
            {
                // Strips one trailing "/" per call, so "//depot/a//" takes two calls to become
                // "//depot/a".
                return GetLocalPathFromPerforcePath(strPerforcePath.Substring(0, strPerforcePath.Length - 1), out obStatus);
            }

            strPerforcePath = CleanFilenameOfWildcards(strPerforcePath);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // p4 where prints the depot, workspace and local forms of the path on one line.
            obExecuteCommand.Arguments = CommonPerforceOptions + "where \"" + strPerforcePath + "\"";
            obExecuteCommand.WorkingDirectory = string.Empty;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return null;
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            if (obLogLines.Count > 0)
            {
                // Only the first line is read; if a path maps to several lines, the others are
                // ignored.
                string strLogLine = obLogLines[0]; //We're expecting 1 line.

                // Splitting on single spaces means a local path that contains spaces yields more
                // than three parts, which the next check turns into an error status.
                string[] astrParts = strLogLine.Split(" ".ToCharArray());

                if (astrParts.Length > 3) //It'd better have two
                {
                    obStatus = new rageStatus("An error occurred converting Perforce path " + strPerforcePath + " to local path.  I executed \"p4 where " + strPerforcePath + "\" but the result contained more than 2 spaces");
                    return null;
                }
                else
                {
                    // Example: "//depot/a/x.txt //pc1/a/x.txt c:\soft\a\x.txt" gives
                    // "c:/soft/a/x.txt". The third part is read without checking that it exists,
                    // so fewer than three parts makes the index throw.
                    return astrParts[2].Replace("\\", "/"); //We're expecting it to be the last part
                }
            }
            else
            {
                obStatus = new rageStatus("An error occurred converting Perforce path " + strPerforcePath + " to local path.");
                return null;
            }
        }    

        /// <param name="strPerforceFolder">The perforce folder from which to grab files.  This must end with /</param>
        private static List<ragePerforceFile> GetFileList(string strPerforceFolder)
        {
            // Collects an fstat record for every file directly in strPerforceFolder, then calls
            // itself on each subfolder reported by p4 dirs, so the result covers the whole tree.
            // It returns null as soon as a p4 call at this level fails.
            List<ragePerforceFile> obResults = new List<ragePerforceFile>();
            rageStatus obStatus = new rageStatus();

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // -Ol adds the fileSize and digest fields; the "*" sits outside the quotes, e.g. fstat
            // -Ol "//depot/a/"*, matching only files directly in the folder.
            obExecuteCommand.Arguments = CommonPerforceOptions + "fstat -Ol \"" + strPerforceFolder + "\"*";
            obExecuteCommand.WorkingDirectory = string.Empty;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return null;
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            if (obLogLines.Count > 0)
            {
                // fstat separates records with an empty line; fields collect in the current object
                // until one arrives, then it is added and a new object started, so fields after
                // the last empty line are not added.
                ragePerforceFile obPerforceFile = new ragePerforceFile();

                foreach (string strLogLine in obLogLines)
                {
                    if (strLogLine == "")
                    {
                        obResults.Add(obPerforceFile);
                        obPerforceFile = new ragePerforceFile();
                        continue;
                    }
                    // Each Substring length equals its prefix length, e.g. "... depotFile " is 14
                    // characters; the DepotFile and ClientFile setters turn backslashes into
                    // slashes.
                    if (strLogLine.StartsWith("... depotFile "))
                    {
                        obPerforceFile.DepotFile = strLogLine.Substring(14);
                    }
                    if (strLogLine.StartsWith("... clientFile "))
                    {
                        obPerforceFile.ClientFile = strLogLine.Substring(15);
                    }
                    if (strLogLine.StartsWith("... isMapped "))
                    {
                        obPerforceFile.IsMapped = strLogLine.Substring(13);
                    }
                    if (strLogLine.StartsWith("... headAction "))
                    {
                        obPerforceFile.HeadAction = strLogLine.Substring(15);
                    }
                    if (strLogLine.StartsWith("... headType "))
                    {
                        obPerforceFile.HeadType = strLogLine.Substring(13);
                    }
                    if (strLogLine.StartsWith("... headRev "))
                    {
                        obPerforceFile.HeadRev = strLogLine.Substring(12);
                    }
                    if (strLogLine.StartsWith("... headChange "))
                    {
                        obPerforceFile.HeadChange = strLogLine.Substring(15);
                    }
                    if (strLogLine.StartsWith("... headModTime "))
                    {
                        // The value is seconds since the Unix epoch; the setter turns it into a
                        // UTC DateTime, so "86400" is one day after the epoch.
                        obPerforceFile.HeadModTimeFromstring = strLogLine.Substring(16);
                    }
                    if (strLogLine.StartsWith("... fileSize "))
                    {
                        obPerforceFile.FileSize = strLogLine.Substring(13);
                    }
                    if (strLogLine.StartsWith("... digest "))
                    {
                        obPerforceFile.Digest = strLogLine.Substring(11);
                    }
                }
            }

            // The same executor object is reused for the folder listing with new arguments.
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // Lists the subfolders directly inside the folder, each as a full depot path without a
            // trailing slash.
            obExecuteCommand.Arguments = CommonPerforceOptions + "dirs \"" + strPerforceFolder + "\"*";
            obExecuteCommand.WorkingDirectory = string.Empty;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return null;
            }

            obLogLines = obExecuteCommand.GetLogAsArray();
            if (obLogLines.Count > 0)
            {
                //Look for more stuff, and call again
                foreach (string strLogLine in obLogLines)
                {
                    // A folder with no subfolders comes back as a single "no such file(s)."
                    // message, which is skipped; every other line is recursed into with "/" added
                    // so the next fstat matches the files inside it.
                    if (strLogLine != "" && !strLogLine.Contains("no such file(s)."))
                    {
                        // A failing recursive call returns null, which fails the whole listing.
                        List<ragePerforceFile> obSubFolderResults = GetFileList(strLogLine+"/");
                        if (obSubFolderResults == null)
                        {
                            return null;
                        }
                        // Subfolder records follow this folder's own files, so the list is
                        // depth-first in p4's order.
                        obResults.AddRange(obSubFolderResults);
                    }
                }
            }

            return obResults;
        }

        /// <summary>
        /// Compares a local folder to a Perforce folder based on the time of the file.  Based on Perforce's English output.
        /// </summary>
        /// <param name="localFolder"></param>
        /// <param name="perforceFolder"></param>
        /// <param name="filesOnlyExistInLocalFolder"></param>
        /// <param name="filesOnlyExistInPerforceFolder"></param>
        /// <param name="filesExistInBothButNewerInLocalFolder"></param>
        /// <param name="filesExistInBothButNewerInPerforceFolder"></param>
        /// <param name="filesSameInBoth"></param>
        public static void CompareFolders(string strPerforceFolder, out List<string> obAStrFilesOnlyExistInLocalFolder, out List<string> obAStrFilesOnlyExistInPerforceFolder, out List<string> obAStrFilesExistInBothButNewerInLocalFolder, out List<string> obAStrFilesExistInBothButNewerInPerforceFolder, out List<string> obAStrFilesSameInBoth)
        {
            rageStatus obStatus;

            // Maps the depot folder to its local folder with p4 where, then compares the two
            // trees.
            string strLocalFolder = GetLocalPathFromPerforcePath(strPerforceFolder, out obStatus);

            // If the mapping fails, the caller gets five empty lists and no status, so a failed
            // lookup looks the same as an empty folder pair.
            if (!obStatus.Success())
            {
                obAStrFilesOnlyExistInLocalFolder = new List<string>();
                obAStrFilesOnlyExistInPerforceFolder = new List<string>();
                obAStrFilesExistInBothButNewerInLocalFolder = new List<string>();
                obAStrFilesExistInBothButNewerInPerforceFolder = new List<string>();
                obAStrFilesSameInBoth = new List<string>();

                return;
            }

            CompareFolders(strLocalFolder, strPerforceFolder, out obAStrFilesOnlyExistInLocalFolder, out obAStrFilesOnlyExistInPerforceFolder, out obAStrFilesExistInBothButNewerInLocalFolder, out obAStrFilesExistInBothButNewerInPerforceFolder, out obAStrFilesSameInBoth);
        }

        private static void CompareFolders(string strLocalFolder, string strPerforceFolder, out List<string> obAStrFilesOnlyExistInLocalFolder, out List<string> obAStrFilesOnlyExistInPerforceFolder, out List<string> obAStrFilesExistInBothButNewerInLocalFolder, out List<string> obAStrFilesExistInBothButNewerInPerforceFolder, out List<string> obAStrFilesSameInBoth)
        {
            // Adds the missing trailing "/" by calling itself, so the prefix-length arithmetic in
            // the comparison also strips the separator; at most two extra calls happen, one per
            // argument.
            if (!strLocalFolder.EndsWith("/"))
            {
                CompareFolders(strLocalFolder + "/", strPerforceFolder, out obAStrFilesOnlyExistInLocalFolder, out obAStrFilesOnlyExistInPerforceFolder, out obAStrFilesExistInBothButNewerInLocalFolder, out obAStrFilesExistInBothButNewerInPerforceFolder, out obAStrFilesSameInBoth);
                return;
            }

            if (!strPerforceFolder.EndsWith("/"))
            {
                CompareFolders(strLocalFolder, strPerforceFolder + "/", out obAStrFilesOnlyExistInLocalFolder, out obAStrFilesOnlyExistInPerforceFolder, out obAStrFilesExistInBothButNewerInLocalFolder, out obAStrFilesExistInBothButNewerInPerforceFolder, out obAStrFilesSameInBoth);
                return;
            }
            //Compare time of files and build a list of the files in different categories
            ragePerforce.CompareFolders_TimeBasedOnly(strLocalFolder, strPerforceFolder, out obAStrFilesOnlyExistInLocalFolder, out obAStrFilesOnlyExistInPerforceFolder, out obAStrFilesExistInBothButNewerInLocalFolder, out obAStrFilesExistInBothButNewerInPerforceFolder, out obAStrFilesSameInBoth);

            List<string> astrLocalPathsReportedByProcessedDiffOutput = new List<string>();
            List<string> astrStatusesReportedByProcessedDiffOutput = new List<string>();
            
            rageStatus locStatus;
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // -f diffs every file rather than only opened ones, -t includes non-text files, and
            // -sl prints one line per file: a status word (same, diff or missing), a space, then
            // the local path. The command runs with the local folder as working directory.
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "diff -f -t -sl \"" + strPerforceFolder + "\"...";
            obExecuteCommand.WorkingDirectory = strLocalFolder;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            //This actually gets a list of everything different, but is always slow.
            //It also reports files out of order ie: A,B,D,C.  So I always need to search the entire list later.
            obExecuteCommand.Execute(out locStatus);

            if (!locStatus.Success())
            {
                return; //No changes is being returned as a bad error code.
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            if (obLogLines.Count > 0)
            {
                foreach (string strLogLine in obLogLines)
                {
                    if (strLogLine == "")
                    {
                        continue;
                    }

                    int nSpacePos = strLogLine.IndexOf(' ');
                    // Example: with strLocalFolder "c:/soft/a/", the line "same c:\soft\a\x.txt"
                    // gives status "same" and relative path "x.txt"; only the folder's length is
                    // cut, so the case and slash style of the reported prefix do not matter. A
                    // line with no space makes IndexOf return -1 and the status Substring throw.
                    string strLocalPath = strLogLine.Substring(nSpacePos + 1);
                    string strStatus = strLogLine.Substring(0, nSpacePos);

                    astrLocalPathsReportedByProcessedDiffOutput.Add(strLocalPath.Substring(strLocalFolder.Length).Replace('\\', '/'));
                    astrStatusesReportedByProcessedDiffOutput.Add(strStatus);
                }
            }
            // Files the time comparison called newer locally, but whose content the diff reports
            // as "same", move to the same-in-both list; each file is checked case-insensitively
            // against every diff line, since the diff output is not in listing order.
            for (int nLocalFile = 0; nLocalFile < obAStrFilesExistInBothButNewerInLocalFolder.Count; nLocalFile++)
            {
				for (int nDiffFile = 0; nDiffFile < astrLocalPathsReportedByProcessedDiffOutput.Count; nDiffFile++)
				{
					if (obAStrFilesExistInBothButNewerInLocalFolder[nLocalFile].ToLower() == astrLocalPathsReportedByProcessedDiffOutput[nDiffFile].ToLower())
					{
						if (astrStatusesReportedByProcessedDiffOutput[nDiffFile] == "same")
						{
							System.Console.Write("" + obAStrFilesExistInBothButNewerInLocalFolder[nLocalFile] + " is more recent locally, but the file contents locally are identical to the version in Perforce, so ignoring");

                            obAStrFilesSameInBoth.Add(obAStrFilesExistInBothButNewerInLocalFolder[nLocalFile]);
                            obAStrFilesExistInBothButNewerInLocalFolder.RemoveAt(nLocalFile);

							// RemoveAt shifts the next entry into this index, so stepping back one
							// keeps it from being skipped.
							nLocalFile--;
							break;
						}
						// The first matching diff line decides; a status other than "same" leaves
						// the file where it is.
						break;
					}
				}
			}
            // The same reclassification for files that the times called newer in Perforce.
            for (int nLocalFile = 0; nLocalFile < obAStrFilesExistInBothButNewerInPerforceFolder.Count; nLocalFile++)
            {
                for (int nDiffFile = 0; nDiffFile < astrLocalPathsReportedByProcessedDiffOutput.Count; nDiffFile++)
                {
                    if (obAStrFilesExistInBothButNewerInPerforceFolder[nLocalFile].ToLower() == astrLocalPathsReportedByProcessedDiffOutput[nDiffFile].ToLower())
                    {
                        if (astrStatusesReportedByProcessedDiffOutput[nDiffFile] == "same")
                        {
                            System.Console.Write("" + obAStrFilesExistInBothButNewerInPerforceFolder[nLocalFile] + " is more recent in Perforce, but the file contents locally are identical to the version in Perforce, so ignoring");
                            
                            obAStrFilesSameInBoth.Add(obAStrFilesExistInBothButNewerInPerforceFolder[nLocalFile]);
                            obAStrFilesExistInBothButNewerInPerforceFolder.RemoveAt(nLocalFile);
                            
                            nLocalFile--;
                            break;
                        }
                        break;
                    }
                }
            }

            // Sort uses the default culture-aware comparer; after the early return on a failed
            // diff, the lists stay unsorted.
            obAStrFilesOnlyExistInLocalFolder.Sort();
            obAStrFilesOnlyExistInPerforceFolder.Sort();
            obAStrFilesExistInBothButNewerInLocalFolder.Sort();
            obAStrFilesExistInBothButNewerInPerforceFolder.Sort();
            obAStrFilesSameInBoth.Sort();
        }

        /// <summary>
        /// Compares a local folder to a Perforce folder based on the time of the file.  Based on Perforce's English output.
        /// </summary>
        /// <param name="localFolder"></param>
        /// <param name="perforceFolder"></param>
        /// <param name="filesOnlyExistInLocalFolder"></param>
        /// <param name="filesOnlyExistInPerforceFolder"></param>
        /// <param name="filesExistInBothButNewerInLocalFolder"></param>
        /// <param name="filesExistInBothButNewerInPerforceFolder"></param>
        /// <param name="filesSameInBoth"></param>
        public static void CompareFolders_TimeBasedOnly(string strLocalFolder, string strPerforceFolder, out List<string> obAStrFilesOnlyExistInLocalFolder, out List<string> obAStrFilesOnlyExistInPerforceFolder, out List<string> obAStrFilesExistInBothButNewerInLocalFolder, out List<string> obAStrFilesExistInBothButNewerInPerforceFolder, out List<string> obAStrFilesSameInBoth)
        {
            // Printed on every call, including each recursive trailing-slash call, whatever
            // EchoToConsole says.
            System.Console.WriteLine("CompareFolders_TimeBasedOnly(\"" + strLocalFolder + "\", \"" + strPerforceFolder + "\")");

            //By this point I better have files that end with slashes or this won't work

            if (!strLocalFolder.EndsWith("/"))
            {
                // Trailing slashes are added as in CompareFolders, so both prefixes can be
                // stripped by length.
                CompareFolders_TimeBasedOnly(strLocalFolder + "/", strPerforceFolder, out obAStrFilesOnlyExistInLocalFolder, out obAStrFilesOnlyExistInPerforceFolder, out obAStrFilesExistInBothButNewerInLocalFolder, out obAStrFilesExistInBothButNewerInPerforceFolder, out obAStrFilesSameInBoth);
                return;
            }

            if (!strPerforceFolder.EndsWith("/"))
            {
                CompareFolders_TimeBasedOnly(strLocalFolder, strPerforceFolder + "/", out obAStrFilesOnlyExistInLocalFolder, out obAStrFilesOnlyExistInPerforceFolder, out obAStrFilesExistInBothButNewerInLocalFolder, out obAStrFilesExistInBothButNewerInPerforceFolder, out obAStrFilesSameInBoth);
                return;
            }

            List<string> astrLocalFilesAndFolders = rageFileUtilities.GetFilesAsStringList(strLocalFolder, "*"); //after this function the folders' paths will have slashes and the files don't
            List<ragePerforceFile> obPerforceFilesAndFolders = GetFileList(strPerforceFolder); //may still contain backslashes that...I don't care about yet.

            // Every out list must be assigned before the early return below, as C# requires of out
            // parameters on every return path.
            obAStrFilesOnlyExistInLocalFolder = new List<string>();
            obAStrFilesOnlyExistInPerforceFolder = new List<string>();
            obAStrFilesExistInBothButNewerInLocalFolder = new List<string>();
            obAStrFilesExistInBothButNewerInPerforceFolder = new List<string>();
            obAStrFilesSameInBoth = new List<string>();

            // A failed depot listing leaves all the lists empty.
            if (obPerforceFilesAndFolders == null)
            {
                return;
            }

            //Fix backslashes
            for (int i = 0; i < astrLocalFilesAndFolders.Count; i++ )
            {
                // Local paths get forward slashes so they can be compared with depot paths.
                astrLocalFilesAndFolders[i] = astrLocalFilesAndFolders[i].Replace("\\", "/");
            }

            //Does it exist in both?
            foreach (string strLocalFile in astrLocalFilesAndFolders)
            {
                // The relative path drops the local folder's length, e.g. "c:/soft/a/b/x.txt"
                // under folder "c:/soft/a/" gives "b/x.txt"; the local casing is kept for the
                // output lists.
                string localPath = strLocalFile.Substring(strLocalFolder.Length, strLocalFile.Length - strLocalFolder.Length);
                string localPathLower = localPath.ToLower();

                bool bLocalPathMatchesPerforcePath = false;
                ragePerforceFile obPerforceFileMatch = null;

                // A linear scan per local file, so the comparison costs the local count times the
                // depot count; the first case-insensitive match wins.
                foreach (ragePerforceFile obPerforceFile in obPerforceFilesAndFolders)
                {
                    string strPerforcePath = obPerforceFile.DepotFile;
                    // DepotFile must start with strPerforceFolder, slash included, for this cut to
                    // leave the relative path.
                    string strPerforcePathRelativeToSearchFolder = strPerforcePath.Substring(strPerforceFolder.Length, strPerforcePath.Length - strPerforceFolder.Length).ToLower();

                    if (localPathLower == strPerforcePathRelativeToSearchFolder) //a match!
                    {
                        obPerforceFileMatch = obPerforceFile;
                        bLocalPathMatchesPerforcePath = true;
                        break;
                    }
                }

                if (bLocalPathMatchesPerforcePath)
                {
                    //Does this exist, and if so is it different, different other than the file is read only?
                    DateTime localFileTime = File.GetLastWriteTime(strLocalFile);

                    // GetLastWriteTime on the line above gives local time, which the next step
                    // converts to UTC so it compares with this UTC value.
                    DateTime perforceFileTime = obPerforceFileMatch.HeadModTime; //it's already been converted to UTC time
                    
                    DateTime localFileTimeUTC = localFileTime.ToUniversalTime();

                    // Positive means the local file is later. Example: local 10:00:05 UTC against
                    // head 10:00:00 UTC gives +5 seconds, newer locally; a gap of 0.4 seconds
                    // either way counts as the same.
                    TimeSpan obTimeDifference = localFileTimeUTC - perforceFileTime;

                    // The whole difference counts: under a second either way is "same", so a
                    // difference of exactly two minutes lands in "newer locally".
                    if (obTimeDifference.TotalSeconds < 1 && obTimeDifference.TotalSeconds > -1)
                    {
                        obAStrFilesSameInBoth.Add(localPath);
                    }
                    else if (obTimeDifference.TotalSeconds > 0)
                    {
                        obAStrFilesExistInBothButNewerInLocalFolder.Add(localPath);
                    }
                    else if (obTimeDifference.TotalSeconds < 0)
                    {
                        obAStrFilesExistInBothButNewerInPerforceFolder.Add(localPath);
                    }
                }
                else
                {
                    obAStrFilesOnlyExistInLocalFolder.Add(localPath);
                }
            }

            //Loop through Perforce again to catch those that exist in Perforce only
            foreach (ragePerforceFile obPerforceFile in obPerforceFilesAndFolders)
            {
                // The second pass finds depot files with no local counterpart; their relative path
                // keeps the depot casing.
                string strPerforcePath = obPerforceFile.DepotFile;
                string strPerforcePathRelativeToSearchFolder = strPerforcePath.Substring(strPerforceFolder.Length, strPerforcePath.Length - strPerforceFolder.Length);
                string strPerforcePathRelativeToSearchFolderLower = strPerforcePathRelativeToSearchFolder.ToLower();

                bool bPerforcePathMatchesALocalPath = false;

                foreach (string strLocalFile in astrLocalFilesAndFolders)
                {
                    string strLocalPathRelativeToSearchFolderLower = strLocalFile.Substring(strLocalFolder.Length, strLocalFile.Length - strLocalFolder.Length).ToLower();

                    // Case-insensitive, so "A.txt" locally and "a.txt" in the depot count as one
                    // file.
                    if (strPerforcePathRelativeToSearchFolderLower == strLocalPathRelativeToSearchFolderLower) //a match!
                    {
                        bPerforcePathMatchesALocalPath = true;
                        break;
                    }
                }

                if (!bPerforcePathMatchesALocalPath)
                {
                    obAStrFilesOnlyExistInPerforceFolder.Add(strPerforcePathRelativeToSearchFolder);
                }
            }
        }

        /// <summary>
        /// Checks out the specified file.  If the file does not exist it creates a new changelist and files this checkout under
        /// the new changelist.  If the file already exists it files the file under the existing changelist.
        /// </summary>
        /// <param name="strPerforceFileName">The file to Perforce check out.</param>
        /// <param name="strDescription">The changelist description to use.</param>
        public static void CheckOutFile(string filePath, string description, out rageStatus obStatus)
        {
            //make sure we have an input file
            if (String.IsNullOrEmpty(filePath))
            {
                // An empty or null path returns an error status without running p4.
                obStatus = new rageStatus("File path is not specified!");
                return;
            }

            //make sure we have an description
            if (m_currentChangelist == null && description == null)
            {
                // The default description matters only when a new changelist will be created; with
                // an existing changelist the description is not used.
                description = "new unnamed changelist";
            }

            //convert file name into a P4-compatible form
            filePath = CleanFilenameOfWildcards(filePath);

            // Without a pending changelist, the file is opened in the default changelist and
            // CreateChangelist moves it into a new numbered one, which becomes
            // m_currentChangelist; otherwise it is opened straight into that changelist with edit
            // -c. Either way the escaped path is recorded in the changelist's Files for
            // SubmitChangelist.
            if (m_currentChangelist == null)
            {
                rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
                obExecuteCommand.Command = ragePerforce.m_perforceCommand;
                obExecuteCommand.Arguments = CommonPerforceOptions + "edit  \"" + filePath + "\"";
                obExecuteCommand.LogToHtmlFile = false;
                obExecuteCommand.RemoveLog = true;
                obExecuteCommand.UseBusySpinner = false;
                obExecuteCommand.EchoToConsole = EchoToConsole;
                if (EchoToConsole)
                {
                    Console.WriteLine(obExecuteCommand.GetDosCommand());
                }

                obExecuteCommand.Execute(out obStatus);

                //Since there is no current changelist I will generate a new one out of all of the current default files.
                CreateChangelist(filePath, description, out obStatus);
                if (!obStatus.Success())
                {
                    return;
                }

                //Add the new file to my changelist
                m_currentChangelist.AddFile(filePath);

                return;
            }

            rageExecuteCommand oExecuteCommand = new rageExecuteCommand();
            oExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // Example: changelist 4321 and "c:/a/x.txt" give edit -c 4321 "c:/a/x.txt".
            oExecuteCommand.Arguments = CommonPerforceOptions + "edit -c " + m_currentChangelist.Number + " \"" + filePath + "\"";
            oExecuteCommand.LogToHtmlFile = false;
            oExecuteCommand.RemoveLog = true;
            oExecuteCommand.UseBusySpinner = false;
            oExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(oExecuteCommand.GetDosCommand());
            }

           oExecuteCommand.Execute(out obStatus);

            //Add the new file to my changelist
           if (!obStatus.Success())
           {
               return;
           }
           // The file is recorded only when the edit succeeds.
           m_currentChangelist.AddFile(filePath);
        }

        /// <summary>
        /// Creates a new changelist with the specified file and description.
        /// </summary>
        /// <param name="strPerforceFileName">The file with which to create the new perforce changelist.</param>
        /// <param name="strDescription">The changelist description.</param>
        public static void CreateChangelist(string filePath, string description, out rageStatus obStatus)
        {
            // Writes a change form with Change new, this workspace and user, the description and
            // one file, pipes it to "p4 change -i", and on success stores the new number from the
            // output in m_currentChangelist. The file must already be open in the default
            // changelist, since the Files field takes files only from there.
            string strCompleteChangelistDescriptionFileName = Environment.GetEnvironmentVariable("TEMP") + "/CompleteChangelistescription_" + rageFileUtilities.GenerateTimeBasedFilename() + ".txt";
            StreamWriter objWriter = File.CreateText(strCompleteChangelistDescriptionFileName);

            objWriter.WriteLine("# A Perforce Change Specification.");
            objWriter.WriteLine("#");
            objWriter.WriteLine("#  Change:      The change number. 'new' on a new changelist.  Read-only.");
            objWriter.WriteLine("#  Date:        The date this specification was last modified.  Read-only.");
            objWriter.WriteLine("#  Client:      The client on which the changelist was created.  Read-only.");
            objWriter.WriteLine("#  User:        The user who created the changelist. Read-only.");
            objWriter.WriteLine("#  Status:      Either 'pending' or 'submitted'. Read-only.");
            objWriter.WriteLine("#  Description: Comments about the changelist.  Required.");
            objWriter.WriteLine("#  Jobs:        What opened jobs are to be closed by this changelist.");
            objWriter.WriteLine("#               You may delete jobs from this list.  (New changelists only.)");
            objWriter.WriteLine("#  Files:       What opened files from the default changelist are to be added");
            objWriter.WriteLine("#               to this changelist.  You may delete files from this list.");
            objWriter.WriteLine("#               (New changelists only.)");
            objWriter.WriteLine("");
            objWriter.WriteLine("Change:\tnew");
            objWriter.WriteLine("");
            // Client falls back to the COMPUTERNAME variable when no workspace name has been set.
            objWriter.WriteLine("Client:\t" + (!string.IsNullOrEmpty(WorkspaceName) ? WorkspaceName : Environment.GetEnvironmentVariable("COMPUTERNAME")));
            objWriter.WriteLine("");
            // User falls back to the USERNAME variable.
            objWriter.WriteLine("User:\t" + (!string.IsNullOrEmpty(UserName) ? UserName : Environment.GetEnvironmentVariable("USERNAME")));
            objWriter.WriteLine("");
            objWriter.WriteLine("Status:\tnew");
            objWriter.WriteLine("");
            objWriter.WriteLine("Description:");
            // The description is written as one tab-indented line.
            objWriter.WriteLine("\t" + description);
            objWriter.WriteLine("");
            objWriter.WriteLine("Files:");
            // The "#" starts a comment in the form, so only the path is taken as the file.
            objWriter.WriteLine("\t" + filePath + "\t#\tedit");
            objWriter.Close();

            //Create and setup our batch file to change the perforce workspace
            string strBatchfileName = Environment.GetEnvironmentVariable("TEMP") + "/CompleteSubmitCreatingBatFile_" + rageFileUtilities.GenerateTimeBasedFilename() + ".bat";
            StreamWriter objSWBatchFile;

            objSWBatchFile = File.CreateText(strBatchfileName);

            // The same type-pipe pattern as workspace creation, here into "p4 change -i".
            objSWBatchFile.WriteLine("type \"" + strCompleteChangelistDescriptionFileName.Replace("/", "\\") + "\" | p4 "+ CommonPerforceOptions + " change -i");
            objSWBatchFile.Close();

            //execute that file now
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = strBatchfileName;

            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return;
            }

            // The temp files are deleted only after a successful run; on failure they remain in
            // TEMP.
            File.Delete(strCompleteChangelistDescriptionFileName);
            File.Delete(strBatchfileName);


            //Should parse this line for the changelist number
            List<string> Results = obExecuteCommand.GetLogAsArray();
            // Parsing needs at least two log lines; every line starting with "Change" is tried, so
            // the last one with a number sets m_currentChangelist. Example: "Change 4321 created."
            // gives changelist 4321.
            if (Results.Count > 1)
            {
                foreach (string sResult in Results)
                {
                    if (!string.IsNullOrEmpty(sResult) && sResult.StartsWith("Change"))
                    {
                        string[] Parsed = sResult.Split(" ".ToCharArray());
                        if (Parsed.Length >= 2)
                        {
                            string changeNum = Parsed[1];
                            int changeNumInt;

                            if (int.TryParse(changeNum, out changeNumInt))
                            {
                                m_currentChangelist = new ragePerforce.Changelist(changeNumInt);
                            }
                            else
                            {
                                // A Change line whose second word is not a number sets an error
                                // status, although an earlier line may already have set the
                                // changelist.
                                obStatus = new rageStatus("Unable to properly parse the p4 changes command!");
                            }
                        }
                    }
                }
            }
        }       

        /// <summary>
        /// Syncs the specified file. Specified files must contain the prefix with either an extension, * or .../
        /// </summary>
        /// <param name="strLocalFilePathAndFileName">The local name of the file to sync.</param>
        public static void SyncFile(string strLocalFilePathAndFileName, out rageStatus obStatus)
        {
            // Escapes the name, then runs p4 sync from the file's folder with only the bare file
            // name, so p4 resolves it through the workspace mapping of that folder.
            strLocalFilePathAndFileName = CleanFilenameOfWildcards(strLocalFilePathAndFileName);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.WorkingDirectory = rageFileUtilities.GetLocationFromPath(strLocalFilePathAndFileName);
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "sync \"" + rageFileUtilities.GetFilenameFromFilePath(strLocalFilePathAndFileName) + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Runs "p4 sync -n", which only previews; any output line containing " updating " means a
        /// newer revision would be fetched, so the answer is false. A failed run also gives false,
        /// with the failure in obStatus; all other output gives true.
        /// </summary>
        public static bool IsLocalFileLatestVersion(string strLocalFilePathAndFileName, out rageStatus obStatus)
        {
            strLocalFilePathAndFileName = CleanFilenameOfWildcards(strLocalFilePathAndFileName);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.WorkingDirectory = rageFileUtilities.GetLocationFromPath(strLocalFilePathAndFileName);
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "sync -n \"" + rageFileUtilities.GetFilenameFromFilePath(strLocalFilePathAndFileName) + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return false;
            }

            List<string> Results = obExecuteCommand.GetLogAsArray();

            foreach (string sResult in Results)
            {
                if (sResult.Contains(" updating "))
                {
                    return false;
                }
            }

            return true;
            }
            
        /// <summary>
        /// Checks out the specified folder and any subfolders.  If there are no changes pending verify this works on perforce.
        /// </summary>
        /// <param name="strPerforceFolderPath">The perforce directory from which to begin checking out all files and subfolders</param>
        public static void CheckOutFolder(string strPerforceFolderPath, out rageStatus obStatus)
        {
            // Normalizes the path to end in "/...": "//depot/a" becomes "//depot/a/" and then
            // "//depot/a/..." through two recursive calls, and "//depot/a/" takes one. The edit
            // opens files in the default changelist and is not recorded in m_currentChangelist.
            if (!strPerforceFolderPath.EndsWith("/..."))
            {
                if (strPerforceFolderPath.EndsWith("/"))
                {
                    ragePerforce.CheckOutFolder(strPerforceFolderPath + "...", out obStatus);
                    return;
                }
                else
                {
                    ragePerforce.CheckOutFolder(strPerforceFolderPath + "/", out obStatus);
                    return;
                }
            }

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "edit \"" + strPerforceFolderPath + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Sync the specified perforce folder and all subfolders
        /// </summary>
        /// <param name="strPerforceFolderPath"></param>
        public static void SyncFolder(string strPerforceFolderPath, out rageStatus obStatus)
        {
            // The same "/..." normalization as CheckOutFolder, then syncs the whole tree to head.
            if (!strPerforceFolderPath.EndsWith("/..."))
            {
                if (strPerforceFolderPath.EndsWith("/"))
                {
                    ragePerforce.SyncFolder(strPerforceFolderPath + "...", out obStatus);
                    return;
                }
                else
                {
                    ragePerforce.SyncFolder(strPerforceFolderPath + "/", out obStatus);
                    return;
                }
            }

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "sync \"" + strPerforceFolderPath + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Reverts the specified folder if it is unchanged.  If there are no changed pending, verify this works on perforce.
        /// </summary>
        /// <param name="strPerforceFolderPath">The perforce directory from which to begin reverting all files and subfolders</param>
        public static void RevertUnchangedFolder(string strPerforceFolderPath, out rageStatus obStatus)
        {
            // The same normalization; revert -a reverts only opened files whose content is
            // unchanged.
            if (!strPerforceFolderPath.EndsWith("/..."))
            {
                if (strPerforceFolderPath.EndsWith("/"))
                {
                    ragePerforce.RevertUnchangedFolder(strPerforceFolderPath + "...", out obStatus);
                    return;
                }
                else
                {
                    ragePerforce.RevertUnchangedFolder(strPerforceFolderPath + "/", out obStatus);
                    return;
                }
            }

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "revert -a \"" + strPerforceFolderPath + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Reverts the specified folder including changed pending, verify this works on perforce.
        /// </summary>
        /// <param name="strPerforceFolderPath">The perforce directory from which to begin reverting all files and subfolders</param>
        public static void RevertFolder(string strPerforceFolderPath, out rageStatus obStatus)
        {
            // The same normalization; a plain revert discards edits in every opened file under the
            // folder.
            if (!strPerforceFolderPath.EndsWith("/..."))
            {
                if (strPerforceFolderPath.EndsWith("/"))
                {
                    ragePerforce.RevertFolder(strPerforceFolderPath + "...", out obStatus);
                    return;
                }
                else
                {
                    ragePerforce.RevertFolder(strPerforceFolderPath + "/", out obStatus);
                    return;
                }
            }

            

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "revert \"" + strPerforceFolderPath + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Reverts the specified file.
        /// </summary>
        /// <param name="stcPerforceFileName">The perforce file to revert.</param>
        public static void RevertFile(string stcPerforceFileName, bool onlyIfUnchanged, out rageStatus obStatus)
        {
            // onlyIfUnchanged adds -a, so edited files stay open; the extra spaces in the
            // arguments are harmless.
            stcPerforceFileName = CleanFilenameOfWildcards(stcPerforceFileName);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "revert ";
            if (onlyIfUnchanged)
            {
                obExecuteCommand.Arguments += " -a ";
            }
            obExecuteCommand.Arguments = obExecuteCommand.Arguments + "\"" + stcPerforceFileName + "\"";
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Adds the specified file to Perforce.
        /// </summary>
        /// <param name="stcPerforceFileName">The perforce file to revert.</param>
        public static void AddFile(string strLocalFilePathAndFileName, bool bStoreLatestOnly, out rageStatus obStatus)
        {
            //Temporary fix so that these binary libs deleted out of perforce don't give "No such file(s)."
            if (strLocalFilePathAndFileName.EndsWith(".exp") || strLocalFilePathAndFileName.EndsWith(".ilk") || strLocalFilePathAndFileName.EndsWith(".lib"))
            {
                // These extensions return success without calling p4; the check is case-sensitive,
                // so ".LIB" is still added.
                obStatus = new rageStatus();
                return;
            }

            bool bFilenameHasWildcard = strLocalFilePathAndFileName.IndexOfAny("@#%*".ToCharArray()) != -1;	// NOTE: if p4 filename support ever extends beyond these characters, then we'll need to update this too

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // -f is added when the name contains a Perforce wildcard character so p4 accepts it,
            // and -t "+S" stores only the head revision when bStoreLatestOnly is set. Unlike most
            // methods, the name is not escaped first; p4 runs from the file's folder with the bare
            // name, e.g. "c:/a/x.txt" runs add "x.txt" in "c:/a". The file lands in the default
            // changelist.
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "add " + (bFilenameHasWildcard ? "-f " : "") + (bStoreLatestOnly ? "-t \"+S\" " : "") + "\"" + rageFileUtilities.GetFilenameFromFilePath(strLocalFilePathAndFileName) + "\"";
            obExecuteCommand.WorkingDirectory = rageFileUtilities.GetLocationFromPath(strLocalFilePathAndFileName);
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Adds the specified folder to Perforce and all files and folders in it.
        /// </summary>
        /// <param name="stcPerforceFileName">The perforce file to revert.</param>
        public static void AddAllFilesInFolder(string strLocalFolderPath, bool bStoreLatestOnly, out rageStatus obStatus)
        {
            // Starts from success, so a missing folder returns success having added nothing. One
            // trailing "/" is removed per recursive call; a trailing backslash is not.
            obStatus = new rageStatus();
            if (strLocalFolderPath.EndsWith("/"))
            {
                ragePerforce.AddAllFilesInFolder(strLocalFolderPath.Substring(0, strLocalFolderPath.Length-1), bStoreLatestOnly, out obStatus);
            }
            else
            {
                if (Directory.Exists(strLocalFolderPath))
                {
                    foreach (string strFileName in Directory.GetFiles(strLocalFolderPath))
                    {
                        // Files are added before subfolders are descended; the first failing file
                        // stops the whole walk and its status is returned.
                        AddFile(strFileName, bStoreLatestOnly, out obStatus);
                        if (!obStatus.Success())
                        {
                            return;
                        }
                    }

                    foreach (string strFolderName in Directory.GetDirectories(strLocalFolderPath))
                    {
                        // A failing subfolder stops the remaining ones, and its status is what the
                        // caller sees.
                        AddAllFilesInFolder(strFolderName, bStoreLatestOnly, out obStatus);
                        if (!obStatus.Success())
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Escapes the name and opens the file for delete from its own folder with the bare file
        /// name, like AddFile; the delete goes into the default changelist.
        /// </summary>
        public static void DeleteFile(string strLocalFilePathAndFileName, out rageStatus obStatus)
        {
            strLocalFilePathAndFileName = CleanFilenameOfWildcards(strLocalFilePathAndFileName);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + "delete \"" + rageFileUtilities.GetFilenameFromFilePath(strLocalFilePathAndFileName) + "\"";
            obExecuteCommand.WorkingDirectory = rageFileUtilities.GetLocationFromPath(strLocalFilePathAndFileName);
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
            }
        }

        /// <summary>
        /// Submits a pending changelist if one has been created by this class.
        /// </summary>
        /// <param name="abRevertUnchangedFiles">Whether or not to revert unchanged files.</param>
        /// <param name="strDescription">The new description of this changelist.  If you pass in the empty string
        /// it does not change the description.
        /// </param>
        public static void SubmitChangelist(bool revertUnchangedFiles, string description, out rageStatus obStatus)
        {
            // With no changelist, or none of its files recorded, there is nothing to submit and
            // the call counts as success.
            if (m_currentChangelist == null || m_currentChangelist.Files.Count == 0)
            {
                obStatus = new rageStatus();
                return;
            }

            // Each recorded file is resolved with -ay, accepting the workspace's version, since
            // submit refuses files that still need resolving; the first failure forgets the
            // changelist without deleting it on the server.
            foreach (string file in m_currentChangelist.Files)
            {
                rageExecuteCommand obExecuteResolveCommand = new rageExecuteCommand();
                obExecuteResolveCommand.Command = ragePerforce.m_perforceCommand;
                obExecuteResolveCommand.Arguments = ragePerforce.CommonPerforceOptions + " resolve -ay \"" + file + "\"";
                obExecuteResolveCommand.UpdateLogAfterEverySoManyLines = 500;
                obExecuteResolveCommand.LogToHtmlFile = false;
                obExecuteResolveCommand.RemoveLog = true;
                obExecuteResolveCommand.UseBusySpinner = false;
                obExecuteResolveCommand.EchoToConsole = EchoToConsole;
                if (EchoToConsole)
                {
                    Console.WriteLine(obExecuteResolveCommand.GetDosCommand());
                }

                obExecuteResolveCommand.Execute(out obStatus);

                if (!obStatus.Success())
                {
                    m_currentChangelist = null;
                    return;
                }
            }

            if (revertUnchangedFiles)
            {

                rageExecuteCommand obExecuteUnchangedFilesRevertCommand = new rageExecuteCommand();
                obExecuteUnchangedFilesRevertCommand.Command = ragePerforce.m_perforceCommand;
                // With revertUnchangedFiles, revert -a -c reverts the changelist's opened files
                // whose content is unchanged; a failure here also forgets the changelist.
                obExecuteUnchangedFilesRevertCommand.Arguments = ragePerforce.CommonPerforceOptions + " revert -a -c " + m_currentChangelist.Number + "";
                obExecuteUnchangedFilesRevertCommand.UpdateLogAfterEverySoManyLines = 500;
                obExecuteUnchangedFilesRevertCommand.LogToHtmlFile = false;
                obExecuteUnchangedFilesRevertCommand.RemoveLog = true;
                obExecuteUnchangedFilesRevertCommand.UseBusySpinner = false;
                obExecuteUnchangedFilesRevertCommand.EchoToConsole = EchoToConsole;
                if (EchoToConsole)
                {
                    Console.WriteLine(obExecuteUnchangedFilesRevertCommand.GetDosCommand());
                }

                obExecuteUnchangedFilesRevertCommand.Execute(out obStatus);

                if (!obStatus.Success())
                {
                    m_currentChangelist = null;
                    return;
                }
            }
            

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + " submit -c " + m_currentChangelist.Number;
            if (!string.IsNullOrEmpty(description))
            {
                // Double quotes in the description are escaped for the command line: say "hi"
                // becomes -d "say \"hi\"". Without a description, p4 keeps the one the changelist
                // already has.
                obExecuteCommand.Arguments = obExecuteCommand.Arguments + " -d \"" + description.Replace("\"", "\\\"") + "\"";
            }

            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                // On submit failure the pending changelist is deleted and forgotten; the caller
                // receives the submit's failure status, because DeleteChangelist's parameter is
                // neither out nor ref, so its result does not come back.
                DeleteChangelist(obStatus);
                return;
            }

            // Success clears the changelist, so the next CheckOutFile starts a new one.
            m_currentChangelist = null;
        }

        /// <summary>
        /// Deletes a pending changelist if one has been created by this class.
        /// </summary>
        public static void DeleteChangelist(rageStatus obStatus)
        {
            // With no changelist the method returns at once; otherwise it runs "p4 change -d
            // <number>" and forgets the changelist whether or not the delete worked. Its parameter
            // is a plain value parameter, so the status assigned to it stays inside this method.
            if (m_currentChangelist == null)
            {
                obStatus = new rageStatus();
                return;
            }

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions  + " change -d " + m_currentChangelist.Number;
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                m_currentChangelist = null;
                return;
            }

            m_currentChangelist = null;
        }      

        /// <summary>
        /// Returns a list of pending change lists for the client machine.
        /// </summary>
        /// <param name="strClient">The client for which we want to check the pending change lists.</param>
        /// <returns>
        /// A list of pending change lists.
        /// </returns>
        public static string[] GetMyPendingChangeLists(out rageStatus obStatus)
        {
            // The client name is the lowercased COMPUTERNAME variable, not WorkspaceName.
            return ragePerforce.GetPendingChangeLists(Environment.GetEnvironmentVariable("COMPUTERNAME").ToLower(), out obStatus);
        }

        /// <summary>
        /// Returns a list of pending change lists for the specified client machine.
        /// </summary>
        /// <param name="strClient">The client for which we want to check the pending change lists.</param>
        /// <returns>
        /// A list of pending change lists.
        /// </returns>
        public static string[] GetPendingChangeLists(string strClient, out rageStatus obStatus)
        {
            // Runs "p4 changes -s pending -c <client>" and returns the second word of each
            // non-empty line, the changelist number in a line such as "Change 4321 on ...". A
            // failed run returns an empty array with the failure in obStatus.
            List<string> obChangeLists = new List<string>();


            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + " changes -s pending -c  " + strClient;
            obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return obChangeLists.ToArray();
            }


            //Should parse this line for the changelist number
            List<string> Results = obExecuteCommand.GetLogAsArray();
            if (Results.Count > 0)
            {
                foreach (string sResult in Results)
                {
                    if (sResult != "")
                    {
                        string[] Parsed = sResult.Split(" ".ToCharArray());
                        if (Parsed.Length > 1)
                        {
                            obChangeLists.Add(Parsed[1]);
                        }
                    }
                }
            }

            return obChangeLists.ToArray();
        }

        /// <summary>
        /// Deletes empty pending change lists for the current client.
        /// </summary>
        public static void DeleteEmptyPendingChangeLists(out rageStatus obStatus)
        {
            // Tries to delete every pending changelist of this machine's client and relies on p4
            // to refuse the ones that still hold files.
            string[] astrChangelists = ragePerforce.GetMyPendingChangeLists(out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            // Changelists are deleted in order; one Perforce refuses to delete (it holds files) is
            // left and the rest go on, the status of the first refusal being returned.
            rageStatus obRefused = null;
            foreach (string strChangelist in astrChangelists)
            {
                rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
                obExecuteCommand.Command = ragePerforce.m_perforceCommand;
                obExecuteCommand.Arguments = ragePerforce.CommonPerforceOptions + " change -d " + strChangelist;
                obExecuteCommand.UpdateLogAfterEverySoManyLines = 500;
                obExecuteCommand.LogToHtmlFile = false;
                obExecuteCommand.RemoveLog = true;
                obExecuteCommand.UseBusySpinner = false;
                obExecuteCommand.EchoToConsole = EchoToConsole;
                if (EchoToConsole)
                {
                    Console.WriteLine(obExecuteCommand.GetDosCommand());
                }

                obExecuteCommand.Execute(out obStatus);

                if (!obStatus.Success() && obRefused == null)
                {
                    obRefused = obStatus;
                }

            }
            // With no refusal the status is the last delete's, or the listing's success when there
            // were no changelists.
            obStatus = obRefused ?? obStatus;
        }

        /// <summary>
        /// Gets the workspaces for the current user on the current host
        /// </summary>
        /// <returns>A list of the current users workspaces on the current hosts</returns>
        public static string[] GetWorkspacesForCurrentUserOnCurrentHost()
        {
            // Names only, taken from the full clientspecs fetched for the USERNAME and
            // COMPUTERNAME variables.
            ragePerforceClientspec[] Clientspecs = GetClientspecsForCurrentUserOnCurrentHost();
            List<string> Result = new List<string>();

            foreach(ragePerforceClientspec Clientspec in Clientspecs)
            {
                Result.Add(Clientspec.Client);
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Gets the workspaces for the current user on the specified host
        /// </summary>
        /// <returns>A list of the current users workspaces on the specified hosts</returns>
        public static string[] GetWorkspacesForAUsersOnAHost(string strUserName, string strHost)
        {
            // Names only, from GetClientspecsForAUsersOnAHost.
            ragePerforceClientspec[] Clientspecs = GetClientspecsForAUsersOnAHost(strUserName, strHost);
            List<string> Result = new List<string>();

            foreach(ragePerforceClientspec Clientspec in Clientspecs)
            {
                Result.Add(Clientspec.Client);
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Names only, querying the given server port.
        /// </summary>
        public static string[] GetWorkspacesForAUsersOnAHostAndPort(string strUserName, string strHost, string strPort)
        {
            ragePerforceClientspec[] Clientspecs = GetClientspecsForAUsersOnAHostAndPort(strUserName, strHost, strPort);
            List<string> Result = new List<string>();

            foreach(ragePerforceClientspec Clientspec in Clientspecs)
            {
                Result.Add(Clientspec.Client);
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Gets the userspecs for the current user on the current host
        /// </summary>
        /// <returns>A list of the current users userspecs on the current hosts</returns>
        public static ragePerforceClientspec[] GetClientspecsForCurrentUserOnCurrentHost()
        {
            // Uses the environment variables, not the UserName property.
            return GetClientspecsForAUsersOnAHost(Environment.GetEnvironmentVariable("USERNAME"), Environment.GetEnvironmentVariable("COMPUTERNAME"));
        }

        /// <summary>
        /// Gets the userspecs for the current user on the specified host
        /// </summary>
        /// <returns>A list of the current users userspecs on the specified hosts</returns>
        public static ragePerforceClientspec[] GetClientspecsForAUsersOnAHost(string strUserName, string strHost)
        {
            // An empty port leaves out -p, so p4's own port setting applies.
            return GetClientspecsForAUsersOnAHostAndPort(strUserName, strHost, string.Empty);
        }

        /// <summary>
        /// Lists all workspaces with "p4 workspaces" (only -p from strPort, no other common
        /// option), keeps lines that mention the user or host as a substring, then fetches each
        /// candidate's full spec and keeps it only if both Owner and Host equal the requested ones,
        /// ignoring case. Each candidate costs one more p4 call; a failed listing returns an empty
        /// array.
        /// </summary>
        public static ragePerforceClientspec[] GetClientspecsForAUsersOnAHostAndPort(string strUserName, string strHost, string strPort)
        {
            strUserName = strUserName.ToLower();
            strHost = strHost.ToLower();

            List<ragePerforceClientspec> Result = new List<ragePerforceClientspec>();


            rageStatus obStatus;
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            if (!string.IsNullOrEmpty(strPort))
            {
                obExecuteCommand.Arguments = "-p " + strPort + " workspaces";
            }
            else
            {
                obExecuteCommand.Arguments = "workspaces";
            }
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return Result.ToArray();
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            if (obLogLines.Count > 0)
            {
                foreach (string strLogLine in obLogLines)
                {
                    if (strLogLine.ToLower().Contains(strUserName) || strLogLine.ToLower().Contains(strHost))
                    {
                        string[] Parts = strLogLine.Split(new char[] { ' ' });

                        // The second space-separated word of a line such as "Client pc1 ..." is
                        // the workspace name.
                        string ClientName = Parts[1];

                        // check that it really is a match
                        ragePerforceClientspec tempSpec = GetClientspec(ClientName, strPort);
                        // The substring filter above also passes workspaces whose other text
                        // merely mentions the user or host; this exact comparison removes them,
                        // and a null spec means the fetch failed.
                        if (tempSpec != null && tempSpec.Owner.ToLower() == strUserName && tempSpec.Host.ToLower() == strHost)
                        {
                            Result.Add(tempSpec);
                        }
                    }
                }
            }

            return Result.ToArray();
        }

        /// <summary>
        /// Runs "p4 workspace -o &lt;name&gt;" to print the spec form and parses it; the result
        /// records strPort so callers know which server it came from. Returns null if p4 fails or
        /// prints nothing, and does not use CommonPerforceOptions.
        /// </summary>
        public static ragePerforceClientspec GetClientspec(string strWorkspaceName, string strPort)
        {
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            if (!string.IsNullOrEmpty(strPort))
            {
                obExecuteCommand.Arguments = "-p " + strPort + " workspace -o " + strWorkspaceName;
            }
            else
            {
                obExecuteCommand.Arguments = "workspace -o " + strWorkspaceName;
            }
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            rageStatus obStatus;
            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return null;
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();            
            if (obLogLines.Count > 0)
            {
                ragePerforceClientspec oNewWorkspaceInfo = ParseClientspec(obLogLines);
                oNewWorkspaceInfo.Port = strPort;
                return oNewWorkspaceInfo;
            }
            else
            {
                return null;
            }
        }

        private static ragePerforceClientspec ParseClientspec(List<string> lines)
        {
            // Reads a spec form line by line: comment lines are skipped, "Field:\tvalue" lines
            // take the text after the last tab, and Description, AltRoots and View open a block
            // whose tab-indented lines follow until an empty line closes it.
            ragePerforceClientspec clientspec = new ragePerforceClientspec();

            //Various field parsing states
            bool Description = false;
            bool AltRoots = false;
            bool View = false;

            foreach (string line in lines)
            {
                //Ignore comment lines
                if (line.StartsWith("#"))
                    continue;

                //Convert empty lines into states lines
                if (line == string.Empty)
                {
                    // An empty line closes whichever block is open; the blank lines between
                    // ordinary fields change nothing.
                    if (Description)
                    {
                        Description = false;
                    }
                    else if (AltRoots)
                    {
                        AltRoots = false;                        
                    }
                    else if (View)
                    {
                        View = false;
                    }
                }
                else if (line.StartsWith("Client"))
                {
                    // The branches are tested in order and match with StartsWith, so a field line
                    // must begin with its exact name; "Client:\tpc1" gives Client "pc1".
                    clientspec.Client = line.Substring(line.LastIndexOf('\t') + 1);
                }
                else if (line.StartsWith("Update"))
                {
                    // DateTime.Parse uses the current culture and throws if the text does not
                    // parse.
                    clientspec.Update = DateTime.Parse(line.Substring(line.LastIndexOf('\t') + 1));
                }
                else if (line.StartsWith("Access"))
                {
                    clientspec.Access = DateTime.Parse(line.Substring(line.LastIndexOf('\t') + 1));
                }
                else if (line.StartsWith("Owner"))
                {
                    clientspec.Owner = line.Substring(line.LastIndexOf('\t') + 1);
                }
                else if (line.StartsWith("Host"))
                {
                    clientspec.Host = line.Substring(line.LastIndexOf('\t') + 1);
                }
                else if (line.StartsWith("Description"))
                {
                    Description = true;
                }
                else if (line.StartsWith("Root"))
                {
                    clientspec.Root = line.Substring(line.LastIndexOf('\t') + 1);
                    // A Root of "null", in any case, becomes a null Root, which later makes view
                    // paths relative to the workspace.
                    if (String.Compare(clientspec.Root, "null", true) == 0)
                    {
                        // default
                        clientspec.Root = null;
                    }
                }
                else if (line.StartsWith("AltRoots"))
                {
                    AltRoots = true;
                }
                else if (line.StartsWith("Options"))
                {
                    string options = line.Substring(line.LastIndexOf('\t') + 1).Trim();
                    // Split with an empty separator array splits on whitespace. Words in their
                    // "no" form and "unlocked" match no case, so those flags keep their false
                    // default: "allwrite noclobber compress unlocked nomodtime normdir" sets only
                    // AllWriteOption and CompressOption.
                    string[] optionWords = options.Split(new char[0]);
                    foreach (string optionWord in optionWords)
                    {
                        switch (optionWord)
                        {
                            case "allwrite":
                                {
                                    clientspec.AllWriteOption = true;
                                    break;
                                }
                            case "clobber":
                                {
                                    clientspec.ClobberOption = true;
                                    break;
                                }
                            case "compress":
                                {
                                    clientspec.CompressOption = true;
                                    break;
                                }
                            case "locked":
                                {
                                    clientspec.LockedOption = true;
                                    break;
                                }
                            case "modtime":
                                {
                                    clientspec.ModTimeOption = true;
                                    break;
                                }
                            case "rmdir":
                                {
                                    clientspec.RmDirOption = true;
                                    break;
                                }
                        }
                    }
                }
                else if (line.StartsWith("LineEnd"))
                {
                    string lend = line.Substring(line.LastIndexOf('\t') + 1).Trim();
                    // Parsed ignoring case, so "local" gives Local; an unknown value throws.
                    clientspec.LineEnd = (ragePerforceClientspec.LineEndType)Enum.Parse(typeof(ragePerforceClientspec.LineEndType), (lend), true);
                }
                else if (line.StartsWith("View"))
                {
                    View = true;
                }

                //Handle states lines
                //Description
                else if (line.StartsWith("\t"))
                {
                    // Indented lines go to whichever block is open and are trimmed; with no block
                    // open they are dropped.
                    string val = line.Trim();
                    if (Description)
                    {
                        if (string.IsNullOrEmpty(clientspec.Description))
                        {
                            clientspec.Description = val;
                        }
                        else
                        {
                            // Description lines are joined with Environment.NewLine.
                            clientspec.Description = (clientspec.Description + System.Environment.NewLine + val);
                        }
                    }
                    else if (AltRoots)
                    {
                        clientspec.AltRoots.Add(val);
                    }
                    else if (View)
                    {
                        // Splitting on "..." with empty entries removed turns "//depot/a/...
                        // //ws/a/..." into exactly two parts, because the "..." wildcards
                        // disappear, and a dot in a path stays. A view line that gives any other
                        // number of parts is skipped.
                        string[] pair = val.Split(new[] { "..." }, StringSplitOptions.RemoveEmptyEntries);
                        if (pair.Length == 2)
                        {
                            ragePerforceView viewItem = new ragePerforceView();
                            // Both sides are lowercased.
                            viewItem.PerforcePath = pair[0].ToLower().Trim();
                            viewItem.LocalPath = pair[1].ToLower().Trim();

                            // The client prefix "//client/" is swapped for the lowercased Root and
                            // one separator.
                            // When Root is null it is simply removed, leaving a path relative to
                            // the workspace. The Client line must already have been parsed for
                            // this to match.
                            string clientTemplate = "//" + clientspec.Client.ToLower() + "/";

                            if (clientspec.Root == null)
                            {
                                viewItem.LocalPath = viewItem.LocalPath.Replace(clientTemplate, "");
                            }
                            else
                            {
                                // Example: Root "C:/soft/", client "pc1" and view
                                // "//depot/projects/rage/... //pc1/rage/..." give PerforcePath
                                // "//depot/projects/rage/" and, after the backslash conversion
                                // that follows, LocalPath "c:\soft\rage\". With a null Root the
                                // local path would be "rage\".
                                viewItem.LocalPath = viewItem.LocalPath.Replace(clientTemplate, clientspec.Root.ToLower().TrimEnd('/', '\\') + "/");
                            }

                            // convert to slashes
                            viewItem.LocalPath = viewItem.LocalPath.Replace(@"/", @"\");
                            // PerforcePath gets forward slashes throughout.
                            viewItem.PerforcePath = viewItem.PerforcePath.Replace(@"\", "/");

                            clientspec.Views.Add(viewItem);
                        }
                    }
                }
            }

            // Fields missing from the form keep their defaults, such as an empty Client.
            return clientspec;
        }

        /// <summary>
        /// Runs "p4 users", with -p only when Port is set, and turns each output line that
        /// ParseUser accepts into a user; returns null if p4 fails.
        /// </summary>
        public static ragePerforceUser[] GetUsers()
        {
            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            // Example: Port "host:1234" gives "-p host:1234 users"; an empty Port gives "users".
            obExecuteCommand.Arguments = string.Format("{0}users", Port != "" ? string.Format("-p {0} ", Port) : "");
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            rageStatus obStatus;
            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return null;
            }

            List<ragePerforceUser> newList = new List<ragePerforceUser>();

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            foreach (string strLogLine in obLogLines)
            {
                ragePerforceUser user = ParseUser(strLogLine);
                if (user != null)
                {
                    newList.Add(user);
                }
            }

            return newList.ToArray();
        }

        /// <summary>
        /// Runs "p4 have" on the escaped name; a line containing " file(s) not on client." means
        /// the workspace does not have the file, giving false with a success status. A failed run
        /// gives false with the failure status; anything else gives true.
        /// </summary>
        public static bool FileExists(string strFilename, out rageStatus obStatus)
        {
            strFilename = CleanFilenameOfWildcards(strFilename);

            rageExecuteCommand obExecuteCommand = new rageExecuteCommand();
            obExecuteCommand.Command = ragePerforce.m_perforceCommand;
            obExecuteCommand.Arguments = string.Format("{0}have \"{1}\"", CommonPerforceOptions, strFilename);
            obExecuteCommand.UseBusySpinner = false;
            obExecuteCommand.UpdateLogFileInRealTime = false;
            obExecuteCommand.LogToHtmlFile = false;
            obExecuteCommand.RemoveLog = true;
            obExecuteCommand.EchoToConsole = EchoToConsole;
            if (EchoToConsole)
            {
                Console.WriteLine(obExecuteCommand.GetDosCommand());
            }

            obExecuteCommand.Execute(out obStatus);

            if (!obStatus.Success())
            {
                return false;
            }

            List<string> obLogLines = obExecuteCommand.GetLogAsArray();
            foreach (string strLine in obLogLines)
            {
                if (strLine.Contains(" file(s) not on client."))
                {
                    obStatus = new rageStatus();
                    return false;
                }
            }

            obStatus = new rageStatus();
            return true;
        }

        /// <summary>
        /// Splits on the bracket characters, so a line shaped as name &lt;mail&gt; (full name)
        /// accessed ... gives the text before "&lt;" and the text between "&lt;" and "&gt;" as the
        /// first two pieces, both trimmed; fewer than two pieces gives null.
        /// </summary>
        private static ragePerforceUser ParseUser(string strUserInfo)
        {
            string[] values = strUserInfo.Split(new char[] { '(', ')', '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length >= 2)
            {
                return new ragePerforceUser(values[0].Trim(), values[1].Trim());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A pair of one depot path and one local path from a workspace view. ParseClientspec fills
        /// it with lowercase paths whose wildcards were split off and whose local side uses
        /// backslashes, while the CreateCompleteWorkSpace overload stores full "//.../..." forms;
        /// GetFullDescription adds whatever wildcard and workspace prefix each side lacks.
        /// </summary>
        public class ragePerforceView
        {
            private string m_perforcePath = string.Empty;
            private string m_localPath = string.Empty;

            public ragePerforceView()
            {
            }

            public ragePerforceView(string perforcePath, string localPath)
            {
                m_perforcePath = perforcePath;
                m_localPath = localPath;
            }

            public string PerforcePath
            {
                get
                {
                    return m_perforcePath;
                }
                set
                {
                    m_perforcePath = value;
                }
            }

            //Note: Everything *should* be lower case here.
            /// <summary>
            /// This is a local path that uses backslashes in it.  It is also lowercase. I'm pretty sure...
            /// </summary>
            public string LocalPath
            {
                // Both converters compare against this value with StartsWith, so callers must give
                // local paths in the same lowercase, backslash form.
                get
                {
                    return m_localPath;
                }
                set
                {
                    m_localPath = value;
                }
            }
        }

        /// <summary>
        /// In-memory copy of a workspace spec, read by ParseClientspec and written back as form
        /// text by GetFullDescription; the converters use its Views to translate paths.
        /// </summary>
        public class ragePerforceClientspec
        {
            private string m_port = string.Empty;
            private string m_client = string.Empty;
            private string m_host = string.Empty;
            private string m_owner = string.Empty;
            private string m_description = string.Empty;
            /// <summary>
            /// Starts empty, while ParseClientspec stores null for a "null" root;
            /// GetFullDescription writes "null" for either.
            /// </summary>
            private string m_root = string.Empty;
            private List<string> m_altRoots = new List<string>();
            private List<ragePerforceView> m_views = new List<ragePerforceView>();

            //Times
            private DateTime m_update;
            private DateTime m_access;

            //Clientspec options
            private bool m_allWriteOption;
            private bool m_lockedOption;
            private bool m_clobberOption;
            private bool m_modTimeOption;
            private bool m_compressOption;
            private bool m_rmDirOption;
            /// <summary>
            /// Defaults to Local, the enum's first member, when no LineEnd line is parsed.
            /// </summary>
            private LineEndType m_lineEnd;

            /// <summary>
            /// Various line end options see: http://www.perforce.com/perforce/doc.052/manuals/p4guide/appendix.macwin.html#1034344
            /// </summary>
            public enum LineEndType
            {
                Local,
                Unix,
                Mac,
                Win,
                Share,
            }

            public ragePerforceClientspec()
            {
            }

            public string Port
            {
                get
                {
                    return m_port;
                }
                set
                {
                    m_port = value;
                }
            }

            public string Client
            {
                get
                {
                    return m_client;
                }
                set
                {
                    m_client = value;
                }
            }

            public string Host
            {
                get
                {
                    return m_host;
                }
                set
                {
                    m_host = value;
                }
            }

            public string Owner
            {
                get
                {
                    return m_owner;
                }
                set
                {
                    m_owner = value;
                }
            }

            public DateTime Update
            {
                get
                {
                    return m_update;
                }
                set
                {
                    m_update = value;
                }
            }

            public DateTime Access
            {
                get
                {
                    return m_access;
                }
                set
                {
                    m_access = value;
                }
            }

            public string Description
            {
                get
                {
                    return m_description;
                }
                set
                {
                    m_description = value;
                }
            }

            public string Root
            {
                get
                {
                    return m_root;
                }
                set
                {
                    m_root = value;
                }
            }

            public List<string> AltRoots
            {
                get
                {
                    return m_altRoots;
                }
                set
                {
                    m_altRoots = value;
                }
            }

            public bool AllWriteOption
            {
                get
                {
                    return m_allWriteOption;
                }
                set
                {
                    m_allWriteOption = value;
                }
            }

            public bool LockedOption
            {
                get
                {
                    return m_lockedOption;
                }
                set
                {
                    m_lockedOption = value;
                }
            }

            public bool ClobberOption
            {
                get
                {
                    return m_clobberOption;
                }
                set
                {
                    m_clobberOption = value;
                }
            }

            public bool ModTimeOption
            {
                get
                {
                    return m_modTimeOption;
                }
                set
                {
                    m_modTimeOption = value;
                }
            }

            public bool CompressOption
            {
                get
                {
                    return m_compressOption;
                }
                set
                {
                    m_compressOption = value;
                }
            }

            public bool RmDirOption
            {
                get
                {
                    return m_rmDirOption;
                }
                set
                {
                    m_rmDirOption = value;
                }
            }

            public LineEndType LineEnd
            {
                get
                {
                    return m_lineEnd;
                }
                set
                {
                    m_lineEnd = value;
                }
            }

            public List<ragePerforceView> Views
            {
                get
                {
                    return m_views;
                }
                set
                {
                    m_views = value;
                }
            }

            /// <summary>
            /// Joins the non-empty Port, Client and Owner with single spaces; Client "pc1" and
            /// Owner "user1" with no port give "pc1 user1".
            /// </summary>
            public override string ToString()
            {
                StringBuilder builder = new StringBuilder();

                if (!String.IsNullOrEmpty(Port))
                {
                    builder.Append(Port);
                }

                if (!String.IsNullOrEmpty(Client))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }
                    builder.Append(Client);
                }

                if (!String.IsNullOrEmpty(Owner))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }
                    builder.Append(Owner);
                }

                return builder.ToString();
            }

            public string ConvertToPerforcePath(string localPath)
            {
                // do the conversion
                foreach (ragePerforceView view in m_views)
                {
                    // The first view whose LocalPath prefixes the input wins, compared
                    // case-sensitively, so view order decides overlaps.
                    if (localPath.StartsWith(view.LocalPath))
                    {
                        string path = localPath;
                        // Replace swaps every occurrence of the view's local path, not just the
                        // prefix, and then all backslashes become slashes: with local
                        // "c:\soft\rage\" and depot "//depot/projects/rage/",
                        // "c:\soft\rage\a\b.txt" becomes "//depot/projects/rage/a/b.txt". Returns
                        // null when no view matches.
                        path = path.Replace(view.LocalPath, view.PerforcePath);
                        path = path.Replace(@"\", "/");
                        return path;
                    }
                }

                // didn't find one
                return null;
            }

            public string ConvertToLocalPath(string perforcePath)
            {
                // do the conversion
                foreach (ragePerforceView view in m_views)
                {
                    if (perforcePath.StartsWith(view.PerforcePath))
                    {
                        // The reverse: with the same view, "//depot/projects/rage/a/b.txt" becomes
                        // "c:\soft\rage\a\b.txt"; the input must be lowercase to match views
                        // parsed by ParseClientspec.
                        perforcePath = perforcePath.Replace(view.PerforcePath, view.LocalPath);
                        perforcePath = perforcePath.Replace("/", @"\");                        
                        return perforcePath;
                    }
                }

                // didn't find one
                return null;
            }

            /// <summary>
            /// Builds the spec form text, without a comment header or AltRoots, that
            /// CreateWorkSpace pipes into "p4 client -i". Dates use DateTime.ToString in the
            /// current culture, and an empty or null Root is written as "null".
            /// </summary>
            public string GetFullDescription()
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("Client:\t");
                builder.Append(this.Client);
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("Update:\t");
                builder.Append(this.Update.ToString());
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("Access:\t");
                builder.Append(this.Access.ToString());
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("Owner:\t");
                builder.Append(this.Owner);
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("Host:\t");
                builder.Append(this.Host);
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("Description: ");
                builder.Append(Environment.NewLine);
                // Each description line is tab-indented; splitting on '\n' alone leaves any '\r'
                // at the end of a line.
                string[] descriptionLines = Description.Split(new Char[] { '\n' });
                foreach (string line in descriptionLines)
                {
                    builder.Append('\t');
                    builder.Append(line);
                    builder.Append(Environment.NewLine);
                }
                builder.Append(Environment.NewLine);

                builder.Append("Root:\t");
                builder.Append(!string.IsNullOrEmpty(this.Root) ? this.Root : "null");
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("Options:\t");
                builder.Append((this.AllWriteOption ? "allwrite " : "noallwrite "));
                builder.Append((this.ClobberOption ? "clobber " : "noclobber "));
                builder.Append((this.CompressOption ? "compress " : "nocompress "));
                builder.Append((this.LockedOption ? "locked " : "unlocked "));
                builder.Append((this.ModTimeOption ? "modtime " : "nomodtime "));
                // Options come out in a fixed order, each in its on or off form; all flags false
                // give "noallwrite noclobber nocompress unlocked nomodtime normdir".
                builder.Append((this.RmDirOption ? "rmdir" : "normdir"));
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("LineEnd:\t");
                // The enum name is written as is, e.g. "Local".
                builder.Append(this.LineEnd.ToString());
                builder.Append(Environment.NewLine);
                builder.Append(Environment.NewLine);

                builder.Append("View: ");
                builder.Append(Environment.NewLine);
                string workspacebase = "//" + Client + "/";
                foreach (ragePerforceView view in this.Views)
                {
                    builder.Append('\t');

                    builder.Append(view.PerforcePath);
                    // A side ending in "/" gets "...", one ending in "." (such as one already
                    // ending in "...") gets nothing, and any other gets "/...": "//depot/a" and
                    // "//depot/a/" both become "//depot/a/...".
                    if (view.PerforcePath.EndsWith("/"))
                    {
                        builder.Append("...");
                    }
                    else if (!view.PerforcePath.EndsWith("/") && !view.PerforcePath.EndsWith("."))
                    {
                        builder.Append("/...");
                    }
                    builder.Append(' ');

                    // The local side gets the "//Client/" prefix unless it already has it,
                    // compared ignoring case: local "tools" with Client "pc1" gives
                    // "//pc1/tools/...".
                    if (!view.LocalPath.ToUpper().StartsWith(workspacebase.ToUpper()))
                    {
                        builder.Append(workspacebase);
                    }

                    builder.Append(view.LocalPath);
                    if (view.LocalPath.EndsWith("/"))
                    {
                        builder.Append("...");
                    }
                    else if (!view.LocalPath.EndsWith("/") && !view.LocalPath.EndsWith("."))
                    {
                        builder.Append("/...");
                    }
                    builder.Append(Environment.NewLine);
                }
                builder.Append(Environment.NewLine);

                return builder.ToString();
            }
        }

        /// <summary>
        /// Name and e-mail pair as read by ParseUser from "p4 users" output.
        /// </summary>
        public class ragePerforceUser
        {
            private string m_username;
            private string m_emailAddress;

            public ragePerforceUser()
            {
            }

            public ragePerforceUser(string username, string emailAddress)
            {
                m_username = username;
                m_emailAddress = emailAddress;
            }

            public string Username
            {
                get
                {
                    return m_username;
                }
                set
                {
                    m_username = value;
                }
            }

            public string EmailAddress
            {
                get
                {
                    return m_emailAddress;
                }
                set
                {
                    m_emailAddress = value;
                }
            }
        }

        /// <summary>
        /// One file's fstat record as parsed by GetFileList; DepotFile and the converted
        /// HeadModTime are the values the folder comparison reads.
        /// </summary>
        private class ragePerforceFile
        {
            private string m_strDepotFile;
            private string m_strClientFile;

            private string m_strIsMapped;
            private string m_strHeadAction;
            private string m_strHeadType;

            private DateTime m_obHeadTime;

            private string m_strHeadRev;
            private string m_strHeadChange;

            private DateTime m_obHeadModTime;

            private string m_strFileSize;
            private string m_strDigest;

            public string DepotFile
            {
                get
                {
                    return m_strDepotFile;
                }
                set
                {
                    // Backslashes become slashes so depot paths compare with the normalized local
                    // ones.
                    m_strDepotFile = value.Replace("\\","/");
                }
            }

            public string ClientFile
            {
                get
                {
                    return m_strClientFile;
                }
                set
                {
                    m_strClientFile = value.Replace("\\", "/");
                }
            }

            public string IsMapped
            {
                set
                {
                    m_strIsMapped = value;
                }
            }

            public string HeadAction
            {
                set
                {
                    m_strHeadAction = value;
                }
            }

            public string HeadType
            {
                set
                {
                    m_strHeadType = value;
                }
            }

            public string HeadTimeFromstring
            {
                set
                {
                    // The value is whole seconds since the Unix epoch; Int64.Parse throws on
                    // anything else.
                    m_obHeadTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromSeconds(Int64.Parse(value));
                }
            }

            public DateTime HeadTime
            {
                get
                {
                    return m_obHeadTime;
                }
            }

            public string HeadRev
            {
                set
                {
                    m_strHeadRev = value;
                }
            }

            public string HeadChange
            {
                set
                {
                    m_strHeadChange = value;
                }
            }

            public string HeadModTimeFromstring
            {
                set
                {
                    // Same conversion; this is the head revision's modification time that
                    // CompareFolders_TimeBasedOnly compares against.
                    m_obHeadModTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromSeconds(Int64.Parse(value));
                }
            }

            public DateTime HeadModTime
            {
                get
                {
                    return m_obHeadModTime;
                }
            }

            public string FileSize
            {
                set
                {
                    m_strFileSize = value;
                }
            }

            public string Digest
            {
                set
                {
                    m_strDigest = value;
                }
            }
        }

        /// <summary>
        /// Represents a changelist object.  It currently contains an ID and a list of files.
        /// </summary>
        public class Changelist
        {
            /// <summary>
            /// A pending changelist known by number; Files lists the escaped paths CheckOutFile
            /// opened into it, which SubmitChangelist resolves one by one.
            /// </summary>
            public string m_defaultDescription;
            private string m_number;
            private List<string> m_files;

            public Changelist(int number)
            {
                // Stored as text, since it is only pasted into p4 arguments.
                m_number = number.ToString();
                m_files = new List<string>();
            }

            public void AddFile(string file)
            {
                m_files.Add(file);
            }

            public string Number
            {
                get { return m_number; }
            }

            public List<string> Files
            {
                get { return m_files; }
            }
        }

        #region Properties

        public static bool EchoToConsole
        {
            get { return m_bEchoToConsole; }
            set { m_bEchoToConsole = value; }
        }

        /// <summary>
        /// Set by the workspace creation methods on success and read by CommonPerforceOptions and
        /// CreateChangelist.
        /// </summary>
        public static string WorkspaceName
        {
            get { return m_strWorkspaceName; }
            set { m_strWorkspaceName = value; }
        }

        public static string UserName
        {
            get { return m_strUserName; }
            set { m_strUserName = value; }
        }

        public static string Port
        {
            get { return m_strPort; }
            set { m_strPort = value; }
        }

        /// <summary>
        /// Always starts and ends with a space, so callers append subcommands directly. Example:
        /// WorkspaceName "pc1", empty Port and UserName "user1" give " -c pc1    -u user1 "; all
        /// three empty give only spaces. Values are inserted unquoted.
        /// </summary>
        public static string CommonPerforceOptions
        {
            get { return "" + (WorkspaceName != "" ? " -c " + WorkspaceName : " ") + " " + (Port != "" ? " -p " + Port : " ") + " " + (UserName != "" ? " -u " + UserName : " ") + " "; }
        }
        #endregion
        /// <summary>
        /// Converts the perforce wildcards into escape sequences
        /// </summary>
        /// <param name="filename">The filename to convert</param>
        /// <returns>The filename with perforce wildcards removed</returns>
        private static string CleanFilenameOfWildcards(string filename)
        {
            // "%" must be replaced first, otherwise the "%" in "%40", "%23" and "%2A" would be
            // escaped again. Example: "a@b#1*.txt" becomes "a%40b%231%2A.txt", and "50%.txt"
            // becomes "50%25.txt". The "..." wildcard is left untouched.
            string ret = filename;
            ret = ret.Replace("%", "%25");
            ret = ret.Replace("@", "%40");
            ret = ret.Replace("#", "%23");
            ret = ret.Replace("*", "%2A");
            return ret;
        }
	}
}
