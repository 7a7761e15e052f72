// Stand-in for the Perforce command line p4, over the depot folder of Depot.cs. It answers the
// subcommands and flags the project runs: dirs, files, fstat, sync [-f] [-n], have, where,
// changes [-m] [-s] [-c], labels, edit [-c], add [-f] [-t], delete, revert [-a] [-c],
// change -i / -d, submit -c [-d], resolve -ay, users, client -i, workspaces, workspace -o,
// diff -f -t -sl, and tag -l to make labels; the global options -c, -p, -u and -ztag. Messages go
// to stderr; an error makes the exit code 1, a warning (such as "file(s) not on client.") does not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PerforceStandIn
{
    /// <summary>
    /// Acts as the p4 command line over a depot kept in a local folder. Run reads the client, user
    /// and port from the environment and the global options, then opens the Depot, which takes its
    /// lock. It records the user's access, runs one subcommand, then saves the depot and frees the
    /// lock. If anything throws, it frees the lock without saving and reports the message as an
    /// error. Every command shares the open depot, the client and user names, the -ztag switch and
    /// the exit code. File arguments go from local, client or depot syntax to a depot pattern
    /// through ParseSpec. Match turns that pattern into depot paths, TargetRev picks the revision
    /// for each, and Record or Tagged prints each result. An Error sets the exit code to 1, while a
    /// Warn leaves it at 0.
    /// </summary>
    public class Program
    {
        private Depot m_depot;
        private string m_strClient;
        private string m_strUser;
        private bool m_bTagged;
        private int m_iExitCode;
        private long m_lNow = Depot.ToUnix(DateTime.UtcNow);

        public static int Main(string[] args)
        {
            return new Program().Run(args);
        }

        private int Run(string[] args)
        {
            // P4PORT, or -p, names no server here. When it holds a slash or backslash it is taken
            // as the depot folder itself. Otherwise the folder comes from P4ROOT, so a host:port
            // value alone fails with the P4ROOT message. Real p4 instead connects to the server at
            // P4PORT and does not read P4ROOT.
            string strPort = Environment.GetEnvironmentVariable("P4PORT");
            m_strClient = Environment.GetEnvironmentVariable("P4CLIENT");
            m_strUser = Environment.GetEnvironmentVariable("P4USER");
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("-"); i++)
            {
                // Only -c, -p, -u and -ztag (or -z tag) are read. Any other leading option ends
                // the run with "Invalid option" and exit code 1, including ones real p4 accepts
                // such as -d, -x, -P or -H. A value flag given as the last argument makes
                // args[++i] run past the end, which throws before the depot is opened.
                if (args[i] == "-c") m_strClient = args[++i];
                else if (args[i] == "-p") strPort = args[++i];
                else if (args[i] == "-u") m_strUser = args[++i];
                else if (args[i] == "-ztag") m_bTagged = true;
                else if (args[i] == "-z" && i + 1 < args.Length && args[i + 1] == "tag") { m_bTagged = true; i++; }
                else { Console.Error.WriteLine("Invalid option: " + args[i] + "."); return 1; }
            }
            if (string.IsNullOrEmpty(m_strClient)) m_strClient = Environment.MachineName.ToLower();
            if (string.IsNullOrEmpty(m_strUser)) m_strUser = Environment.GetEnvironmentVariable("USERNAME") ?? Environment.GetEnvironmentVariable("USER") ?? "user";
            if (i == args.Length)
            {
                Console.WriteLine("Usage: p4 [ -c client -p port -u user -ztag ] command [ arg ... ]");
                return 0;
            }

            // A port that is a path names the depot folder; a host:port leaves it to P4ROOT.
            string strRoot = (strPort != null && (strPort.Contains("/") || strPort.Contains("\\"))) ? strPort : Environment.GetEnvironmentVariable("P4ROOT");
            if (string.IsNullOrEmpty(strRoot))
            {
                Console.Error.WriteLine("Perforce client error: set P4ROOT to the depot folder of the Perforce stand-in.");
                return 1;
            }

            string strCommand = args[i];
            List<string> astrArgs = new List<string>(args).GetRange(i + 1, args.Length - i - 1);
            m_depot = Depot.Open(strRoot);
            try
            {
                TouchUser();
                // Only the subcommands in this switch are answered. Others that real p4 has, such
                // as opened, info, print, integrate, label or client -d, fall to the default
                // branch. That branch gives the unknown-command error, and the depot is still
                // saved afterwards.
                switch (strCommand)
                {
                    case "dirs": Dirs(astrArgs); break;
                    case "files": Files(astrArgs); break;
                    case "fstat": Fstat(astrArgs); break;
                    case "sync": Sync(astrArgs); break;
                    case "have": Have(astrArgs); break;
                    case "where": Where(astrArgs); break;
                    case "changes": Changes(astrArgs); break;
                    case "labels": Labels(astrArgs); break;
                    case "tag": Tag(astrArgs); break;
                    case "edit": Edit(astrArgs); break;
                    case "add": Add(astrArgs); break;
                    case "delete": Delete(astrArgs); break;
                    case "revert": Revert(astrArgs); break;
                    case "change": ChangeCommand(astrArgs); break;
                    case "submit": Submit(astrArgs); break;
                    case "resolve": Resolve(astrArgs); break;
                    case "users": Users(); break;
                    case "client": case "workspace": ClientCommand(astrArgs); break;
                    case "clients": case "workspaces": Workspaces(); break;
                    case "diff": Diff(astrArgs); break;
                    default: Error("Unknown command.  Try 'p4 help' for info."); break;
                }
                m_depot.SaveAndClose();
            }
            catch (Exception ex)
            {
                m_depot.Close();
                Error(ex.Message);
            }
            return m_iExitCode;
        }

        #region Output

        /// <summary>
        /// One result: its plain line, or with -ztag its fields as "... name value" lines and a
        /// blank line.
        /// </summary>
        private void Record(string strText, params string[] astrFields)
        {
            if (!m_bTagged)
            {
                Console.WriteLine(strText);
                return;
            }
            Tagged(astrFields);
        }

        private static void Tagged(params string[] astrFields)
        {
            for (int i = 0; i + 1 < astrFields.Length; i += 2)
            {
                if (astrFields[i + 1] != null)
                {
                    Console.WriteLine("... " + astrFields[i] + " " + astrFields[i + 1]);
                }
            }
            Console.WriteLine();
        }

        private void Warn(string strMessage)
        {
            Console.Error.WriteLine(strMessage);
        }

        private void Error(string strMessage)
        {
            Console.Error.WriteLine(strMessage);
            m_iExitCode = 1;
        }

        #endregion

        #region Clients, paths and revisions

        private void TouchUser()
        {
            User obUser = m_depot.Users.Find(delegate(User u) { return u.Name == m_strUser; });
            if (obUser == null)
            {
                obUser = new User();
                obUser.Name = m_strUser;
                obUser.Email = m_strUser + "@" + Environment.MachineName.ToLower();
                obUser.FullName = m_strUser;
                m_depot.Users.Add(obUser);
            }
            obUser.Access = m_lNow;
        }

        private Client CurrentClient()
        {
            return m_depot.FindClient(m_strClient);
        }

        private static string Unescape(string strPath)
        {
            return strPath.Replace("%40", "@").Replace("%23", "#").Replace("%2A", "*").Replace("%25", "%");
        }

        private static string Escape(string strPath)
        {
            return strPath.Replace("%", "%25").Replace("@", "%40").Replace("#", "%23").Replace("*", "%2A");
        }

        private static string Root(Client obClient)
        {
            return obClient.Root == null ? null : obClient.Root.Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>
        /// The client path of a local path (p4 syntax, escaped), or null outside the root.
        /// </summary>
        private static string LocalToClient(Client obClient, string strLocal)
        {
            strLocal = strLocal.Replace('\\', '/');
            string strRoot = Root(obClient);
            if (strRoot == null)
            {
                return "//" + obClient.Name + "/" + strLocal;
            }
            if (!strLocal.StartsWith(strRoot + "/", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return "//" + obClient.Name + "/" + strLocal.Substring(strRoot.Length + 1);
        }

        private static string ClientToLocal(Client obClient, string strClientPath)
        {
            string strRest = Unescape(strClientPath.Substring(obClient.Name.Length + 3));
            string strRoot = Root(obClient);
            return strRoot == null ? strRest : strRoot + "/" + strRest;
        }

        private static string[] ViewLine(string strLine)
        {
            List<string> astrParts = new List<string>();
            foreach (string strPart in strLine.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                astrParts.Add(strPart.Trim('"'));
            }
            return astrParts.Count == 2 ? astrParts.ToArray() : null;
        }

        /// <summary>
        /// Maps a depot path to a client path, or the other way round: the last view line that
        /// matches decides, and a line starting with "-" leaves the path out.
        /// </summary>
        private static string MapView(Client obClient, string strPath, bool bDepotToClient)
        {
            string strResult = null;
            foreach (string strLine in obClient.View)
            {
                string[] astrPair = ViewLine(strLine);
                if (astrPair == null)
                {
                    continue;
                }
                bool bExclude = astrPair[0].StartsWith("-");
                string strDepot = astrPair[0].TrimStart('-', '+');
                string strMapped = bDepotToClient ? Depot.MapThrough(strDepot, astrPair[1], strPath) : Depot.MapThrough(astrPair[1], strDepot, strPath);
                if (strMapped != null)
                {
                    strResult = bExclude ? null : strMapped;
                }
            }
            return strResult;
        }

        /// <summary>
        /// The local path of a depot file in the current client, or null when it is not mapped.
        /// </summary>
        private string DepotToLocal(string strDepotPath)
        {
            Client obClient = CurrentClient();
            string strClientPath = obClient == null ? null : MapView(obClient, strDepotPath, true);
            return strClientPath == null ? null : ClientToLocal(obClient, strClientPath);
        }

        /// <summary>
        /// A file argument: its path in depot syntax (wildcards kept) and its revision part.
        /// Local paths are taken from the working folder and go through the client view.
        /// </summary>
        private class FileSpec
        {
            public string Arg;
            public string DepotPattern;
            // The client-syntax path, for one wider than a single view line (no DepotPattern).
            public string ClientPattern;
            public string RevSpec = "";
        }

        private FileSpec ParseSpec(string strArg, bool bWithRevision)
        {
            FileSpec obSpec = new FileSpec();
            obSpec.Arg = strArg;
            string strPath = strArg;
            int iRev = bWithRevision ? strArg.IndexOfAny(new char[] { '#', '@' }) : -1;
            if (iRev >= 0)
            {
                obSpec.RevSpec = strArg.Substring(iRev);
                strPath = strArg.Substring(0, iRev);
            }
            Client obClient = CurrentClient();
            if (strPath.Length == 0)
            {
                // A revision alone, such as "#have", names the whole workspace.
                strPath = "//" + m_strClient + "/...";
            }
            if (!strPath.StartsWith("//"))
            {
                strPath = LocalToClient(obClient ?? new Client(), Path.GetFullPath(strPath));
                if (obClient == null || strPath == null)
                {
                    return obSpec;
                }
            }
            if (obClient != null && strPath.StartsWith("//" + obClient.Name + "/"))
            {
                obSpec.ClientPattern = strPath;
                strPath = MapView(obClient, strPath, false);
            }
            obSpec.DepotPattern = strPath;
            return obSpec;
        }

        /// <summary>
        /// The depot files a spec names, with the files opened for add that have no revision yet.
        /// </summary>
        private List<string> Match(FileSpec obSpec)
        {
            List<string> astrPaths = new List<string>();
            if (obSpec.DepotPattern == null && obSpec.ClientPattern == null)
            {
                return astrPaths;
            }
            System.Text.RegularExpressions.Regex obPattern = Depot.Pattern(obSpec.DepotPattern ?? obSpec.ClientPattern, false);
            // A client path that no one view line maps is matched against each file's client path.
            Predicate<string> obMatches = delegate(string p) { return obPattern.IsMatch((obSpec.DepotPattern != null ? p : MapView(CurrentClient(), p, true)) ?? ""); };
            foreach (DepotFile obFile in m_depot.Files)
            {
                if (obMatches(obFile.Path)) astrPaths.Add(obFile.Path);
            }
            foreach (Opened obOpened in m_depot.OpenedFiles)
            {
                if (obOpened.Client == m_strClient && obMatches(obOpened.Path) && !astrPaths.Contains(obOpened.Path)) astrPaths.Add(obOpened.Path);
            }
            astrPaths.Sort(string.CompareOrdinal);
            return astrPaths;
        }

        private FileRev FindHave(string strPath)
        {
            Client obClient = CurrentClient();
            return obClient == null ? null : obClient.Have.Find(delegate(FileRev h) { return h.Path == strPath; });
        }

        private int HaveRev(string strPath)
        {
            FileRev obHave = FindHave(strPath);
            return obHave == null ? 0 : obHave.Rev;
        }

        private Opened FindOpened(string strPath)
        {
            return m_depot.OpenedFiles.Find(delegate(Opened o) { return o.Path == strPath && o.Client == m_strClient; });
        }

        /// <summary>
        /// The revision a revision part names for a file: #head (or nothing), #have, #none, #N,
        /// @label or @change; 0 for none.
        /// </summary>
        private int TargetRev(DepotFile obFile, string strRevSpec)
        {
            if (strRevSpec == "" || strRevSpec == "#head") return obFile.Revisions.Count;
            if (strRevSpec == "#have") return HaveRev(obFile.Path);
            if (strRevSpec == "#none") return 0;
            if (strRevSpec.StartsWith("#")) return Math.Min(int.Parse(strRevSpec.Substring(1)), obFile.Revisions.Count);
            int iChange;
            if (int.TryParse(strRevSpec.Substring(1), out iChange))
            {
                int iRev = 0;
                foreach (Revision obRev in obFile.Revisions)
                {
                    if (obRev.Change <= iChange) iRev = obRev.Rev;
                }
                return iRev;
            }
            Label obLabel = m_depot.FindLabel(strRevSpec.Substring(1));
            FileRev obTagged = obLabel == null ? null : obLabel.Revisions.Find(delegate(FileRev r) { return r.Path == obFile.Path; });
            return obTagged == null ? 0 : obTagged.Rev;
        }

        private bool AllWrite()
        {
            Client obClient = CurrentClient();
            return obClient != null && (" " + obClient.Options + " ").Contains(" allwrite ");
        }

        /// <summary>
        /// Writes a revision's content to the local file, read-only unless the client has
        /// allwrite, with the revision's time when the client has modtime.
        /// </summary>
        private void WriteLocal(Revision obRev, string strLocal)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strLocal));
            if (File.Exists(strLocal))
            {
                File.SetAttributes(strLocal, FileAttributes.Normal);
            }
            File.Copy(m_depot.ArchivePath(obRev), strLocal, true);
            if ((" " + CurrentClient().Options + " ").Contains(" modtime "))
            {
                File.SetLastWriteTimeUtc(strLocal, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(obRev.ModTime));
            }
            File.SetAttributes(strLocal, AllWrite() ? FileAttributes.Normal : FileAttributes.ReadOnly);
        }

        private void SetHave(string strPath, int iRev)
        {
            Client obClient = CurrentClient();
            obClient.Have.RemoveAll(delegate(FileRev h) { return h.Path == strPath; });
            if (iRev > 0)
            {
                FileRev obHave = new FileRev();
                obHave.Path = strPath;
                obHave.Rev = iRev;
                obClient.Have.Add(obHave);
            }
        }

        /// <summary>
        /// Splits leading flags (with the value of those in astrWithValue) from the file
        /// arguments.
        /// </summary>
        private static Dictionary<string, string> Flags(List<string> astrArgs, params string[] astrWithValue)
        {
            Dictionary<string, string> obFlags = new Dictionary<string, string>();
            while (astrArgs.Count > 0 && astrArgs[0].StartsWith("-") && astrArgs[0].Length > 1)
            {
                string strFlag = Pop(astrArgs);
                string strGlued = strFlag.Substring(0, 2);
                if (strFlag.Length > 2 && Array.IndexOf(astrWithValue, strGlued) >= 0)
                {
                    // A value written onto its flag, as in "-m1".
                    obFlags[strGlued] = strFlag.Substring(2);
                    continue;
                }
                obFlags[strFlag] = (Array.IndexOf(astrWithValue, strFlag) >= 0 && astrArgs.Count > 0) ? Pop(astrArgs) : "";
            }
            return obFlags;
        }

        private static string Pop(List<string> astrArgs)
        {
            string strValue = astrArgs[0];
            astrArgs.RemoveAt(0);
            return strValue;
        }

        #endregion

        #region Listing commands

        private void Dirs(List<string> astrArgs)
        {
            foreach (string strArg in astrArgs)
            {
                FileSpec obSpec = ParseSpec(strArg, true);
                List<string> astrDirs = new List<string>();
                if (obSpec.DepotPattern != null)
                {
                    System.Text.RegularExpressions.Regex obPattern = Depot.Pattern(obSpec.DepotPattern, false);
                    foreach (DepotFile obFile in m_depot.Files)
                    {
                        if (obFile.Head.Action == "delete") continue;
                        for (int iSlash = obFile.Path.IndexOf('/', 2); iSlash > 0; iSlash = obFile.Path.IndexOf('/', iSlash + 1))
                        {
                            string strDir = obFile.Path.Substring(0, iSlash);
                            if (obPattern.IsMatch(strDir) && !astrDirs.Contains(strDir)) astrDirs.Add(strDir);
                        }
                    }
                }
                astrDirs.Sort(string.CompareOrdinal);
                foreach (string strDir in astrDirs)
                {
                    Record(strDir, "dir", strDir);
                }
                if (astrDirs.Count == 0)
                {
                    Warn(strArg + " - no such file(s).");
                }
            }
        }

        private void Files(List<string> astrArgs)
        {
            foreach (string strArg in astrArgs)
            {
                FileSpec obSpec = ParseSpec(strArg, true);
                int iFound = 0;
                foreach (string strPath in Match(obSpec))
                {
                    DepotFile obFile = m_depot.FindFile(strPath);
                    Revision obRev = obFile == null ? null : obFile.At(TargetRev(obFile, obSpec.RevSpec));
                    if (obRev == null) continue;
                    iFound++;
                    Record(strPath + "#" + obRev.Rev + " - " + obRev.Action + " change " + obRev.Change + " (" + obRev.Type + ")",
                        "depotFile", strPath, "rev", obRev.Rev.ToString(), "change", obRev.Change.ToString(), "action", obRev.Action, "type", obRev.Type, "time", obRev.Time.ToString());
                }
                if (iFound == 0) Warn(strArg + " - no such file(s).");
            }
        }

        /// <summary>
        /// fstat prints tagged fields whether or not -ztag is given; -Ol adds fileSize and digest.
        /// </summary>
        private void Fstat(List<string> astrArgs)
        {
            // Only -Ol changes the output. Other fstat flags real p4 reads, such as -T to pick
            // fields, -F to filter or -m to limit, are taken off the arguments and ignored, so
            // every field is printed for every match.
            Dictionary<string, string> obFlags = Flags(astrArgs);
            foreach (string strArg in astrArgs)
            {
                FileSpec obSpec = ParseSpec(strArg, true);
                int iFound = 0;
                foreach (string strPath in Match(obSpec))
                {
                    DepotFile obFile = m_depot.FindFile(strPath);
                    Revision obHead = obFile == null ? null : obFile.At(TargetRev(obFile, obSpec.RevSpec));
                    Opened obOpened = FindOpened(strPath);
                    if (obHead == null && obOpened == null) continue;
                    iFound++;
                    string strLocal = DepotToLocal(strPath);
                    int iHave = HaveRev(strPath);
                    bool bLong = obFlags.ContainsKey("-Ol") && obHead != null;
                    List<string> astrFields = new List<string> { "depotFile", strPath, "clientFile", strLocal, "isMapped", strLocal != null ? "" : null,
                        "headAction", obHead == null ? null : obHead.Action, "headType", obHead == null ? null : obHead.Type,
                        "headTime", obHead == null ? null : obHead.Time.ToString(), "headRev", obHead == null ? null : obHead.Rev.ToString(),
                        "headChange", obHead == null ? null : obHead.Change.ToString(), "headModTime", obHead == null ? null : obHead.ModTime.ToString(),
                        "haveRev", iHave > 0 ? iHave.ToString() : null,
                        "action", obOpened == null ? null : obOpened.Action, "change", obOpened == null ? null : (obOpened.Change == 0 ? "default" : obOpened.Change.ToString()),
                        "fileSize", bLong ? obHead.Size.ToString() : null, "digest", bLong ? obHead.Digest : null };
                    // The other workspaces that have the file open: their count, then each as user@client.
                    List<Opened> aobOthers = m_depot.OpenedFiles.FindAll(delegate(Opened o) { return o.Path == strPath && o.Client != m_strClient; });
                    astrFields.AddRange(new string[] { "otherOpen", aobOthers.Count > 0 ? aobOthers.Count.ToString() : null });
                    for (int i = 0; i < aobOthers.Count; i++)
                    {
                        astrFields.AddRange(new string[] { "otherOpen" + i, aobOthers[i].User + "@" + aobOthers[i].Client });
                    }
                    Tagged(astrFields.ToArray());
                }
                if (iFound == 0) Warn(strArg + " - no such file(s).");
            }
        }

        private void Have(List<string> astrArgs)
        {
            foreach (string strArg in astrArgs)
            {
                int iFound = 0;
                foreach (string strPath in Match(ParseSpec(strArg, true)))
                {
                    int iHave = HaveRev(strPath);
                    if (iHave == 0) continue;
                    iFound++;
                    string strLocal = DepotToLocal(strPath);
                    Record(strPath + "#" + iHave + " - " + strLocal, "depotFile", strPath, "clientFile", MapView(CurrentClient(), strPath, true), "path", strLocal, "haveRev", iHave.ToString());
                }
                if (iFound == 0) Warn(strArg + " - file(s) not on client.");
            }
        }

        /// <summary>
        /// Maps the path itself, file or not: depot path, client path, local path.
        /// </summary>
        private void Where(List<string> astrArgs)
        {
            Client obClient = CurrentClient();
            foreach (string strArg in astrArgs)
            {
                FileSpec obSpec = ParseSpec(strArg, false);
                string strClientPath = (obClient == null || obSpec.DepotPattern == null) ? null : MapView(obClient, obSpec.DepotPattern, true);
                if (strClientPath == null)
                {
                    Warn(strArg + " - file(s) not in client view.");
                    continue;
                }
                string strLocal = ClientToLocal(obClient, strClientPath);
                Record(obSpec.DepotPattern + " " + strClientPath + " " + strLocal, "depotFile", obSpec.DepotPattern, "clientFile", strClientPath, "path", strLocal);
            }
        }

        /// <summary>
        /// Submitted changes that hold a revision of the named files up to the revision asked for
        /// (all of them without files); pending changes with -s pending. Newest first.
        /// </summary>
        private void Changes(List<string> astrArgs)
        {
            // -l and -L, which in real p4 give the full or longer description, are not read as
            // taking a value. They are accepted and ignored, and the plain line always cuts the
            // first description line to 31 characters. With -ztag, the desc field carries the
            // whole description.
            Dictionary<string, string> obFlags = Flags(astrArgs, "-m", "-s", "-c", "-u");
            List<Change> aobChanges = new List<Change>();
            foreach (Change obChange in m_depot.Changes)
            {
                if (obFlags.ContainsKey("-s") && obChange.Status != obFlags["-s"]) continue;
                if (obFlags.ContainsKey("-c") && obChange.Client != obFlags["-c"]) continue;
                if (obFlags.ContainsKey("-u") && obChange.User != obFlags["-u"]) continue;
                bool bTouches = astrArgs.Count == 0;
                foreach (string strArg in astrArgs)
                {
                    FileSpec obSpec = ParseSpec(strArg, true);
                    foreach (string strPath in Match(obSpec))
                    {
                        DepotFile obFile = m_depot.FindFile(strPath);
                        int iUpTo = obFile == null ? 0 : TargetRev(obFile, obSpec.RevSpec);
                        for (int iRev = 1; iRev <= iUpTo; iRev++)
                        {
                            bTouches |= obFile.At(iRev).Change == obChange.Number;
                        }
                    }
                }
                if (bTouches) aobChanges.Add(obChange);
            }
            aobChanges.Sort(delegate(Change a, Change b) { return b.Number.CompareTo(a.Number); });
            int iMax = obFlags.ContainsKey("-m") ? int.Parse(obFlags["-m"]) : aobChanges.Count;
            for (int i = 0; i < aobChanges.Count && i < iMax; i++)
            {
                Change obChange = aobChanges[i];
                string strDesc = obChange.Description.Split('\n')[0];
                Record("Change " + obChange.Number + " on " + Depot.Date(obChange.Time, false) + " by " + obChange.User + "@" + obChange.Client + (obChange.Status == "pending" ? " *pending*" : "") + " '" + (strDesc.Length > 31 ? strDesc.Substring(0, 31) : strDesc) + " '",
                    "change", obChange.Number.ToString(), "time", obChange.Time.ToString(), "user", obChange.User, "client", obChange.Client, "status", obChange.Status, "desc", obChange.Description);
            }
        }

        private void Labels(List<string> astrArgs)
        {
            List<string> astrPaths = new List<string>();
            foreach (string strArg in astrArgs)
            {
                astrPaths.AddRange(Match(ParseSpec(strArg, true)));
            }
            foreach (Label obLabel in m_depot.Labels)
            {
                if (astrArgs.Count > 0 && !obLabel.Revisions.Exists(delegate(FileRev r) { return astrPaths.Contains(r.Path); })) continue;
                Record("Label " + obLabel.Name + " " + Depot.Date(obLabel.Update, false) + " '" + obLabel.Description + " '",
                    "label", obLabel.Name, "Update", obLabel.Update.ToString(), "Owner", obLabel.Owner, "Description", obLabel.Description);
            }
        }

        private void Users()
        {
            m_depot.Users.Sort(delegate(User a, User b) { return string.CompareOrdinal(a.Name, b.Name); });
            foreach (User obUser in m_depot.Users)
            {
                Record(obUser.Name + " <" + obUser.Email + "> (" + obUser.FullName + ") accessed " + Depot.Date(obUser.Access, false),
                    "User", obUser.Name, "Email", obUser.Email, "FullName", obUser.FullName, "Access", obUser.Access.ToString());
            }
        }

        #endregion

        #region Workspace commands

        /// <summary>
        /// Brings the workspace's files to the revisions asked for (the head by default): adds,
        /// updates and deletes local files and the have list; -n only says what it would do, -f
        /// also rewrites files the workspace already has. Opened files are left alone.
        /// </summary>
        private void Sync(List<string> astrArgs)
        {
            // Only -n and -f are acted on. Other sync flags real p4 has, such as -k (update the
            // have list without touching files) or -q (quiet), are taken off the arguments and
            // ignored. A -k here therefore still writes and deletes local files.
            Dictionary<string, string> obFlags = Flags(astrArgs);
            bool bPreview = obFlags.ContainsKey("-n");
            bool bForce = obFlags.ContainsKey("-f");
            if (astrArgs.Count == 0) astrArgs.Add("//" + m_strClient + "/...");
            if (CurrentClient() == null)
            {
                Error("Client '" + m_strClient + "' unknown - use 'client' command to create it.");
                return;
            }
            foreach (string strArg in astrArgs)
            {
                FileSpec obSpec = ParseSpec(strArg, true);
                int iDone = 0;
                foreach (string strPath in Match(obSpec))
                {
                    DepotFile obFile = m_depot.FindFile(strPath);
                    string strLocal = DepotToLocal(strPath);
                    if (obFile == null || strLocal == null) continue;
                    int iHave = HaveRev(strPath);
                    int iTarget = TargetRev(obFile, obSpec.RevSpec);
                    if (iTarget > 0 && obFile.At(iTarget).Action == "delete") iTarget = 0;
                    if (iTarget == iHave && (!bForce || iHave == 0)) continue;
                    iDone++;
                    if (FindOpened(strPath) != null)
                    {
                        Warn(strPath + "#" + iTarget + " - is opened and not being changed");
                        continue;
                    }
                    string strAction = iTarget == 0 ? "deleted" : (iHave == 0 ? "added" : (iHave == iTarget ? "refreshed" : "updated"));
                    string strText = iTarget == 0 ? "deleted as" : (iHave == 0 ? "added as" : (iHave == iTarget ? "refreshing" : "updating"));
                    Record(strPath + "#" + (iTarget == 0 ? iHave : iTarget) + " - " + strText + " " + strLocal,
                        "depotFile", strPath, "clientFile", strLocal, "rev", iTarget.ToString(), "action", strAction);
                    if (bPreview) continue;
                    if (iTarget == 0)
                    {
                        if (File.Exists(strLocal))
                        {
                            File.SetAttributes(strLocal, FileAttributes.Normal);
                            File.Delete(strLocal);
                        }
                    }
                    else
                    {
                        WriteLocal(obFile.At(iTarget), strLocal);
                    }
                    SetHave(strPath, iTarget);
                }
                if (iDone == 0) Warn(strArg + " - file(s) up-to-date.");
            }
        }

        /// <summary>
        /// Reports for each file the workspace has whether the local file is the same as the
        /// revision it has ("same", "diff" or "missing"); only the -sl form is answered.
        /// </summary>
        private void Diff(List<string> astrArgs)
        {
            // All flags are dropped unread, so every diff form answers as -sl would. It prints
            // "same", "diff" or "missing" per file and never prints differences. Real p4 diff
            // without -s flags prints the content differences, and -f or -t change what it
            // compares.
            Flags(astrArgs);
            foreach (string strArg in astrArgs)
            {
                foreach (string strPath in Match(ParseSpec(strArg, true)))
                {
                    int iHave = HaveRev(strPath);
                    string strLocal = DepotToLocal(strPath);
                    if (iHave == 0 || strLocal == null) continue;
                    string strStatus = !File.Exists(strLocal) ? "missing" : (Depot.Digest(strLocal) == m_depot.FindFile(strPath).At(iHave).Digest ? "same" : "diff");
                    Record(strStatus + " " + strLocal, "status", strStatus, "depotFile", strPath, "clientFile", strLocal);
                }
            }
        }

        /// <summary>
        /// Reads a client spec ("p4 client -i"), or prints one ("-o"); a client not yet made
        /// prints as the default spec.
        /// </summary>
        private void ClientCommand(List<string> astrArgs)
        {
            // Only -i is acted on. Real p4 client -d (delete) and -t (template) are taken off the
            // arguments and ignored. In that case the first remaining argument is printed as a
            // spec, as if -o had been given, and nothing is deleted.
            Dictionary<string, string> obFlags = Flags(astrArgs);
            if (obFlags.ContainsKey("-i"))
            {
                Dictionary<string, List<string>> obSpec = ReadSpec();
                string strName = First(obSpec, "Client");
                Client obClient = m_depot.FindClient(strName);
                if (obClient == null)
                {
                    obClient = new Client();
                    obClient.Name = strName;
                    m_depot.Clients.Add(obClient);
                }
                obClient.Owner = First(obSpec, "Owner") ?? m_strUser;
                obClient.Host = First(obSpec, "Host") ?? "";
                obClient.Description = string.Join("\n", (obSpec.ContainsKey("Description") ? obSpec["Description"] : new List<string>()).ToArray());
                string strRoot = First(obSpec, "Root");
                obClient.Root = (strRoot == null || string.Compare(strRoot, "null", true) == 0) ? null : strRoot;
                obClient.Options = First(obSpec, "Options") ?? obClient.Options;
                obClient.LineEnd = First(obSpec, "LineEnd") ?? obClient.LineEnd;
                obClient.View = new List<string>();
                foreach (string strLine in obSpec.ContainsKey("View") ? obSpec["View"] : new List<string>())
                {
                    string[] astrPair = ViewLine(strLine);
                    if (astrPair != null) obClient.View.Add(astrPair[0] + " " + astrPair[1]);
                }
                obClient.Update = obClient.Access = m_lNow;
                Console.WriteLine("Client " + strName + " saved.");
                return;
            }

            string strWanted = astrArgs.Count > 0 ? astrArgs[0] : m_strClient;
            Client obShown = m_depot.FindClient(strWanted);
            if (obShown == null)
            {
                obShown = new Client();
                obShown.Name = strWanted;
                obShown.Owner = m_strUser;
                obShown.Host = Environment.MachineName.ToLower();
                obShown.Description = "Created by " + m_strUser + ".";
                obShown.Root = Directory.GetCurrentDirectory().Replace('\\', '/');
                obShown.View.Add("//depot/... //" + strWanted + "/...");
                obShown.Update = obShown.Access = m_lNow;
            }
            if (m_bTagged)
            {
                List<string> astrFields = new List<string>(new string[] { "Client", obShown.Name, "Update", Depot.Date(obShown.Update, true), "Access", Depot.Date(obShown.Access, true),
                    "Owner", obShown.Owner, "Host", obShown.Host, "Description", obShown.Description, "Root", obShown.Root ?? "null", "Options", obShown.Options, "LineEnd", obShown.LineEnd });
                for (int i = 0; i < obShown.View.Count; i++)
                {
                    astrFields.Add("View" + i);
                    astrFields.Add(obShown.View[i]);
                }
                Tagged(astrFields.ToArray());
                return;
            }
            StringBuilder obText = new StringBuilder();
            obText.Append("# A Perforce Client Specification.\n#\n# Use 'p4 help client' to see more about client views and options.\n\n");
            obText.Append("Client:\t" + obShown.Name + "\n\nUpdate:\t" + Depot.Date(obShown.Update, true) + "\n\nAccess:\t" + Depot.Date(obShown.Access, true) + "\n\n");
            obText.Append("Owner:\t" + obShown.Owner + "\n\nHost:\t" + obShown.Host + "\n\nDescription:\n");
            foreach (string strLine in obShown.Description.Split('\n'))
            {
                obText.Append("\t" + strLine + "\n");
            }
            obText.Append("\nRoot:\t" + (obShown.Root ?? "null") + "\n\nOptions:\t" + obShown.Options + "\n\nLineEnd:\t" + obShown.LineEnd + "\n\nView:\n");
            foreach (string strLine in obShown.View)
            {
                obText.Append("\t" + strLine + "\n");
            }
            Console.Write(obText.ToString() + "\n");
        }

        private void Workspaces()
        {
            m_depot.Clients.Sort(delegate(Client a, Client b) { return string.CompareOrdinal(a.Name, b.Name); });
            foreach (Client obClient in m_depot.Clients)
            {
                Record("Client " + obClient.Name + " " + Depot.Date(obClient.Update, false) + " root " + (obClient.Root ?? "null") + " '" + obClient.Description.Split('\n')[0] + " '",
                    "client", obClient.Name, "Update", obClient.Update.ToString(), "Access", obClient.Access.ToString(), "Owner", obClient.Owner,
                    "Host", obClient.Host, "Root", obClient.Root ?? "null", "Description", obClient.Description);
            }
        }

        /// <summary>
        /// Reads a spec from stdin: "Field:<tab>value" lines, and tab-indented lines that continue
        /// the field above them; comment lines start with "#".
        /// </summary>
        private static Dictionary<string, List<string>> ReadSpec()
        {
            Dictionary<string, List<string>> obSpec = new Dictionary<string, List<string>>();
            List<string> astrCurrent = null;
            string strLine;
            while ((strLine = Console.In.ReadLine()) != null)
            {
                if (strLine.StartsWith("#") || strLine.Trim().Length == 0) continue;
                if (char.IsWhiteSpace(strLine[0]))
                {
                    if (astrCurrent != null) astrCurrent.Add(strLine.Trim());
                    continue;
                }
                int iColon = strLine.IndexOf(':');
                if (iColon < 0) continue;
                astrCurrent = new List<string>();
                obSpec[strLine.Substring(0, iColon)] = astrCurrent;
                string strValue = strLine.Substring(iColon + 1).Trim();
                if (strValue.Length > 0) astrCurrent.Add(strValue);
            }
            return obSpec;
        }

        private static string First(Dictionary<string, List<string>> obSpec, string strField)
        {
            return (obSpec.ContainsKey(strField) && obSpec[strField].Count > 0) ? obSpec[strField][0] : null;
        }

        #endregion

        #region Opening, changelists and submitting

        private Opened Open(string strPath, string strAction, int iChange, string strType)
        {
            Opened obOpened = new Opened();
            obOpened.Path = strPath;
            obOpened.Client = m_strClient;
            obOpened.User = m_strUser;
            obOpened.Action = strAction;
            obOpened.Change = iChange;
            obOpened.Type = strType;
            obOpened.BaseRev = HaveRev(strPath);
            m_depot.OpenedFiles.Add(obOpened);
            return obOpened;
        }

        /// <summary>
        /// The pending change -c names on this client; 0 for the default change.
        /// </summary>
        private bool PendingChange(Dictionary<string, string> obFlags, out int iChange)
        {
            iChange = 0;
            if (!obFlags.ContainsKey("-c")) return true;
            Change obChange = m_depot.FindChange(int.TryParse(obFlags["-c"], out iChange) ? iChange : -1);
            if (obChange == null || obChange.Status != "pending" || obChange.Client != m_strClient)
            {
                Error("Change " + obFlags["-c"] + " unknown.");
                return false;
            }
            return true;
        }

        private void Edit(List<string> astrArgs)
        {
            int iChange;
            // Only -c is read as taking a value. Real p4 edit -t TYPE would leave TYPE in the
            // arguments here as a file name, and the type used is always the head revision's.
            if (!PendingChange(Flags(astrArgs, "-c"), out iChange)) return;
            OpenExisting(astrArgs, "edit", iChange);
        }

        private void Delete(List<string> astrArgs)
        {
            int iChange;
            if (!PendingChange(Flags(astrArgs, "-c"), out iChange)) return;
            OpenExisting(astrArgs, "delete", iChange);
        }

        /// <summary>
        /// Opens files the workspace has for edit (made writable) or delete (removed locally).
        /// </summary>
        private void OpenExisting(List<string> astrArgs, string strAction, int iChange)
        {
            foreach (string strArg in astrArgs)
            {
                int iFound = 0;
                foreach (string strPath in Match(ParseSpec(strArg, true)))
                {
                    int iHave = HaveRev(strPath);
                    if (iHave == 0) continue;
                    iFound++;
                    Opened obOpened = FindOpened(strPath);
                    if (obOpened != null)
                    {
                        Warn(strPath + "#" + iHave + " - currently opened for " + obOpened.Action);
                        continue;
                    }
                    Open(strPath, strAction, iChange, m_depot.FindFile(strPath).Head.Type);
                    string strLocal = DepotToLocal(strPath);
                    if (File.Exists(strLocal))
                    {
                        File.SetAttributes(strLocal, FileAttributes.Normal);
                        if (strAction == "delete") File.Delete(strLocal);
                    }
                    Record(strPath + "#" + iHave + " - opened for " + strAction, "depotFile", strPath, "clientFile", strLocal, "workRev", iHave.ToString(), "action", strAction);
                }
                if (iFound == 0) Warn(strArg + " - file(s) not on client.");
            }
        }

        /// <summary>
        /// Opens new local files for add; names with @, #, % or * need -f and are stored escaped.
        /// </summary>
        private void Add(List<string> astrArgs)
        {
            Dictionary<string, string> obFlags = Flags(astrArgs, "-t", "-c");
            int iChange;
            if (!PendingChange(obFlags, out iChange)) return;
            Client obClient = CurrentClient();
            foreach (string strArg in astrArgs)
            {
                string strLocal = Path.GetFullPath(strArg).Replace('\\', '/');
                if (strLocal.IndexOfAny("@#%*".ToCharArray()) >= 0 && !obFlags.ContainsKey("-f"))
                {
                    Error("Can't add filenames with wildcards [@#%*] in them.  Use -f option to force add.");
                    continue;
                }
                string strClientPath = obClient == null ? null : LocalToClient(obClient, Escape(strLocal));
                string strPath = strClientPath == null ? null : MapView(obClient, strClientPath, false);
                if (strPath == null)
                {
                    Warn(strArg + " - file(s) not in client view.");
                    continue;
                }
                DepotFile obFile = m_depot.FindFile(strPath);
                if ((obFile != null && obFile.Head.Action != "delete") || FindOpened(strPath) != null)
                {
                    Warn(strPath + " - can't add existing file");
                    continue;
                }
                string strType = obFlags.ContainsKey("-t") ? (obFlags["-t"].StartsWith("+") ? "text" + obFlags["-t"] : obFlags["-t"]) : "text";
                Open(strPath, "add", iChange, strType);
                int iRev = obFile == null ? 1 : obFile.Revisions.Count + 1;
                Record(strPath + "#" + iRev + " - opened for add", "depotFile", strPath, "clientFile", strLocal, "workRev", iRev.ToString(), "action", "add");
            }
        }

        /// <summary>
        /// Reverts opened files: edits and deletes get the revision the workspace has back, adds
        /// are only closed. -a keeps edits whose content changed; -c limits it to one change.
        /// </summary>
        private void Revert(List<string> astrArgs)
        {
            // -k (keep the local file) and -n (preview), which real p4 revert has, are taken off
            // the arguments and ignored. A reverted edit or delete here always has its local file
            // rewritten from the revision the workspace has.
            Dictionary<string, string> obFlags = Flags(astrArgs, "-c");
            bool bUnchangedOnly = obFlags.ContainsKey("-a");
            if (astrArgs.Count == 0) astrArgs.Add("//" + m_strClient + "/...");
            foreach (string strArg in astrArgs)
            {
                int iFound = 0;
                foreach (string strPath in Match(ParseSpec(strArg, true)))
                {
                    Opened obOpened = FindOpened(strPath);
                    if (obOpened == null || (obFlags.ContainsKey("-c") && obOpened.Change.ToString() != obFlags["-c"])) continue;
                    string strLocal = DepotToLocal(strPath);
                    DepotFile obFile = m_depot.FindFile(strPath);
                    Revision obHave = obFile == null ? null : obFile.At(HaveRev(strPath));
                    if (bUnchangedOnly && (obOpened.Action != "edit" || obHave == null || !File.Exists(strLocal) || Depot.Digest(strLocal) != obHave.Digest)) continue;
                    iFound++;
                    m_depot.OpenedFiles.Remove(obOpened);
                    if (obOpened.Action == "add")
                    {
                        Record(strPath + "#none - was add, abandoned", "depotFile", strPath, "clientFile", strLocal, "oldAction", "add");
                        continue;
                    }
                    WriteLocal(obHave, strLocal);
                    Record(strPath + "#" + obHave.Rev + " - was " + obOpened.Action + ", reverted", "depotFile", strPath, "clientFile", strLocal, "haveRev", obHave.Rev.ToString(), "oldAction", obOpened.Action);
                }
                if (iFound == 0) Warn(strArg + " - file(s) not opened on this client.");
            }
        }

        /// <summary>
        /// "change -i" makes a numbered pending change from a spec and moves the files its Files
        /// field lists out of the default change; "change -d N" deletes an empty pending change.
        /// </summary>
        private void ChangeCommand(List<string> astrArgs)
        {
            Dictionary<string, string> obFlags = Flags(astrArgs, "-d");
            if (obFlags.ContainsKey("-d"))
            {
                int iNumber;
                Change obChange = m_depot.FindChange(int.TryParse(obFlags["-d"], out iNumber) ? iNumber : -1);
                int iOpen = m_depot.OpenedFiles.FindAll(delegate(Opened o) { return o.Change == iNumber; }).Count;
                if (obChange == null) Error("Change " + obFlags["-d"] + " unknown.");
                else if (obChange.Status != "pending") Error("Change " + iNumber + " has been submitted and can't be deleted.");
                else if (iOpen > 0) Error("Change " + iNumber + " has " + iOpen + " open file(s) associated with it and can't be deleted.");
                else
                {
                    m_depot.Changes.Remove(obChange);
                    Console.WriteLine("Change " + iNumber + " deleted.");
                }
                return;
            }
            // Real p4 change also answers -o, printing a change spec, and with no flag opens an
            // editor. Here either form ends in this error, so a caller must build the spec itself
            // and pipe it to change -i.
            if (!obFlags.ContainsKey("-i"))
            {
                Error("Only 'change -i' and 'change -d' are answered here.");
                return;
            }

            Dictionary<string, List<string>> obSpec = ReadSpec();
            string strNumber = First(obSpec, "Change") ?? "new";
            Change obNew = strNumber == "new" ? new Change() : m_depot.FindChange(int.Parse(strNumber));
            if (obNew == null)
            {
                Error("Change " + strNumber + " unknown.");
                return;
            }
            if (strNumber == "new")
            {
                obNew.Number = m_depot.NextChange++;
                obNew.Client = First(obSpec, "Client") ?? m_strClient;
                obNew.User = First(obSpec, "User") ?? m_strUser;
                obNew.Status = "pending";
                obNew.Time = m_lNow;
                m_depot.Changes.Add(obNew);
            }
            obNew.Description = string.Join("\n", (obSpec.ContainsKey("Description") ? obSpec["Description"] : new List<string>()).ToArray());
            int iMoved = 0;
            foreach (string strEntry in obSpec.ContainsKey("Files") ? obSpec["Files"] : new List<string>())
            {
                string strFile = strEntry.Split('\t')[0].Trim();
                foreach (string strPath in Match(ParseSpec(strFile, false)))
                {
                    Opened obOpened = FindOpened(strPath);
                    if (obOpened != null && obOpened.Change == 0)
                    {
                        obOpened.Change = obNew.Number;
                        iMoved++;
                    }
                }
            }
            Console.WriteLine("Change " + obNew.Number + (strNumber == "new" ? " created" : " updated") + (iMoved > 0 ? " with " + iMoved + " open file(s)." : "."));
        }

        /// <summary>
        /// Accepts the workspace's content ("-ay") for opened files that are behind the head.
        /// </summary>
        private void Resolve(List<string> astrArgs)
        {
            // Flags are dropped unread, so plain resolve, -am, -at and -ay all act as -ay. The
            // workspace content is kept and the base moves to the head. Nothing is ever merged and
            // no prompt is shown. Real p4 resolves only files a sync has scheduled, while here any
            // opened file behind the head counts, even without a sync first.
            Flags(astrArgs);
            foreach (string strArg in astrArgs)
            {
                int iFound = 0;
                foreach (string strPath in Match(ParseSpec(strArg, true)))
                {
                    Opened obOpened = FindOpened(strPath);
                    DepotFile obFile = m_depot.FindFile(strPath);
                    if (obOpened == null || obFile == null || obOpened.BaseRev >= obFile.Revisions.Count) continue;
                    iFound++;
                    obOpened.BaseRev = obFile.Revisions.Count;
                    string strLocal = DepotToLocal(strPath);
                    Console.WriteLine(strLocal + " - merging " + strPath + "#" + obOpened.BaseRev);
                    Console.WriteLine(strLocal + " - ignored " + strPath);
                }
                if (iFound == 0) Warn(strArg + " - no file(s) to resolve.");
            }
        }

        /// <summary>
        /// Submits a pending change: each opened file becomes a new revision from the local file
        /// (a deleted revision for delete), the workspace has it, and the file is read-only again.
        /// </summary>
        private void Submit(List<string> astrArgs)
        {
            Dictionary<string, string> obFlags = Flags(astrArgs, "-c", "-d");
            int iNumber;
            // A numbered pending change must be named with -c. Real p4 submit without -c submits
            // the default change, and submit -d "text" does so with that description. Here both
            // cases give "Change unknown.", because the default change (number 0) is never found.
            // Files must first be moved into a numbered change with change -i.
            Change obChange = m_depot.FindChange(obFlags.ContainsKey("-c") && int.TryParse(obFlags["-c"], out iNumber) ? iNumber : -1);
            if (obChange == null || obChange.Status != "pending")
            {
                Error("Change " + (obFlags.ContainsKey("-c") ? obFlags["-c"] : "") + " unknown.");
                return;
            }
            List<Opened> aobFiles = m_depot.OpenedFiles.FindAll(delegate(Opened o) { return o.Change == obChange.Number; });
            if (aobFiles.Count == 0)
            {
                Error("No files to submit.");
                return;
            }
            foreach (Opened obOpened in aobFiles)
            {
                DepotFile obFile = m_depot.FindFile(obOpened.Path);
                if (obFile != null && obOpened.Action != "add" && obOpened.BaseRev < obFile.Revisions.Count)
                {
                    Error(obOpened.Path + " - must resolve #" + obFile.Revisions.Count + " before submitting.");
                    Error("Merges still pending -- use 'resolve' to merge files.");
                    return;
                }
            }
            // -d here only replaces the description of the change -c names. It is applied after
            // the resolve check, so a submit refused for pending merges keeps the old description.
            if (obFlags.ContainsKey("-d")) obChange.Description = obFlags["-d"];
            Console.WriteLine("Submitting change " + obChange.Number + ".");
            Console.WriteLine("Locking " + aobFiles.Count + " files ...");
            foreach (Opened obOpened in aobFiles)
            {
                DepotFile obFile = m_depot.FindFile(obOpened.Path);
                if (obFile == null)
                {
                    obFile = new DepotFile();
                    obFile.Path = obOpened.Path;
                    m_depot.Files.Add(obFile);
                }
                Revision obRev = new Revision();
                obRev.Rev = obFile.Revisions.Count + 1;
                obRev.Change = obChange.Number;
                obRev.Action = obOpened.Action;
                obRev.Type = obOpened.Type;
                obRev.Time = m_lNow;
                string strLocal = DepotToLocal(obOpened.Path);
                if (obOpened.Action == "delete")
                {
                    obRev.Archive = obFile.Head.Archive;
                    obRev.Digest = obFile.Head.Digest;
                    SetHave(obOpened.Path, 0);
                }
                else
                {
                    m_depot.Store(obRev, strLocal);
                    SetHave(obOpened.Path, obRev.Rev);
                    File.SetAttributes(strLocal, AllWrite() ? FileAttributes.Normal : FileAttributes.ReadOnly);
                }
                obFile.Revisions.Add(obRev);
                m_depot.OpenedFiles.Remove(obOpened);
                Console.WriteLine(obOpened.Action + " " + obOpened.Path + "#" + obRev.Rev);
            }
            obChange.Status = "submitted";
            obChange.Time = m_lNow;
            Console.WriteLine("Change " + obChange.Number + " submitted.");
        }

        /// <summary>
        /// "tag -l NAME FILES" puts the files' revisions (the head by default) in a label, making
        /// the label when needed; how labels are made for the other commands to read.
        /// </summary>
        private void Tag(List<string> astrArgs)
        {
            // The label is created on first use with a default owner and description, and tagging
            // a file again replaces its earlier revision in the label. Files without a revision at
            // the spec, including ones only opened for add, are skipped silently. Unlike real p4
            // tag, which warns for such files, nothing is printed for them here.
            Dictionary<string, string> obFlags = Flags(astrArgs, "-l");
            if (!obFlags.ContainsKey("-l"))
            {
                Error("Usage: tag -l label files...");
                return;
            }
            Label obLabel = m_depot.FindLabel(obFlags["-l"]);
            if (obLabel == null)
            {
                obLabel = new Label();
                obLabel.Name = obFlags["-l"];
                obLabel.Owner = m_strUser;
                obLabel.Description = "Created by " + m_strUser + ".";
                m_depot.Labels.Add(obLabel);
            }
            obLabel.Update = m_lNow;
            foreach (string strArg in astrArgs)
            {
                FileSpec obSpec = ParseSpec(strArg, true);
                foreach (string strPath in Match(obSpec))
                {
                    DepotFile obFile = m_depot.FindFile(strPath);
                    int iRev = obFile == null ? 0 : TargetRev(obFile, obSpec.RevSpec);
                    if (iRev == 0) continue;
                    obLabel.Revisions.RemoveAll(delegate(FileRev r) { return r.Path == strPath; });
                    FileRev obTagged = new FileRev();
                    obTagged.Path = strPath;
                    obTagged.Rev = iRev;
                    obLabel.Revisions.Add(obTagged);
                    Record(strPath + "#" + iRev + " - added", "depotFile", strPath, "rev", iRev.ToString(), "action", "added");
                }
            }
        }

        #endregion
    }
}
