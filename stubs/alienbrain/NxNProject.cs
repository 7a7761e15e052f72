// Stand-in for the alienbrain server's store of one project: the folder <server>/<Project>. Each
// branch is a subfolder of it ("Main" is made for a new project) and the file ActiveBranch names
// the branch in use. A branch keeps every version of a file in Versions/<path>/<number>, so the
// folders under Versions are the project's folders, and Items.xml holds the rest: the working
// paths, each file's check-out and its versions, whose attributes are the properties of the
// History children (Version_Num, VersionControl_User, VersionControl_Time,
// VersionControl_Comment, and Label_Name, Label_User, Label_Time, Label_Comment on a labelled
// version).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace NAMESPACELib
{
    internal class NxNProject
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        private string m_strName;
        private string m_strProjectFolder;
        private string m_strBranchFolder;
        private XmlDocument m_obItems = new XmlDocument();

        public string Name
        {
            get { return m_strName; }
        }

        public static NxNProject Open(string strServerFolder, string strName)
        {
            NxNProject obProject = new NxNProject();
            obProject.m_strName = strName;
            obProject.m_strProjectFolder = Path.Combine(strServerFolder, strName);
            if (strName == "" || !Directory.Exists(obProject.m_strProjectFolder))
            {
                throw new Exception("The project " + strName + " does not exist on the server.");
            }
            string strActive = Path.Combine(obProject.m_strProjectFolder, "ActiveBranch");
            string strBranch = File.Exists(strActive) ? File.ReadAllText(strActive).Trim() : "Main";
            obProject.m_strBranchFolder = Path.Combine(obProject.m_strProjectFolder, strBranch);
            Directory.CreateDirectory(Path.Combine(obProject.m_strBranchFolder, "Versions"));
            string strItems = Path.Combine(obProject.m_strBranchFolder, "Items.xml");
            if (File.Exists(strItems))
            {
                obProject.m_obItems.Load(strItems);
            }
            else
            {
                obProject.m_obItems.AppendChild(obProject.m_obItems.CreateElement("Branch"));
            }
            return obProject;
        }

        private void Save()
        {
            m_obItems.Save(Path.Combine(m_strBranchFolder, "Items.xml"));
        }

        private string ServerPath(string strItem)
        {
            return Path.Combine(Path.Combine(m_strBranchFolder, "Versions"), strItem);
        }

        private XmlElement FindFile(string strItem)
        {
            foreach (XmlElement obItem in m_obItems.DocumentElement.GetElementsByTagName("Item"))
            {
                if (obItem.GetAttribute("Path") == strItem) return obItem;
            }
            return null;
        }

        private XmlElement FileItem(string strItem)
        {
            XmlElement obItem = FindFile(strItem);
            if (obItem == null) throw new Exception(strItem + " is not a file of project " + m_strName + ".");
            return obItem;
        }

        private bool IsFolder(string strItem)
        {
            return FindFile(strItem) == null && Directory.Exists(ServerPath(strItem));
        }

        /// <summary>
        /// The files at or under an item; an item that does not exist is an error.
        /// </summary>
        private List<string> FilesUnder(string strItem)
        {
            List<string> astrFiles = new List<string>();
            foreach (XmlElement obItem in m_obItems.DocumentElement.GetElementsByTagName("Item"))
            {
                string strPath = obItem.GetAttribute("Path");
                if (strItem == "" || strPath == strItem || strPath.StartsWith(strItem + "/")) astrFiles.Add(strPath);
            }
            if (astrFiles.Count == 0 && !IsFolder(strItem)) throw new Exception(strItem + " does not exist in project " + m_strName + ".");
            return astrFiles;
        }

        private static XmlElement LatestVersion(XmlElement obItem)
        {
            return (XmlElement)obItem.LastChild;
        }

        private string VersionFile(XmlElement obItem, XmlElement obVersion)
        {
            return Path.Combine(ServerPath(obItem.GetAttribute("Path")), obVersion.GetAttribute("Version_Num"));
        }

        /// <summary>
        /// The local path of an item: the working path set on it or on the nearest folder above
        /// it, followed by the rest of the item's path; null when none is set.
        /// </summary>
        public string LocalPath(string strItem)
        {
            string strFolder = strItem;
            while (true)
            {
                foreach (XmlElement obWorkingPath in m_obItems.DocumentElement.GetElementsByTagName("WorkingPath"))
                {
                    if (obWorkingPath.GetAttribute("Item") == strFolder)
                    {
                        string strRest = strItem.Substring(strFolder.Length).TrimStart('/');
                        return strRest == "" ? obWorkingPath.GetAttribute("Path") : obWorkingPath.GetAttribute("Path").TrimEnd('/', '\\') + "/" + strRest;
                    }
                }
                if (strFolder == "") return null;
                strFolder = strFolder.Contains("/") ? strFolder.Substring(0, strFolder.LastIndexOf('/')) : "";
            }
        }

        /// <summary>
        /// An empty path clears the item's own working path.
        /// </summary>
        public void SetWorkingPath(string strItem, string strLocalPath)
        {
            FilesUnder(strItem);
            foreach (XmlElement obWorkingPath in m_obItems.DocumentElement.GetElementsByTagName("WorkingPath"))
            {
                if (obWorkingPath.GetAttribute("Item") == strItem)
                {
                    m_obItems.DocumentElement.RemoveChild(obWorkingPath);
                    break;
                }
            }
            if (strLocalPath != "")
            {
                XmlElement obWorkingPath = m_obItems.CreateElement("WorkingPath");
                obWorkingPath.SetAttribute("Item", strItem);
                obWorkingPath.SetAttribute("Path", strLocalPath);
                m_obItems.DocumentElement.PrependChild(obWorkingPath);
            }
            Save();
        }

        /// <summary>
        /// Writes a version to a local file, read-only as files not checked out are.
        /// </summary>
        private void WriteLocal(string strVersionFile, string strLocalFile, bool bReadOnly)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strLocalFile));
            if (File.Exists(strLocalFile)) File.SetAttributes(strLocalFile, FileAttributes.Normal);
            File.Copy(strVersionFile, strLocalFile, true);
            File.SetAttributes(strLocalFile, bReadOnly ? FileAttributes.ReadOnly : FileAttributes.Normal);
            Console.WriteLine("Got " + strLocalFile);
        }

        private string LocalPathOrError(string strItem)
        {
            string strLocal = LocalPath(strItem);
            if (strLocal == null) throw new Exception("No working path is set for " + strItem + ".");
            return strLocal;
        }

        public void GetLatest(string strItem)
        {
            foreach (string strFile in FilesUnder(strItem))
            {
                XmlElement obItem = FindFile(strFile);
                WriteLocal(VersionFile(obItem, LatestVersion(obItem)), LocalPathOrError(strFile), obItem.GetAttribute("CheckedOutBy") == "");
            }
        }

        public void CheckOut(string strItem, string strUser, string strCheckOutPath, bool bGetLocal)
        {
            XmlElement obItem = FileItem(strItem);
            string strHolder = obItem.GetAttribute("CheckedOutBy");
            if (strHolder != "" && strHolder != strUser) throw new Exception(strItem + " is checked out by " + strHolder + ".");
            string strLocal = strCheckOutPath != "" ? strCheckOutPath : LocalPathOrError(strItem);
            obItem.SetAttribute("CheckedOutBy", strUser);
            obItem.SetAttribute("CheckOutPath", strLocal);
            Save();
            if (bGetLocal || !File.Exists(strLocal))
            {
                WriteLocal(VersionFile(obItem, LatestVersion(obItem)), strLocal, false);
            }
            File.SetAttributes(strLocal, FileAttributes.Normal);
        }

        /// <summary>
        /// With bReplaceLocal the local file gets the server's latest version back; otherwise a
        /// changed local file keeps its check-out, since nobody is there to be asked.
        /// </summary>
        public void UndoCheckOut(string strItem, bool bReplaceLocal)
        {
            XmlElement obItem = FileItem(strItem);
            if (obItem.GetAttribute("CheckedOutBy") == "") throw new Exception(strItem + " is not checked out.");
            string strLocal = obItem.GetAttribute("CheckOutPath");
            string strLatest = VersionFile(obItem, LatestVersion(obItem));
            if (!bReplaceLocal && File.Exists(strLocal) && Crc(strLocal) != Crc(strLatest))
            {
                Console.WriteLine(strLocal + " has changed, so it stays checked out.");
                return;
            }
            obItem.SetAttribute("CheckedOutBy", "");
            obItem.SetAttribute("CheckOutPath", "");
            Save();
            WriteLocal(strLatest, strLocal, true);
        }

        /// <summary>
        /// Adds the local file as a new version of the item.
        /// </summary>
        private void AddVersion(XmlElement obItem, string strUser, string strLocalFile, string strComment)
        {
            XmlElement obVersion = m_obItems.CreateElement("Version");
            obVersion.SetAttribute("Version_Num", (obItem.ChildNodes.Count + 1).ToString());
            obVersion.SetAttribute("VersionControl_User", strUser);
            obVersion.SetAttribute("VersionControl_Time", DateTime.Now.ToString(TimeFormat));
            obVersion.SetAttribute("VersionControl_Comment", strComment);
            obItem.AppendChild(obVersion);
            string strVersionFile = VersionFile(obItem, obVersion);
            Directory.CreateDirectory(Path.GetDirectoryName(strVersionFile));
            File.Copy(strLocalFile, strVersionFile);
            File.SetAttributes(strLocalFile, FileAttributes.ReadOnly);
            Save();
        }

        public void CheckIn(string strItem, string strUser, string strLocalFile, string strComment)
        {
            XmlElement obItem = FileItem(strItem);
            if (obItem.GetAttribute("CheckedOutBy") != strUser) throw new Exception(strItem + " is not checked out by " + strUser + ".");
            string strLocal = strLocalFile != "" ? strLocalFile : obItem.GetAttribute("CheckOutPath");
            obItem.SetAttribute("CheckedOutBy", "");
            obItem.SetAttribute("CheckOutPath", "");
            AddVersion(obItem, strUser, strLocal, strComment);
        }

        public void Import(string strItem, string strUser, string strLocalFile, string strComment)
        {
            if (strItem == "" || FindFile(strItem) != null || IsFolder(strItem)) throw new Exception(strItem + " already exists in project " + m_strName + ".");
            string strLocal = strLocalFile != "" ? strLocalFile : LocalPathOrError(strItem);
            if (!File.Exists(strLocal)) throw new Exception("The file " + strLocal + " does not exist.");
            XmlElement obItem = m_obItems.CreateElement("Item");
            obItem.SetAttribute("Path", strItem);
            obItem.SetAttribute("CheckedOutBy", "");
            obItem.SetAttribute("CheckOutPath", "");
            m_obItems.DocumentElement.AppendChild(obItem);
            AddVersion(obItem, strUser, strLocal, strComment);
        }

        /// <summary>
        /// A new name with a separator is a whole path in the project ("/Project/folder/name"),
        /// else a new name in the same folder. Files under a renamed folder move with it.
        /// </summary>
        public void Rename(string strItem, string strNewName)
        {
            List<string> astrFiles = FilesUnder(strItem);
            string strNewItem;
            if (strNewName.Contains("/") || strNewName.Contains("\\"))
            {
                strNewItem = strNewName.Replace('\\', '/').Trim('/');
                if (strNewItem.StartsWith(m_strName + "/")) strNewItem = strNewItem.Substring(m_strName.Length + 1);
            }
            else
            {
                strNewItem = (strItem.Contains("/") ? strItem.Substring(0, strItem.LastIndexOf('/') + 1) : "") + strNewName;
            }
            if (strItem == "" || FindFile(strNewItem) != null || Directory.Exists(ServerPath(strNewItem))) throw new Exception("Unable to rename " + strItem + " to " + strNewItem + ".");
            Directory.CreateDirectory(Path.GetDirectoryName(ServerPath(strNewItem)));
            Directory.Move(ServerPath(strItem), ServerPath(strNewItem));
            foreach (string strFile in astrFiles)
            {
                FindFile(strFile).SetAttribute("Path", strNewItem + strFile.Substring(strItem.Length));
            }
            Save();
        }

        /// <summary>
        /// The branches, each folder of the project in name order, as "name|handle|name|handle",
        /// the handle being its place in that order.
        /// </summary>
        public string GetBranches()
        {
            List<string> astrBranches = new List<string>();
            foreach (string strBranch in Branches())
            {
                astrBranches.Add(strBranch);
                astrBranches.Add(((astrBranches.Count + 1) / 2).ToString());
            }
            return string.Join("|", astrBranches.ToArray());
        }

        private List<string> Branches()
        {
            List<string> astrBranches = new List<string>();
            foreach (string strFolder in Directory.GetDirectories(m_strProjectFolder))
            {
                astrBranches.Add(Path.GetFileName(strFolder));
            }
            astrBranches.Sort(StringComparer.Ordinal);
            return astrBranches;
        }

        public void SetActiveBranch(string strHandle)
        {
            int iHandle;
            List<string> astrBranches = Branches();
            if (!int.TryParse(strHandle, out iHandle) || iHandle < 1 || iHandle > astrBranches.Count) throw new Exception("No branch has the handle " + strHandle + ".");
            File.WriteAllText(Path.Combine(m_strProjectFolder, "ActiveBranch"), astrBranches[iHandle - 1]);
        }

        /// <summary>
        /// Writes the latest version of each file whose label contains strLabel into the
        /// destination, below it as the files lie below the item when structural.
        /// </summary>
        public void GetVersion(string strItem, string strLabel, string strDestination, bool bStructural, bool bSkipNoVersion)
        {
            foreach (string strFile in FilesUnder(strItem))
            {
                XmlElement obItem = FindFile(strFile);
                XmlElement obFound = null;
                foreach (XmlElement obVersion in obItem.ChildNodes)
                {
                    if (obVersion.GetAttribute("Label_Name") != "" && obVersion.GetAttribute("Label_Name").Contains(strLabel)) obFound = obVersion;
                }
                if (obFound == null)
                {
                    if (!bSkipNoVersion) throw new Exception(strFile + " has no version labelled " + strLabel + ".");
                    Console.WriteLine(strFile + " has no version labelled " + strLabel + ", skipped.");
                    continue;
                }
                string strRelative = (bStructural && strFile != strItem) ? strFile.Substring(strItem.Length).TrimStart('/') : Path.GetFileName(strFile);
                WriteLocal(VersionFile(obItem, obFound), strDestination.TrimEnd('/', '\\') + "/" + strRelative, true);
            }
        }

        /// <summary>
        /// A folder's items in name order, or the version numbers under "file/History"; null when
        /// the path does not exist.
        /// </summary>
        public List<string> GetChildren(string strItem)
        {
            List<string> astrChildren = new List<string>();
            if (strItem.EndsWith("/History") && FindFile(strItem.Substring(0, strItem.Length - 8)) != null)
            {
                foreach (XmlElement obVersion in FindFile(strItem.Substring(0, strItem.Length - 8)).ChildNodes)
                {
                    astrChildren.Add(obVersion.GetAttribute("Version_Num"));
                }
                return astrChildren;
            }
            if (!IsFolder(strItem)) return null;
            foreach (string strChild in Directory.GetFileSystemEntries(ServerPath(strItem)))
            {
                astrChildren.Add(Path.GetFileName(strChild));
            }
            astrChildren.Sort(StringComparer.Ordinal);
            return astrChildren;
        }

        /// <summary>
        /// The properties rageNXN reads: of a version under "file/History", its attributes; of a
        /// file, its type, author, local path, server and client sizes (SFSZ, CFSZ), CRCs (SCRC,
        /// CCRC) and check-in time (SCIT_Gui); of a folder, its type, local path and an empty
        /// author.
        /// </summary>
        public string GetProperty(string strItem, string strName)
        {
            int iHistory = strItem.LastIndexOf("/History/");
            if (iHistory > 0 && FindFile(strItem.Substring(0, iHistory)) != null)
            {
                foreach (XmlElement obVersion in FindFile(strItem.Substring(0, iHistory)).ChildNodes)
                {
                    if (obVersion.GetAttribute("Version_Num") == strItem.Substring(iHistory + 9) && obVersion.HasAttribute(strName)) return obVersion.GetAttribute(strName);
                }
                return null;
            }
            XmlElement obItem = FindFile(strItem);
            if (obItem == null)
            {
                if (!IsFolder(strItem)) return null;
                switch (strName)
                {
                    case "WkspcItemType": return "Folder";
                    case "LocalPath": return LocalPath(strItem);
                    case "Author": return "";
                    default: return null;
                }
            }
            XmlElement obLatest = LatestVersion(obItem);
            string strLocal = LocalPath(strItem);
            bool bLocal = strLocal != null && File.Exists(strLocal);
            switch (strName)
            {
                case "WkspcItemType": return "File";
                case "LocalPath": return strLocal;
                case "Author": return ((XmlElement)obItem.FirstChild).GetAttribute("VersionControl_User");
                case "SCIT_Gui": return obLatest.GetAttribute("VersionControl_Time");
                case "SFSZ": return new FileInfo(VersionFile(obItem, obLatest)).Length.ToString();
                case "SCRC": return Crc(VersionFile(obItem, obLatest)).ToString();
                case "CFSZ": return bLocal ? new FileInfo(strLocal).Length.ToString() : null;
                case "CCRC": return bLocal ? Crc(strLocal).ToString() : null;
                default: return null;
            }
        }

        /// <summary>
        /// The CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) of a file, as a signed number.
        /// </summary>
        private static int Crc(string strFile)
        {
            uint uCrc = 0xFFFFFFFF;
            foreach (byte b in File.ReadAllBytes(strFile))
            {
                uCrc ^= b;
                for (int i = 0; i < 8; i++) uCrc = (uCrc >> 1) ^ (0xEDB88320 & (uint)-(int)(uCrc & 1));
            }
            return unchecked((int)~uCrc);
        }
    }
}
