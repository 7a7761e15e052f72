// Stand-in for the alienbrain COM library NAMESPACELib: the namespace helper that runs commands
// on the alienbrain server and reads the properties and children of namespace items. The server
// is a folder (NxNProject.cs): the environment variable ALIENBRAIN_SERVER names it, and each
// project is a subfolder of it. Namespace paths take the forms "\Workspace\Project\folder\file",
// "/Workspace/Project/folder/" and "\Workspace\alienbrain://host/Project/folder/file"; a file's
// versions are the children of "file/History".
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace NAMESPACELib
{
    /// <summary>
    /// The COM interface of the namespace helper.
    /// </summary>
    public interface NxNNamespaceHelper
    {
        string RunCommand(string strPath, string strCommand, string strXml, int iFlags);
        string GetProperty(string strPath, string strName);
        string GetFirstChild(string strPath);
        string GetNextChild(string strParentPath, string strPreviousChild);
    }

    /// <summary>
    /// The creatable COM class behind NxNNamespaceHelper. It keeps the projects loaded with
    /// ProjectLoadEx and the user each was loaded as.
    /// </summary>
    public class NxNNamespaceHelperClass : NxNNamespaceHelper
    {
        private Dictionary<string, string> m_obLoadedProjects = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs one command and returns the reply XML: the root "Command" carries WasSuccessful,
        /// with ParamOut elements for the outputs and an Error element for the reason of a failure.
        /// </summary>
        public string RunCommand(string strPath, string strCommand, string strXml, int iFlags)
        {
            XmlDocument obRequest = new XmlDocument();
            obRequest.LoadXml(strXml);
            Dictionary<string, string> obParams = new Dictionary<string, string>();
            foreach (XmlElement obParam in obRequest.GetElementsByTagName("ParamIn"))
            {
                obParams[obParam.GetAttribute("Name")] = obParam.InnerText;
            }
            List<string> astrHiddenResponses = new List<string>();
            foreach (XmlElement obHide in obRequest.GetElementsByTagName("HideResponseDialog"))
            {
                astrHiddenResponses.Add(obHide.GetAttribute("Name"));
            }

            XmlDocument obReply = new XmlDocument();
            XmlElement obRoot = obReply.CreateElement("Command");
            obRoot.SetAttribute("Name", strCommand);
            obReply.AppendChild(obRoot);
            try
            {
                Dictionary<string, string> obOut = Run(strPath, strCommand, obParams, astrHiddenResponses);
                foreach (KeyValuePair<string, string> obParam in obOut)
                {
                    XmlElement obParamOut = obReply.CreateElement("ParamOut");
                    obParamOut.SetAttribute("Name", obParam.Key);
                    obParamOut.InnerText = obParam.Value;
                    obRoot.AppendChild(obParamOut);
                }
                obRoot.SetAttribute("WasSuccessful", "1");
            }
            catch (Exception e)
            {
                XmlElement obError = obReply.CreateElement("Error");
                obError.InnerText = e.Message;
                obRoot.AppendChild(obError);
                obRoot.SetAttribute("WasSuccessful", "0");
            }
            return obReply.OuterXml;
        }

        private Dictionary<string, string> Run(string strPath, string strCommand, Dictionary<string, string> obParams, List<string> astrHiddenResponses)
        {
            Dictionary<string, string> obOut = new Dictionary<string, string>();
            if (strCommand == "ProjectLoadEx")
            {
                string strName = Param(obParams, "Name");
                NxNProject.Open(ServerFolder(), strName);
                m_obLoadedProjects[strName] = Param(obParams, "Username");
                return obOut;
            }
            if (strCommand == "ProjectUnloadEx")
            {
                if (!m_obLoadedProjects.Remove(Param(obParams, "Name")))
                {
                    throw new Exception("The project " + Param(obParams, "Name") + " is not loaded.");
                }
                return obOut;
            }

            string strItem;
            NxNProject obProject = Resolve(strPath, out strItem);
            if (obProject == null)
            {
                throw new Exception("No loaded project holds " + strPath + ".");
            }
            string strUser = m_obLoadedProjects[obProject.Name];
            switch (strCommand)
            {
                case "SetWorkingPath": obProject.SetWorkingPath(strItem, Param(obParams, "Path")); break;
                case "GetLatest": obProject.GetLatest(strItem); break;
                case "CheckOut": obProject.CheckOut(strItem, strUser, Param(obParams, "CheckOutPath"), Param(obParams, "GetLocal") == "1"); break;
                case "UndoCheckOut": obProject.UndoCheckOut(strItem, Param(obParams, "UpdatePolicy") == "3"); break;
                case "CheckIn": obProject.CheckIn(strItem, strUser, Param(obParams, "Filename"), Param(obParams, "Comment")); break;
                case "Rename": obProject.Rename(strItem, Param(obParams, "Name")); break;
                case "Import": obProject.Import(strItem, strUser, Param(obParams, "LocalPath"), Param(obParams, "Comment")); break;
                case "NxNBranch_GetBranchesForUser": obOut["Branches"] = obProject.GetBranches(); break;
                case "NxNBranch_SetActiveBranches": obProject.SetActiveBranch(Param(obParams, "Handles")); break;
                case "VC_GetVersion":
                    // A file without a version of that label asks the user, unless that answer was
                    // given in advance; no dialogs are shown here.
                    obProject.GetVersion(strItem, Param(obParams, "Label"), Param(obParams, "DestinationPath"), Param(obParams, "Structural") == "1", astrHiddenResponses.Contains("VC_GetVersion_NoVersion"));
                    break;
                default: throw new Exception("The command " + strCommand + " is not known.");
            }
            return obOut;
        }

        /// <summary>
        /// The property of the item, or null when the item or the property does not exist.
        /// </summary>
        public string GetProperty(string strPath, string strName)
        {
            string strItem;
            NxNProject obProject = Resolve(strPath, out strItem);
            if (obProject == null)
            {
                return null;
            }
            if (strName == "UserFolder" && strItem == "")
            {
                return "/Users/" + m_obLoadedProjects[obProject.Name] + "/";
            }
            return obProject.GetProperty(strItem, strName);
        }

        /// <summary>
        /// The first child of a folder or of a file's History; null when it has none, "" when the
        /// path does not exist.
        /// </summary>
        public string GetFirstChild(string strPath)
        {
            return GetNextChild(strPath, null);
        }

        public string GetNextChild(string strParentPath, string strPreviousChild)
        {
            string strItem;
            NxNProject obProject = Resolve(strParentPath, out strItem);
            List<string> astrChildren = (obProject == null) ? null : obProject.GetChildren(strItem);
            if (astrChildren == null)
            {
                return "";
            }
            int iNext = (strPreviousChild == null) ? 0 : astrChildren.IndexOf(strPreviousChild) + 1;
            return (iNext > 0 || strPreviousChild == null) && iNext < astrChildren.Count ? astrChildren[iNext] : null;
        }

        /// <summary>
        /// The loaded project a namespace path lies in, and the path of the item inside it
        /// ("" for the project itself).
        /// </summary>
        private NxNProject Resolve(string strPath, out string strItem)
        {
            List<string> astrParts = new List<string>(strPath.Replace('\\', '/').Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            if (astrParts.Count > 0 && astrParts[0].Equals("Workspace", StringComparison.OrdinalIgnoreCase))
            {
                astrParts.RemoveAt(0);
            }
            if (astrParts.Count > 1 && astrParts[0].EndsWith(":"))
            {
                // "alienbrain://host/Project/...": the scheme and the host name the server.
                astrParts.RemoveRange(0, 2);
            }
            strItem = "";
            if (astrParts.Count == 0 || !m_obLoadedProjects.ContainsKey(astrParts[0]))
            {
                return null;
            }
            strItem = string.Join("/", astrParts.GetRange(1, astrParts.Count - 1).ToArray());
            return NxNProject.Open(ServerFolder(), astrParts[0]);
        }

        private static string ServerFolder()
        {
            string strFolder = Environment.GetEnvironmentVariable("ALIENBRAIN_SERVER");
            if (string.IsNullOrEmpty(strFolder))
            {
                throw new Exception("Set ALIENBRAIN_SERVER to the server folder of the alienbrain stand-in.");
            }
            return strFolder;
        }

        private static string Param(Dictionary<string, string> obParams, string strName)
        {
            string strValue;
            return obParams.TryGetValue(strName, out strValue) ? strValue : "";
        }
    }
}
