using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Runs one command and keeps its output, stdout and stderr, line by line in the order they
    /// come. The log also goes to a log file and, when asked, to an HTML log. The settings are
    /// plain properties so the class can be XML-serialized inside rageRemoteExecuteCommand; the
    /// results of the last run are not serialized.
    /// </summary>
    public class rageExecuteCommand
    {
        private string m_strCommand = "";
        private string m_strArguments = "";
        private string m_strWorkingDirectory = "";
        private int m_iUpdateLogAfterEverySoManyLines = 100;
        private bool m_bLogToHtmlFile;
        private bool m_bRemoveLog;
        private bool m_bUseBusySpinner;
        private bool m_bEchoToConsole;
        private bool m_bUpdateLogFileInRealTime = true;
        /// <summary>
        /// Zero or less never gives up.
        /// </summary>
        private float m_fTimeOutWithoutOutputInSeconds = -1.0f;
        private string m_strLogFilename = "";

        // Results of the last run
        private List<string> m_astrLog = new List<string>();
        private List<string> m_astrStdOutLog = new List<string>();
        private rageLogFile m_obLogFile;
        private string m_strLogFilenameUsed = "";
        private rageHtmlLog m_obHtmlLog = new rageHtmlLog();
        private rageStatus m_obStatus = new rageStatus();
        private int m_iExitCode = -1;
        private DateTime m_obLastOutputTime;

        public rageExecuteCommand()
        {
        }

        /// <summary>
        /// Runs the command at once; obStatus tells how it went.
        /// </summary>
        public rageExecuteCommand(string strCommand, string strArguments, out rageStatus obStatus)
        {
            Command = strCommand;
            Arguments = strArguments;
            Execute(out obStatus);
        }

        /// <summary>
        /// The program to run. A batch file (.bat or .cmd) runs through the command interpreter,
        /// as "cmd /c", the way Windows runs it.
        /// </summary>
        public string Command
        {
            get { return m_strCommand; }
            set { m_strCommand = value; }
        }

        public string Arguments
        {
            get { return m_strArguments; }
            set { m_strArguments = value; }
        }

        /// <summary>
        /// Empty runs the command in the current folder.
        /// </summary>
        public string WorkingDirectory
        {
            get { return m_strWorkingDirectory; }
            set { m_strWorkingDirectory = value; }
        }

        /// <summary>
        /// When the log file is updated in real time, it is flushed after this many lines.
        /// </summary>
        public int UpdateLogAfterEverySoManyLines
        {
            get { return m_iUpdateLogAfterEverySoManyLines; }
            set { m_iUpdateLogAfterEverySoManyLines = value; }
        }

        /// <summary>
        /// Also writes the log as HTML, next to the log file with the extension ".html".
        /// </summary>
        public bool LogToHtmlFile
        {
            get { return m_bLogToHtmlFile; }
            set { m_bLogToHtmlFile = value; }
        }

        /// <summary>
        /// Deletes the log file once the command has finished; the lines stay in GetLogAsArray.
        /// </summary>
        public bool RemoveLog
        {
            get { return m_bRemoveLog; }
            set { m_bRemoveLog = value; }
        }

        /// <summary>
        /// Turns rageTextBasedBusyIcon while the command runs.
        /// </summary>
        public bool UseBusySpinner
        {
            get { return m_bUseBusySpinner; }
            set { m_bUseBusySpinner = value; }
        }

        /// <summary>
        /// Prints each output line to the console as it comes.
        /// </summary>
        public bool EchoToConsole
        {
            get { return m_bEchoToConsole; }
            set { m_bEchoToConsole = value; }
        }

        /// <summary>
        /// Writes the log file while the command runs rather than once it has finished.
        /// </summary>
        public bool UpdateLogFileInRealTime
        {
            get { return m_bUpdateLogFileInRealTime; }
            set { m_bUpdateLogFileInRealTime = value; }
        }

        /// <summary>
        /// The command is stopped, and counts as failed, when it prints nothing for this long.
        /// Zero or less waits for ever.
        /// </summary>
        public float TimeOutWithoutOutputInSeconds
        {
            get { return m_fTimeOutWithoutOutputInSeconds; }
            set { m_fTimeOutWithoutOutputInSeconds = value; }
        }

        /// <summary>
        /// Empty writes the log to a new file in the temp folder.
        /// </summary>
        public string LogFilename
        {
            get { return m_strLogFilename; }
            set { m_strLogFilename = value; }
        }

        /// <summary>
        /// The HTML log of the last run.
        /// </summary>
        [XmlIgnore]
        public rageHtmlLog HtmlLog
        {
            get { return m_obHtmlLog; }
        }

        /// <summary>
        /// The status of the last run, the same one Execute passed back.
        /// </summary>
        [XmlIgnore]
        public rageStatus Status
        {
            get { return m_obStatus; }
        }

        /// <summary>
        /// Only the lines the command wrote to stdout.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> StdOutLog
        {
            get { return m_astrStdOutLog; }
        }

        /// <summary>
        /// The command line as it would be typed at a DOS prompt.
        /// </summary>
        public string GetDosCommand()
        {
            return m_strCommand + " " + m_strArguments;
        }

        /// <summary>
        /// Every output line of the last run, stdout and stderr mixed in the order they came.
        /// </summary>
        public List<string> GetLogAsArray()
        {
            lock (m_astrLog)
            {
                return new List<string>(m_astrLog);
            }
        }

        public string GetLogFilename()
        {
            return m_strLogFilenameUsed;
        }

        /// <summary>
        /// The exit code of the last run; -1 when the command could not be started or was
        /// stopped.
        /// </summary>
        public int GetExitCode()
        {
            return m_iExitCode;
        }

        /// <summary>
        /// Runs the command and waits for it. Fails when the command cannot be started, prints
        /// nothing for TimeOutWithoutOutputInSeconds, or ends with an exit code other than 0.
        /// </summary>
        public void Execute(out rageStatus obStatus)
        {
            m_astrLog = new List<string>();
            m_astrStdOutLog = new List<string>();
            m_iExitCode = -1;
            m_strLogFilenameUsed = (m_strLogFilename != "" && m_strLogFilename != null) ? m_strLogFilename : Path.GetTempFileName();
            m_obLogFile = new rageLogFile(m_strLogFilenameUsed, m_bUpdateLogFileInRealTime, m_iUpdateLogAfterEverySoManyLines);

            Process obProcess = new Process();
            // A quoted program name is taken as Windows takes it.
            obProcess.StartInfo.FileName = m_strCommand.Trim('"');
            obProcess.StartInfo.Arguments = m_strArguments;
            string strExtension = Path.GetExtension(m_strCommand).ToLower();
            if (strExtension == ".bat" || strExtension == ".cmd")
            {
                obProcess.StartInfo.FileName = "cmd";
                obProcess.StartInfo.Arguments = "/c \"" + m_strCommand + "\" " + m_strArguments;
            }
            if (!string.IsNullOrEmpty(m_strWorkingDirectory))
            {
                obProcess.StartInfo.WorkingDirectory = m_strWorkingDirectory;
            }
            obProcess.StartInfo.UseShellExecute = false;
            obProcess.StartInfo.CreateNoWindow = true;
            obProcess.StartInfo.RedirectStandardOutput = true;
            obProcess.StartInfo.RedirectStandardError = true;

            string strError = null;
            try
            {
                obProcess.Start();
                m_obLastOutputTime = DateTime.Now;
                Thread obStdOutReader = StartReader(obProcess.StandardOutput, true);
                Thread obStdErrReader = StartReader(obProcess.StandardError, false);

                while (!obProcess.WaitForExit(100))
                {
                    if (m_bUseBusySpinner)
                    {
                        rageTextBasedBusyIcon.Print();
                    }
                    if (m_fTimeOutWithoutOutputInSeconds > 0.0f && (DateTime.Now - m_obLastOutputTime).TotalSeconds > m_fTimeOutWithoutOutputInSeconds)
                    {
                        obProcess.Kill();
                        strError = "\"" + GetDosCommand() + "\" printed nothing for " + m_fTimeOutWithoutOutputInSeconds + " seconds and was stopped.";
                        break;
                    }
                }
                // Waits for the last output lines, but not long for a stopped command, whose
                // children may still hold its output open.
                obStdOutReader.Join(strError == null ? Timeout.Infinite : 1000);
                obStdErrReader.Join(strError == null ? Timeout.Infinite : 1000);
                if (strError == null)
                {
                    m_iExitCode = obProcess.ExitCode;
                    if (m_iExitCode != 0)
                    {
                        strError = "\"" + GetDosCommand() + "\" returned exit code " + m_iExitCode + ":\n" + string.Join("\n", GetLogAsArray().ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                strError = "Unable to execute \"" + GetDosCommand() + "\": " + ex.Message;
            }
            obProcess.Close();

            lock (m_astrLog)
            {
                m_obLogFile.Close(m_astrLog);
                m_obLogFile = null;
            }
            if (m_bLogToHtmlFile)
            {
                m_obHtmlLog = new rageHtmlLog(Path.ChangeExtension(m_strLogFilenameUsed, ".html"), GetDosCommand(), GetLogAsArray());
            }
            else
            {
                m_obHtmlLog = new rageHtmlLog(null, GetDosCommand(), GetLogAsArray());
            }
            if (m_bRemoveLog)
            {
                File.Delete(m_strLogFilenameUsed);
            }

            m_obStatus = (strError == null) ? new rageStatus() : new rageStatus(strError);
            obStatus = m_obStatus;
        }

        /// <summary>
        /// Reads one output stream of the command line by line on a thread of its own, so the
        /// lines arrive whatever synchronization context the caller runs on.
        /// </summary>
        private Thread StartReader(StreamReader obReader, bool bStdOut)
        {
            Thread obThread = new Thread(delegate()
            {
                string strLine;
                while ((strLine = obReader.ReadLine()) != null)
                {
                    AddLine(strLine, bStdOut);
                }
            });
            obThread.IsBackground = true;
            obThread.Start();
            return obThread;
        }

        /// <summary>
        /// Called on the reading threads for each line.
        /// </summary>
        private void AddLine(string strLine, bool bStdOut)
        {
            lock (m_astrLog)
            {
                m_obLastOutputTime = DateTime.Now;
                m_astrLog.Add(strLine);
                if (bStdOut)
                {
                    m_astrStdOutLog.Add(strLine);
                }
                if (m_obLogFile != null)
                {
                    m_obLogFile.WriteLine(strLine);
                }
                if (m_bEchoToConsole)
                {
                    Console.WriteLine(strLine);
                }
            }
        }
    }
}
