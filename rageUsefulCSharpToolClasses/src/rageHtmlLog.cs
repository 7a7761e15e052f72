using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Net;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// The HTML form of a command's log: the command as a heading, then the Prologue, the output
    /// lines and the Epilogue. With a file name the page is written again each time the Prologue
    /// or Epilogue changes, so text added after the command ran still reaches the file.
    /// </summary>
    public class rageHtmlLog
    {
        /// <summary>
        /// Null keeps the log in memory only.
        /// </summary>
        private string m_strFilename;
        private string m_strTitle = "";
        private List<string> m_astrLines = new List<string>();
        private string m_strPrologue = "";
        private string m_strEpilogue = "";

        public rageHtmlLog()
        {
        }

        internal rageHtmlLog(string strFilename, string strTitle, List<string> astrLines)
        {
            m_strFilename = strFilename;
            m_strTitle = strTitle;
            m_astrLines = astrLines;
            Save();
        }

        /// <summary>
        /// HTML put above the output lines.
        /// </summary>
        public string Prologue
        {
            get { return m_strPrologue; }
            set
            {
                m_strPrologue = value;
                Save();
            }
        }

        /// <summary>
        /// HTML put below the output lines.
        /// </summary>
        public string Epilogue
        {
            get { return m_strEpilogue; }
            set
            {
                m_strEpilogue = value;
                Save();
            }
        }

        private void Save()
        {
            if (m_strFilename == null)
            {
                return;
            }

            StringBuilder obHtml = new StringBuilder();
            obHtml.Append("<html><head><title>" + WebUtility.HtmlEncode(m_strTitle) + "</title></head><body>\n");
            obHtml.Append("<h1>" + WebUtility.HtmlEncode(m_strTitle) + "</h1>\n");
            obHtml.Append(m_strPrologue);
            obHtml.Append("<pre>\n");
            foreach (string strLine in m_astrLines)
            {
                obHtml.Append(WebUtility.HtmlEncode(strLine) + "\n");
            }
            obHtml.Append("</pre>\n");
            obHtml.Append(m_strEpilogue);
            obHtml.Append("</body></html>\n");
            File.WriteAllText(m_strFilename, obHtml.ToString());
        }
    }
}
