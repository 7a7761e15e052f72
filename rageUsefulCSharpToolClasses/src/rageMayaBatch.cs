/*
 * Runs Maya batch jobs by handing a command line, or a batch file written to TEMP, to
 * rageExecuteCommand. The jobs are: cleaning unknown nodes, converting .mb to .ma, exporting,
 * packaging, and running arbitrary MEL. Every job builds a new m_obExecuteCommand and copies onto
 * it the shared settings for echo, log file, log removal and real-time logging. So GetLogAsArray,
 * GetLogFilename and HtmlLog describe only the most recent job. Export, package and MEL jobs write
 * a .bat that can first CALL an environment setup script; after a successful run they scan the log
 * for error-prefixed lines. Each batch file written is recorded so the finalizer can delete it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace rageUsefulCSharpToolClasses
{
    public class rageMayaBatch
    {
        /// <summary>
        /// Replaced by every job; null until the first job runs, which is what the log accessors
        /// test for.
        /// </summary>
        private rageExecuteCommand m_obExecuteCommand;
        private string m_strBatFileToSetupEnvironment;
        private string m_strMayaPathAndFilename;
        /// <summary>
        /// Temporary batch files written by export, package and MEL jobs; the same path is appended
        /// again on each repeated call.
        /// </summary>
        private List<string> m_obAStrFilesToDeleteInCleanUpStage;
        private bool m_bUpdateLogFileInRealTime = true;
        private bool m_bEchoToConsole;        
        private bool m_bSetupEnvironmentFirst;

        /// <summary>
        /// Passed unchanged to each command's LogFilename.
        /// </summary>
        private string m_strLogFile;
        /// <summary>
        /// Read only by BatchExecuteMel through the property; the other jobs take their timeout as
        /// a parameter, or -1 from their shorter overloads.
        /// </summary>
        private float m_fTimeOutWithoutOutputInSeconds;
        private bool m_bRemoveLog;
   

        /// <summary>
        /// The Maya path goes through SetMayaPathAndFilename so the default gets the same slash
        /// normalising and quoting as a caller-supplied one.
        /// </summary>
        public rageMayaBatch()
        {
            m_strBatFileToSetupEnvironment = "T:/rage/tools/Modules/base/rage/exes/SetupEnvironmentForRageAndMaya6.5.bat";
            SetMayaPathAndFilename("C:/Program Files/Alias/Maya6.5/bin/mayabatch.exe");

            m_obAStrFilesToDeleteInCleanUpStage = new List<string>();

            EchoToConsole = false;
            SetupEnvironmentFirst = true;

            m_strLogFile = "";
            m_fTimeOutWithoutOutputInSeconds = -1;
            RemoveLog = true;

        }

        /// <summary>
        /// Runs at garbage collection, so the temporary batch files stay on disk until then; delete
        /// failures are ignored because the status is discarded.
        /// </summary>
        ~rageMayaBatch()
        {
            rageStatus obStatus;
            foreach (string strFile in m_obAStrFilesToDeleteInCleanUpStage)
            {
                rageFileUtilities.DeleteLocalFile(strFile, out obStatus);
            }

        }

        /// <summary>
        /// Also decides where CleanMayaOfUnknownNodes looks for its cleaner executable, even when
        /// SetupEnvironmentFirst is false.
        /// </summary>
        public void SetBatFileToSetupEnvironment(string strBatFileToSetupEnvironment)
        {
            m_strBatFileToSetupEnvironment = strBatFileToSetupEnvironment.Replace("\\", "/");
        }

        /// <summary>
        /// Stores the path with forward slashes and wrapped in quotes so paths with spaces survive
        /// as one token; for example C:\Maya\bin\mayabatch.exe becomes "C:/Maya/bin/mayabatch.exe".
        /// A path that already starts with a quote is not wrapped again.
        /// </summary>
        public void SetMayaPathAndFilename(string strMayaPathAndFilename)
        {
            m_strMayaPathAndFilename = strMayaPathAndFilename.Replace("\\", "/");
			if(!m_strMayaPathAndFilename.StartsWith("\""))
			{
				m_strMayaPathAndFilename = '\"' + m_strMayaPathAndFilename + '\"';
			} 
        }

        public List<string> GetLogAsArray()
        {
            if (m_obExecuteCommand == null)
            {
                return new List<string>();
            }
            return m_obExecuteCommand.GetLogAsArray();
        }
        /// <summary>
        /// Before any job runs, returns the configured name; afterwards, whatever name the last
        /// command reports.
        /// </summary>
        public string GetLogFilename()
        {
            if (m_obExecuteCommand == null)
            {
                return m_strLogFile;
            }
            return m_obExecuteCommand.GetLogFilename();
        }




        public void CleanMayaOfUnknownNodes(string strMayaFile, out rageStatus obStatus)
        {
            CleanMayaOfUnknownNodes(strMayaFile, -1.0f, out obStatus);
        }
        /// <summary>
        /// Runs rageCleanMayaFileOfUnknowns.exe from the setup script's folder on the quoted file.
        /// Files not ending in ".mb" are skipped, leaving obStatus default-constructed and the
        /// previous command and log untouched.
        /// </summary>
        public void CleanMayaOfUnknownNodes(string strMayaFile, float fTimeOutWithoutOutputInSeconds, out rageStatus obStatus)
        {
            obStatus = new rageStatus();

            if (strMayaFile.EndsWith(".mb"))
            {
                m_obExecuteCommand = new rageExecuteCommand();
                m_obExecuteCommand.Command = Path.GetDirectoryName(m_strBatFileToSetupEnvironment) + "/rageCleanMayaFileOfUnknowns.exe";
                m_obExecuteCommand.Arguments = '\"' + strMayaFile + '\"';
                m_obExecuteCommand.TimeOutWithoutOutputInSeconds = fTimeOutWithoutOutputInSeconds;
                m_obExecuteCommand.EchoToConsole = EchoToConsole;

                m_obExecuteCommand.LogFilename = m_strLogFile;

                m_obExecuteCommand.RemoveLog = RemoveLog;
                m_obExecuteCommand.UpdateLogFileInRealTime = UpdateLogFileInRealTime;
                m_obExecuteCommand.Execute(out obStatus);
            }
        }

        public void ConvertMbToMa(string strMayaFile, out rageStatus obStatus)
        {
            ConvertMbToMa(strMayaFile, -1.0f, out obStatus);
        }

        /// <summary>
        /// Cleans the file first, then runs mayabatch directly, with no batch file or environment
        /// setup. Maya opens the file, renames it to the same path with a .ma extension, and saves
        /// it as ASCII; for example T:/x/a.mb is saved as T:/x/a.ma. No log scan follows, so only
        /// Execute's own status is returned.
        /// </summary>
        public void ConvertMbToMa(string strMayaFile, float fTimeOutWithoutOutputInSeconds, out rageStatus obStatus)
        {
            obStatus = new rageStatus();

            // Normalised before the extension check and the MEL string, so Windows-style input
            // still works inside the MEL string.
            strMayaFile = strMayaFile.Replace("\\", "/");
            
            if (!strMayaFile.EndsWith(".mb"))
            {
                obStatus = new rageStatus(strMayaFile + " is not an mb file");
                return;
            }

            CleanMayaOfUnknownNodes(strMayaFile, fTimeOutWithoutOutputInSeconds, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }
            
            string strArguments = " -batch -command \"file -force -open \\\"" + strMayaFile + "\\\"; file -rename \\\"" + Path.ChangeExtension(strMayaFile, ".ma") + "\\\"; file -save -type \\\"mayaAscii\\\";\"";

            m_obExecuteCommand = new rageExecuteCommand();
            m_obExecuteCommand.Command = m_strMayaPathAndFilename;
            m_obExecuteCommand.Arguments = strArguments;
            
           m_obExecuteCommand.TimeOutWithoutOutputInSeconds = fTimeOutWithoutOutputInSeconds;
            m_obExecuteCommand.EchoToConsole = EchoToConsole;
   
            m_obExecuteCommand.LogFilename = m_strLogFile;

            m_obExecuteCommand.RemoveLog = RemoveLog;

            m_obExecuteCommand.UpdateLogFileInRealTime = UpdateLogFileInRealTime;
            m_obExecuteCommand.Execute(out obStatus);
        }

        /// <summary>
        /// Passes an empty output folder to rageBatchExport and uses the timeout-less overload, so
        /// the timeout is -1.
        /// </summary>
        public void ExportMayaFile(string strMayaFile, out rageStatus obStatus)
        {
            ExportMayaFileToFolder(strMayaFile, "", out obStatus);
        }

        public void ExportMayaFileToTemp(string strMayaFile, out rageStatus obStatus)
        {
            ExportMayaFileToTemp(strMayaFile, -1.0f, out obStatus);
        }

        /// <summary>
        /// The TEMP environment variable must be set; GetEnvironmentVariable returns null
        /// otherwise, and Replace would throw.
        /// </summary>
        public void ExportMayaFileToTemp(string strMayaFile, float fTimeOutWithoutOutputInSeconds, out rageStatus obStatus)
        {
            ExportMayaFileToFolder(
                strMayaFile,
                Environment.GetEnvironmentVariable("TEMP").Replace("\\", "/"),
                fTimeOutWithoutOutputInSeconds,
                out obStatus);
        }

        public void ExportMayaFileToFolder(string strMayaFile, string strOutputFolder, out rageStatus obStatus)
        {
            ExportMayaFileToFolder(strMayaFile, strOutputFolder, -1.0f, out obStatus);
        }

        public void ExportMayaFileToFolder(string strMayaFile, string strOutputFolder, float fTimeOutWithoutOutputInSeconds, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            // Receives the path before slash normalisation; CleanMayaOfUnknownNodes only checks
            // the extension and quotes the path.
            CleanMayaOfUnknownNodes(strMayaFile, fTimeOutWithoutOutputInSeconds, out obStatus);
            if (!obStatus.Success())
            {
                return;
            }

            strMayaFile = strMayaFile.Replace("\\", "/");

            // Builds a flat file name from the Maya path by turning slashes and the drive colon
            // into ƒ; for example C:/data/a.mb becomes TEMP/Cƒƒdataƒa.mb.bat. Export and package
            // of the same file therefore reuse and overwrite one batch file.
            string strTempBatchFileToCheckErrors = strMayaFile.Replace("/", "ƒ");
            strTempBatchFileToCheckErrors = strTempBatchFileToCheckErrors.Replace(":", "ƒ");
            strTempBatchFileToCheckErrors = strTempBatchFileToCheckErrors + ".bat";
            strTempBatchFileToCheckErrors = Environment.GetEnvironmentVariable("TEMP") + "/" + strTempBatchFileToCheckErrors;
            m_obAStrFilesToDeleteInCleanUpStage.Add(strTempBatchFileToCheckErrors);

            StreamWriter obFile = File.CreateText(strTempBatchFileToCheckErrors);

            if (SetupEnvironmentFirst)
            {
                // Converted to backslashes because cmd's CALL needs Windows separators.
                obFile.WriteLine("CALL " + m_strBatFileToSetupEnvironment.Replace("/", "\\"));
            }

            // The quoted Maya path is turned back to backslashes; the MEL string passes both paths
            // as escaped-quote arguments to rageBatchExport.
            obFile.WriteLine(EscapeForBatchFileLine(m_strMayaPathAndFilename.Replace("/", "\\") + " -batch -command \"rageBatchExport \\\"" + strMayaFile  + "\\\" \\\"" + strOutputFolder + "\\\";\""));
            obFile.Close();

            string strCommand = strTempBatchFileToCheckErrors;


            m_obExecuteCommand = new rageExecuteCommand();
            m_obExecuteCommand.Command = strCommand;
            m_obExecuteCommand.Arguments = "";
            m_obExecuteCommand.TimeOutWithoutOutputInSeconds = fTimeOutWithoutOutputInSeconds;
            m_obExecuteCommand.EchoToConsole = EchoToConsole;

            m_obExecuteCommand.LogFilename = m_strLogFile;

            m_obExecuteCommand.RemoveLog = RemoveLog;

            m_obExecuteCommand.UpdateLogFileInRealTime = UpdateLogFileInRealTime;

            m_obExecuteCommand.Execute(out obStatus);

            // Execute can succeed while Maya still reports errors, so a successful run is
            // downgraded if any log line starts with "error" in any case, or exactly with
            // "rageError" or "rageUserError". The first match returns at once.
            if (obStatus.Success())
            {
                foreach (string strLine in GetLogAsArray())
                {
                    if (
                        strLine.ToLower().StartsWith("error") || 
                        strLine.StartsWith("rageError") || 
                        strLine.StartsWith("rageUserError"))
                    {
                        obStatus = new rageStatus("Errors occurred during export");
                        return;
                    }
                }
            }
        }

        public void PackageMayaFile(string strMayaFile, string strDestinationFolder, out rageStatus obStatus)
        {
            PackageMayaFile(strMayaFile, strDestinationFolder, -1.0f, out obStatus);
        }

        /// <summary>
        /// Unlike export, no unknown-node cleaning happens first. The batch file opens the Maya
        /// file with force and then calls ragePackageUpMayaFile with the destination folder. The
        /// temporary file name is built as in ExportMayaFileToFolder.
        /// </summary>
        public void PackageMayaFile(string strMayaFile, string strDestinationFolder, float fTimeOutWithoutOutputInSeconds, out rageStatus obStatus)
        {
            obStatus = new rageStatus();
            strDestinationFolder = strDestinationFolder.Replace("\\", "/");
            strMayaFile = strMayaFile.Replace("\\", "/");

            string strTempBatchFileToCheckErrors = strMayaFile.Replace("/", "ƒ");
            strTempBatchFileToCheckErrors = strTempBatchFileToCheckErrors.Replace(":", "ƒ");
            strTempBatchFileToCheckErrors = strTempBatchFileToCheckErrors + ".bat";
            strTempBatchFileToCheckErrors = Environment.GetEnvironmentVariable("TEMP") + "/" + strTempBatchFileToCheckErrors;

            m_obAStrFilesToDeleteInCleanUpStage.Add(strTempBatchFileToCheckErrors);

            StreamWriter obFile = File.CreateText(strTempBatchFileToCheckErrors);

            if (SetupEnvironmentFirst)
            {
                obFile.WriteLine("CALL " + m_strBatFileToSetupEnvironment.Replace("/", "\\"));
            }

            obFile.WriteLine(EscapeForBatchFileLine(m_strMayaPathAndFilename.Replace("/", "\\") + " -batch -command \"file -f -open \\\"" + strMayaFile + "\\\"; ragePackageUpMayaFile(\\\"" + strDestinationFolder + "\\\");\""));
            
            obFile.Close();

            string strCommand = strTempBatchFileToCheckErrors;

            m_obExecuteCommand = new rageExecuteCommand();
            m_obExecuteCommand.Command = strCommand;
            m_obExecuteCommand.Arguments = "";
            m_obExecuteCommand.TimeOutWithoutOutputInSeconds = fTimeOutWithoutOutputInSeconds;
            m_obExecuteCommand.EchoToConsole = EchoToConsole;

            m_obExecuteCommand.LogFilename = m_strLogFile;
            
            m_obExecuteCommand.RemoveLog = RemoveLog;

            m_obExecuteCommand.UpdateLogFileInRealTime = UpdateLogFileInRealTime;

            m_obExecuteCommand.Execute(out obStatus);

            if (obStatus.Success())
            {
                foreach (string strLine in GetLogAsArray())
                {
                    if (
                        strLine.ToLower().StartsWith("error") ||
                        strLine.StartsWith("rageError") ||
                        strLine.StartsWith("rageUserError"))
                    {
                        // The message says "export" even though this is a packaging job.
                        obStatus = new rageStatus("Errors occurred during export");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the MEL text in double quotes without escaping it, so quotes inside strMELCommand
        /// change how EscapeForBatchFileLine treats the characters that follow. A single fixed file
        /// name in TEMP is reused by every call and every instance.
        /// </summary>
        public void BatchExecuteMel(string strMELCommand, out rageStatus obStatus)
        {
            obStatus = new rageStatus();

            string strTempBatch = Environment.GetEnvironmentVariable("TEMP") + "/rageTempBatchExecuteMel.bat";
            m_obAStrFilesToDeleteInCleanUpStage.Add(strTempBatch);

            StreamWriter obFile = File.CreateText(strTempBatch);

            if (SetupEnvironmentFirst)
            {
                obFile.WriteLine("CALL " + m_strBatFileToSetupEnvironment.Replace("/", "\\"));
            }

            obFile.WriteLine(EscapeForBatchFileLine(m_strMayaPathAndFilename.Replace("/", "\\") + " -batch -command \"" + strMELCommand + "\""));
            obFile.Close();

            string strCommand = strTempBatch;

            m_obExecuteCommand = new rageExecuteCommand();
            // Arguments is left at rageExecuteCommand's default here, unlike the other batch-file
            // jobs, which set it to "".
            m_obExecuteCommand.Command = strCommand;
            m_obExecuteCommand.TimeOutWithoutOutputInSeconds = TimeOutWithoutOutputInSeconds;
            m_obExecuteCommand.EchoToConsole = EchoToConsole;

            m_obExecuteCommand.LogFilename = m_strLogFile;
            
            m_obExecuteCommand.RemoveLog = RemoveLog;
            m_obExecuteCommand.UpdateLogFileInRealTime = UpdateLogFileInRealTime;

            
            m_obExecuteCommand.Execute(out obStatus);

            // Uses the same error-prefix scan as export and packaging, with its own failure
            // message.
            if (obStatus.Success())
            {
                foreach (string strLine in GetLogAsArray())
                {
                    if (
                        strLine.ToLower().StartsWith("error") ||
                        strLine.StartsWith("rageError") ||
                        strLine.StartsWith("rageUserError") )
                    {
                        obStatus = new rageStatus("Errors occurred during MEL execution");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Escapes one line so cmd.exe runs it as written. Each % is doubled everywhere, and
        /// &amp;|&lt;&gt;^() get a caret only outside quotes. Backslash gets no special meaning, so
        /// a \" still flips the quote state, as cmd itself does. For example a &amp; "b &amp; c"
        /// %X% becomes a ^&amp; "b &amp; c" %%X%%.
        /// </summary>
        private static string EscapeForBatchFileLine(string strLine)
        {
            StringBuilder obBuilder = new StringBuilder(strLine.Length);
            bool bInQuotes = false;
            foreach (char c in strLine)
            {
                if (c == '"')
                {
                    bInQuotes = !bInQuotes;
                    obBuilder.Append(c);
                }
                else if (c == '%')
                {
                    obBuilder.Append("%%");
                }
                else if (!bInQuotes && "&|<>^()".IndexOf(c) >= 0)
                {
                    obBuilder.Append('^').Append(c);
                }
                else
                {
                    obBuilder.Append(c);
                }
            }
            return obBuilder.ToString();
        }

        public bool EchoToConsole
        {
            get
            {
                return m_bEchoToConsole;
            }
            set
            {
                m_bEchoToConsole = value;
            }
        }

        /// <summary>
        /// Affects only the jobs that write a batch file (export, package and MEL); the clean and
        /// convert jobs never run the setup script.
        /// </summary>
        public bool SetupEnvironmentFirst
        {
            get
            {
                return m_bSetupEnvironmentFirst;
            }
            set
            {
                m_bSetupEnvironmentFirst = value;
            }
        }

        /// <summary>
        /// Gets or sets the path and filename to which
        /// the output log should be written.
        /// </summary>
        public String LogFile
        {
            get
            {
                return this.GetLogFilename();
            }
            set
            {
                // An explicitly chosen log file is kept, because setting it turns RemoveLog off;
                // setting RemoveLog back to true afterwards overrides this.
                this.RemoveLog = false;
                this.m_strLogFile = value;
            }
        }

        /// <summary>
        /// Gets the rageHtmlLog object of the last executed
        /// command. If nothing was executed, returns null.
        /// </summary>
        public rageHtmlLog HtmlLog
        {
            get
            {
                if (m_obExecuteCommand != null)
                {
                    return m_obExecuteCommand.HtmlLog;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets time to wait for an executable to produce
        /// stdout or stderr output before deciding that it has
        /// hung.
        /// </summary>
        public float TimeOutWithoutOutputInSeconds
        {
            // Defaults to -1 from the constructor.
            get { return m_fTimeOutWithoutOutputInSeconds; }
            set { m_fTimeOutWithoutOutputInSeconds = value; }
        }

        /// <summary>
        /// Gets or sets flag to remove log after execution of the
        /// attached command is complete.
        /// </summary>
        public bool RemoveLog
        {
            get { return m_bRemoveLog; }
            set { m_bRemoveLog = value; }
        }

        /// <summary>
        /// Gets or sets flag to indicate whether the log
        /// should be updated in real time or only when
        /// execution of the attached command is complete.
        /// </summary>
        public bool UpdateLogFileInRealTime
        {
            get { return m_bUpdateLogFileInRealTime; }
            set { m_bUpdateLogFileInRealTime = value; }
        }

    }
}
