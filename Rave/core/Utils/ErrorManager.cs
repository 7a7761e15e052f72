using System;
using System.IO;
using System.Windows.Forms;
using Rave.Instance;

namespace Rave.Utils
{
    /// <summary>
    /// Writes Rave's log file and tells the user of errors and information. Called from worker
    /// threads as well as the UI thread, so log writes are serialised.
    /// </summary>
    public static class ErrorManager
    {
        private static readonly object m_LogLock = new object();
        private static string m_LogFilePath;

        /// <summary>
        /// Raised with each line written to the log, on the thread that wrote it.
        /// </summary>
        public static event Action<string> LineWritten;

        /// <summary>
        /// Starts a log file, named after the time Rave started, in the given folder. Until this
        /// is called nothing is logged.
        /// </summary>
        public static void Init(string logDirectoryPath)
        {
            Directory.CreateDirectory(logDirectoryPath);
            m_LogFilePath = Path.Combine(logDirectoryPath, "Rave_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
        }

        public static void WriteToLog(string level, string message)
        {
            WriteToLog(level, message, null);
        }

        public static void WriteToLog(string level, string message, string context)
        {
            if (null == m_LogFilePath)
            {
                return;
            }

            string line = DateTime.Now.ToString("HH:mm:ss") + " [" + level + "] "
                          + (string.IsNullOrEmpty(context) ? string.Empty : context + ": ") + message;
            lock (m_LogLock)
            {
                File.AppendAllText(m_LogFilePath, line + Environment.NewLine);
            }
            Action<string> lineWritten = LineWritten;
            if (null != lineWritten)
            {
                lineWritten(line);
            }
        }

        public static void HandleError(Exception e)
        {
            WriteToLog("Error", e.ToString());
            Show(e.Message, "Error", MessageBoxIcon.Error);
        }

        public static void HandleError(string error)
        {
            HandleError(error, true);
        }

        /// <summary>
        /// Logs the error, and shows it to the user when showMessage is set.
        /// </summary>
        public static void HandleError(string error, bool showMessage)
        {
            WriteToLog("Error", error);
            if (showMessage)
            {
                Show(error, "Error", MessageBoxIcon.Error);
            }
        }

        public static void HandleInfo(string info)
        {
            WriteToLog("Info", info);
            Show(info, "Information", MessageBoxIcon.Information);
        }

        private static void Show(string text, string caption, MessageBoxIcon icon)
        {
            MessageBox.Show(RaveInstance.ActiveWindow, text, caption, MessageBoxButtons.OK, icon);
        }
    }
}
