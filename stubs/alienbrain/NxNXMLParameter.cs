// Stand-in for the alienbrain COM library NxNXMLHELPERLib: the XML parameter object that carries
// one command, its input parameters and the reply of the namespace helper.
using System.Collections.Generic;
using System.Xml;

namespace NxNXMLHELPERLib
{
    /// <summary>
    /// The COM interface of the XML parameter object.
    /// </summary>
    public interface NxNXMLParameter
    {
        string Command { get; set; }
        int VerboseLevel { get; set; }
        /// <summary>
        /// Reading gives the request XML; setting stores the reply that WasSuccessful and
        /// get_ParamOut then read.
        /// </summary>
        string XML { get; set; }
        int WasSuccessful { get; }
        void Reset();
        void set_ParamIn(string strName, string strValue);
        string get_ParamOut(string strName);
        void HideResponseDialog(string strResponse, int iAnswer);
        void RestoreDialogs();
    }

    /// <summary>
    /// The creatable COM class behind NxNXMLParameter.
    /// </summary>
    public class NxNXMLParameterClass : NxNXMLParameter
    {
        private string m_strCommand = "";
        private int m_iVerboseLevel;
        private Dictionary<string, string> m_obParamsIn = new Dictionary<string, string>();
        private Dictionary<string, int> m_obHiddenResponses = new Dictionary<string, int>();
        private XmlDocument m_obReply;

        public string Command
        {
            get { return m_strCommand; }
            set { m_strCommand = value; }
        }

        public int VerboseLevel
        {
            get { return m_iVerboseLevel; }
            set { m_iVerboseLevel = value; }
        }

        public string XML
        {
            get
            {
                if (m_obReply != null)
                {
                    return m_obReply.OuterXml;
                }
                XmlDocument obRequest = new XmlDocument();
                XmlElement obCommand = obRequest.CreateElement("Command");
                obCommand.SetAttribute("Name", m_strCommand);
                obCommand.SetAttribute("VerboseLevel", m_iVerboseLevel.ToString());
                obRequest.AppendChild(obCommand);
                foreach (KeyValuePair<string, string> obParam in m_obParamsIn)
                {
                    XmlElement obParamIn = obRequest.CreateElement("ParamIn");
                    obParamIn.SetAttribute("Name", obParam.Key);
                    obParamIn.InnerText = obParam.Value;
                    obCommand.AppendChild(obParamIn);
                }
                foreach (KeyValuePair<string, int> obResponse in m_obHiddenResponses)
                {
                    XmlElement obHide = obRequest.CreateElement("HideResponseDialog");
                    obHide.SetAttribute("Name", obResponse.Key);
                    obHide.SetAttribute("Answer", obResponse.Value.ToString());
                    obCommand.AppendChild(obHide);
                }
                return obRequest.OuterXml;
            }
            set
            {
                m_obReply = new XmlDocument();
                m_obReply.LoadXml(value);
            }
        }

        /// <summary>
        /// 1 when the reply's root carries WasSuccessful="1", else 0.
        /// </summary>
        public int WasSuccessful
        {
            get
            {
                return (m_obReply != null && m_obReply.DocumentElement.GetAttribute("WasSuccessful") == "1") ? 1 : 0;
            }
        }

        public void Reset()
        {
            m_strCommand = "";
            m_obParamsIn.Clear();
            m_obHiddenResponses.Clear();
            m_obReply = null;
        }

        public void set_ParamIn(string strName, string strValue)
        {
            m_obParamsIn[strName] = strValue;
        }

        /// <summary>
        /// The text of the reply's ParamOut element of that name, or "" when there is none.
        /// </summary>
        public string get_ParamOut(string strName)
        {
            if (m_obReply == null)
            {
                return "";
            }
            foreach (XmlElement obParamOut in m_obReply.GetElementsByTagName("ParamOut"))
            {
                if (obParamOut.GetAttribute("Name") == strName)
                {
                    return obParamOut.InnerText;
                }
            }
            return "";
        }

        public void HideResponseDialog(string strResponse, int iAnswer)
        {
            m_obHiddenResponses[strResponse] = iAnswer;
        }

        /// <summary>
        /// No dialogs are shown here, so there is nothing to restore.
        /// </summary>
        public void RestoreDialogs()
        {
        }
    }
}
