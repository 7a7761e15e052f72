// Stand-in for the alienbrain COM library NAMESPACELib: the namespace helper that runs commands
// on the alienbrain server and reads the properties and children of namespace items. The
// folder-backed server behind it is not written yet: every call reports that.
using System;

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
    /// The creatable COM class behind NxNNamespaceHelper.
    /// </summary>
    public class NxNNamespaceHelperClass : NxNNamespaceHelper
    {
        public string RunCommand(string strPath, string strCommand, string strXml, int iFlags)
        {
            throw new NotImplementedException("The alienbrain server stand-in is not written yet.");
        }

        public string GetProperty(string strPath, string strName)
        {
            throw new NotImplementedException("The alienbrain server stand-in is not written yet.");
        }

        public string GetFirstChild(string strPath)
        {
            throw new NotImplementedException("The alienbrain server stand-in is not written yet.");
        }

        public string GetNextChild(string strParentPath, string strPreviousChild)
        {
            throw new NotImplementedException("The alienbrain server stand-in is not written yet.");
        }
    }
}
