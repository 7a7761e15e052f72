// Stand-in for the Perforce server: the depot kept in a folder (depot.bin for the metadata,
// archive/ for the file revisions), with files and their numbered revisions, client workspaces
// (spec, root, view, have list), opened files, numbered changelists, labels and users.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;

namespace PerforceStandIn
{
    [Serializable]
    public class Revision
    {
        public int Rev;
        public int Change;
        public string Action;
        public string Type;
        public long Time;
        public long ModTime;
        public string Digest;
        public long Size;
        public string Archive;
    }

    [Serializable]
    public class DepotFile
    {
        public string Path;
        public List<Revision> Revisions = new List<Revision>();

        public Revision Head
        {
            get { return Revisions[Revisions.Count - 1]; }
        }

        public Revision At(int iRev)
        {
            return (iRev > 0 && iRev <= Revisions.Count) ? Revisions[iRev - 1] : null;
        }
    }

    [Serializable]
    public class FileRev
    {
        public string Path;
        public int Rev;
    }

    [Serializable]
    public class Client
    {
        public string Name;
        public string Owner;
        public string Host;
        public string Description;
        /// <summary>
        /// Null for the "null" root: the client path after //client/ is then the local path.
        /// </summary>
        public string Root;
        public string Options = "noallwrite noclobber nocompress unlocked nomodtime normdir";
        public string LineEnd = "local";
        public List<string> View = new List<string>();
        public long Update;
        public long Access;
        public List<FileRev> Have = new List<FileRev>();
    }

    [Serializable]
    public class Opened
    {
        public string Path;
        public string Client;
        public string User;
        public int Change;
        public string Action;
        public string Type;
        /// <summary>
        /// The revision the edit started from; submit wants it at the head, which resolve gives.
        /// </summary>
        public int BaseRev;
    }

    [Serializable]
    public class Change
    {
        public int Number;
        public string Client;
        public string User;
        public string Status;
        public string Description;
        public long Time;
    }

    [Serializable]
    public class Label
    {
        public string Name;
        public string Owner;
        public string Description;
        public long Update;
        public List<FileRev> Revisions = new List<FileRev>();
    }

    [Serializable]
    public class User
    {
        public string Name;
        public string Email;
        public string FullName;
        public long Access;
    }

    [Serializable]
    public class Depot
    {
        public int NextChange = 1;
        public List<DepotFile> Files = new List<DepotFile>();
        public List<Client> Clients = new List<Client>();
        public List<Opened> OpenedFiles = new List<Opened>();
        public List<Change> Changes = new List<Change>();
        public List<Label> Labels = new List<Label>();
        public List<User> Users = new List<User>();

        [NonSerialized]
        public string Root;

        /// <summary>
        /// Takes the depot's lock (a file made exclusively, so one p4 at a time works on it) and
        /// reads it; a new folder starts an empty depot.
        /// </summary>
        public static Depot Open(string strRoot)
        {
            Directory.CreateDirectory(Path.Combine(strRoot, "archive"));
            string strLock = Path.Combine(strRoot, "depot.lock");
            for (int i = 0; ; i++)
            {
                try
                {
                    new FileStream(strLock, FileMode.CreateNew).Close();
                    break;
                }
                catch (IOException)
                {
                    // A lock older than a minute was left by a p4 that died.
                    if (i > 100 && File.Exists(strLock) && File.GetLastWriteTimeUtc(strLock) < DateTime.UtcNow.AddMinutes(-1))
                    {
                        File.Delete(strLock);
                    }
                    Thread.Sleep(20);
                }
            }

            Depot obDepot = new Depot();
            string strFile = Path.Combine(strRoot, "depot.bin");
            if (File.Exists(strFile))
            {
                using (FileStream obStream = File.OpenRead(strFile))
                {
                    obDepot = (Depot)new BinaryFormatter().Deserialize(obStream);
                }
            }
            obDepot.Root = strRoot;
            return obDepot;
        }

        public void SaveAndClose()
        {
            string strFile = Path.Combine(Root, "depot.bin");
            using (FileStream obStream = File.Create(strFile + ".new"))
            {
                new BinaryFormatter().Serialize(obStream, this);
            }
            File.Copy(strFile + ".new", strFile, true);
            File.Delete(strFile + ".new");
            Close();
        }

        public void Close()
        {
            File.Delete(Path.Combine(Root, "depot.lock"));
        }

        public DepotFile FindFile(string strPath)
        {
            return Files.Find(delegate(DepotFile f) { return f.Path == strPath; });
        }

        public Client FindClient(string strName)
        {
            return Clients.Find(delegate(Client c) { return c.Name == strName; });
        }

        public Change FindChange(int iNumber)
        {
            return Changes.Find(delegate(Change c) { return c.Number == iNumber; });
        }

        public Label FindLabel(string strName)
        {
            return Labels.Find(delegate(Label l) { return l.Name == strName; });
        }

        public string ArchivePath(Revision obRev)
        {
            return Path.Combine(Path.Combine(Root, "archive"), obRev.Archive);
        }

        /// <summary>
        /// Keeps a copy of the local file as the content of a new revision.
        /// </summary>
        public void Store(Revision obRev, string strLocalFile)
        {
            obRev.Archive = Guid.NewGuid().ToString("N");
            File.Copy(strLocalFile, ArchivePath(obRev));
            obRev.Digest = Digest(strLocalFile);
            obRev.Size = new FileInfo(strLocalFile).Length;
            obRev.ModTime = ToUnix(File.GetLastWriteTimeUtc(strLocalFile));
        }

        public static string Digest(string strFile)
        {
            using (MD5 obMd5 = MD5.Create())
            using (FileStream obStream = File.OpenRead(strFile))
            {
                return BitConverter.ToString(obMd5.ComputeHash(obStream)).Replace("-", "");
            }
        }

        public static long ToUnix(DateTime obTime)
        {
            return (long)(obTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        public static string Date(long lTime, bool bWithTime)
        {
            DateTime obTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(lTime).ToLocalTime();
            return obTime.ToString(bWithTime ? "yyyy/MM/dd HH:mm:ss" : "yyyy/MM/dd");
        }

        /// <summary>
        /// A path pattern with the p4 wildcards ("..." any text, "*" any text within one folder)
        /// as a regular expression that captures each wildcard's text.
        /// </summary>
        public static Regex Pattern(string strPattern, bool bIgnoreCase)
        {
            string strRegex = Regex.Escape(strPattern).Replace(@"\.\.\.", "(.*)").Replace(@"\*", "([^/]*)");
            return new Regex("^" + strRegex + "$", bIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }

        /// <summary>
        /// Maps a path through one view line's pair of patterns: the text the wildcards of the
        /// left side matched fills the wildcards of the right side, in order. Null when the left
        /// side does not match.
        /// </summary>
        public static string MapThrough(string strFrom, string strTo, string strPath)
        {
            Match obMatch = Pattern(strFrom, false).Match(strPath);
            if (!obMatch.Success)
            {
                return null;
            }
            StringBuilder obResult = new StringBuilder();
            int iGroup = 1;
            for (int i = 0; i < strTo.Length; i++)
            {
                if (string.CompareOrdinal(strTo, i, "...", 0, 3) == 0 || strTo[i] == '*')
                {
                    obResult.Append(obMatch.Groups[iGroup++].Value);
                    i += (strTo[i] == '*') ? 0 : 2;
                }
                else
                {
                    obResult.Append(strTo[i]);
                }
            }
            return obResult.ToString();
        }
    }
}
