using System.Collections.Generic;
using System.IO;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// The log file of the command rageExecuteCommand is running. In real time the lines go to
    /// the file as they come and are flushed after every so many lines; otherwise the file is
    /// written once, from the command's log, when the command has finished.
    /// </summary>
    internal class rageLogFile
    {
        private string m_strFilename;
        private bool m_bUpdateInRealTime;
        private int m_iUpdateAfterEverySoManyLines;
        private int m_iLinesSinceUpdate;
        private StreamWriter m_obWriter;

        public rageLogFile(string strFilename, bool bUpdateInRealTime, int iUpdateAfterEverySoManyLines)
        {
            m_strFilename = strFilename;
            m_bUpdateInRealTime = bUpdateInRealTime;
            m_iUpdateAfterEverySoManyLines = iUpdateAfterEverySoManyLines;
            if (m_bUpdateInRealTime)
            {
                m_obWriter = new StreamWriter(m_strFilename, false);
            }
        }

        public void WriteLine(string strLine)
        {
            if (!m_bUpdateInRealTime)
            {
                return;
            }

            m_obWriter.WriteLine(strLine);
            m_iLinesSinceUpdate++;
            if (m_iLinesSinceUpdate >= m_iUpdateAfterEverySoManyLines)
            {
                m_obWriter.Flush();
                m_iLinesSinceUpdate = 0;
            }
        }

        public void Close(List<string> astrLog)
        {
            if (m_bUpdateInRealTime)
            {
                m_obWriter.Close();
            }
            else
            {
                File.WriteAllLines(m_strFilename, astrLog.ToArray());
            }
        }
    }
}
