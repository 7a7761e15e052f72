/*
 * Describes a source-control back end as a base class holding a name and three connection strings,
 * with abstract file operations that each report their outcome through a rageStatus out parameter,
 * plus one concrete provider that routes every operation through rageNXN calls. Derived classes
 * fix the name and declare, through the Requires flags, which connection strings Validate insists
 * on. In the concrete provider, each file operation first calls IsSourceControlled, which checks
 * the local file, logs on and maps the local path to a server path. Changing that method therefore
 * changes the gate for all the others.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Abstract base class for source control providers.
    /// </summary>
    [XmlInclude(typeof(ragePerforceSourceControlProvider))]
    [XmlInclude(typeof(rageAlienBrainSourceControlProvider))]
    public abstract class rageSourceControlProvider
    {
        /// <summary>
        /// The three connection strings start as empty strings, so Validate and the empty guard in
        /// GetServerFilename see a blank value until one is assigned.
        /// </summary>
        private string m_serverOrPort = string.Empty;

        private string m_projectOrWorkspace = string.Empty;

        private string m_loginOrUsername = string.Empty;

        /// <summary>
        /// Only the constructor sets this, since there is no public setter, so each derived class
        /// decides the name. Equals, GetHashCode and CopyFrom all key on it.
        /// </summary>
        private string m_name;
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Get/set the server/port.
        /// </summary>
        public string ServerOrPort
        {
            get
            {
                return (m_serverOrPort);
            }

            set
            {
                m_serverOrPort = value;
            }
        }

        /// <summary>
        /// Get/set the project/workspace.
        /// </summary>
        public string ProjectOrWorkspace
        {
            get
            {
                return (m_projectOrWorkspace);
            }

            set
            {
                m_projectOrWorkspace = value;
            }
        }
        
        /// <summary>
        /// Get/set the login/username.
        /// </summary>
        public string LoginOrUsername
        {
            get
            {
                return (m_loginOrUsername);
            }

            set
            {
                m_loginOrUsername = value;
            }
        }

        /// <summary>
        /// Only derived classes can call this. It records the name and leaves the connection
        /// strings at their empty defaults.
        /// </summary>
        protected rageSourceControlProvider(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Of these six flags, Validate reads only the three Requires flags.
        /// </summary>
        public abstract bool HasServerOrPort {get;}
        
        public abstract bool RequiresServerOrPort {get;}
        
        public abstract bool HasProjectOrWorkspace {get;}
        
        public abstract bool RequiresProjectOrWorkspace {get;}

        public abstract bool HasLoginOrUsername {get;}
        
        public abstract bool RequiresLoginOrUsername {get;}

        /// <summary>
        /// Chains to the name-only constructor first, then assigns through the properties. Null
        /// arguments are stored as given.
        /// </summary>
        protected rageSourceControlProvider(string name, string serverOrPort, string projectOrWorkspace, string loginOrUsername) : this(name)
        {
            this.ServerOrPort = serverOrPort;

            this.ProjectOrWorkspace = projectOrWorkspace;

            this.LoginOrUsername = loginOrUsername;
        }

        public abstract rageSourceControlProvider Clone();

        /// <summary>
        /// Every operation reports its outcome through status, so callers must check
        /// status.Success() and not rely on a return value alone.
        /// </summary>
        public abstract bool IsSourceControlled(string filename, out rageStatus status);

        public abstract bool HaveLatestVersion(string filename, out rageStatus status);

        public abstract void Sync(string filename, out rageStatus status);

        public abstract void CheckOut(string filename, out rageStatus status);
        
        public abstract void Revert(string filename, out rageStatus status);

        public abstract void RevertIfUnchanged(string filename, out rageStatus status);

        public abstract void Add(string filename, out rageStatus status);
        
        public abstract void AddDirectory(string directory, out rageStatus status);
        
        /// <summary>
        /// Two providers are equal when the name and all three connection strings match by ordinal
        /// string comparison, whatever their concrete derived type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (!(obj is rageSourceControlProvider)) return false;

            rageSourceControlProvider other = obj as rageSourceControlProvider;
            
            return (this.Name == other.Name && 
                    this.LoginOrUsername == other.LoginOrUsername &&
                    this.ProjectOrWorkspace == other.ProjectOrWorkspace &&
                    this.ServerOrPort == other.ServerOrPort);
        }
      
        public override int GetHashCode()
        {
            // Hashes the concatenation of the same four strings that Equals compares, so equal
            // providers always hash alike. Different splits such as "ab"+"c" and "a"+"bc" can
            // share a hash, which is allowed.
            StringBuilder builder = new StringBuilder(this.Name);
            builder.Append(this.LoginOrUsername);
            builder.Append(this.ProjectOrWorkspace);
            builder.Append(this.ServerOrPort);

            return (builder.ToString().GetHashCode());
        }

        public override string ToString()
        {
            return(this.Name);
        }

        /// <summary>
        /// Copies the connection strings only when both providers carry the same name, so settings
        /// never move between providers with different names. other must not be null, because its
        /// Name is read without a guard.
        /// </summary>
        public void CopyFrom(rageSourceControlProvider other)
        {
            if (other.Name == this.Name)
            {
                this.LoginOrUsername = other.LoginOrUsername;
                this.ProjectOrWorkspace = other.ProjectOrWorkspace;
                this.ServerOrPort = other.ServerOrPort;
            }
        }

        public virtual bool Equals(rageSourceControlProvider other)
        {
            if (other == null) return(false);

            return (this.Name == other.Name && 
                    this.LoginOrUsername == other.LoginOrUsername &&
                    this.ProjectOrWorkspace == other.ProjectOrWorkspace &&
                    this.ServerOrPort == other.ServerOrPort);
        }

        /// <summary>
        /// Builds one error listing every required connection string that is null or empty. When
        /// none is missing, status is a success status.
        /// </summary>
        public virtual void Validate(out rageStatus status)
        {
            List<string> strRequiredNamesList = new List<string>();

            if (this.RequiresServerOrPort && string.IsNullOrEmpty(this.ServerOrPort))
            {
                strRequiredNamesList.Add("Server/Port");
            }
            if (this.RequiresProjectOrWorkspace && string.IsNullOrEmpty(this.ProjectOrWorkspace))
            {
                strRequiredNamesList.Add("Project/Workspace");
            }
            if (this.RequiresLoginOrUsername && string.IsNullOrEmpty(this.LoginOrUsername))
            {
                strRequiredNamesList.Add("Login/Username");
            }

            if (strRequiredNamesList.Count > 0)
            {
                StringBuilder builder = new StringBuilder("The following items need to be provided before continuing:  ");

                // Joins the names into an English list. One missing name gives "...continuing:
                // Server/Port." and two give "Server/Port and Project/Workspace." With three, each
                // later item takes the ", " branch and the last also gets "and ", giving
                // "Server/Port, Project/Workspace, and Login/Username."
                for (int i = 0; i < strRequiredNamesList.Count; i++)
                {
                    if (i > 0)
                    {
                        if (strRequiredNamesList.Count > 2)
                        {
                            builder.Append(", ");
                        }

                        if (i == (strRequiredNamesList.Count - 1))
                        {
                            if (strRequiredNamesList.Count == 2)
                            {
                                builder.Append(" and ");
                            }
                            else
                            {
                                builder.Append("and ");
                            }
                        }
                    } 
                    
                    builder.Append(strRequiredNamesList[i]);
                }

                builder.Append('.');

                status = new rageStatus(builder.ToString());
            }
            else
            {
                status = new rageStatus();
            }
        }

        /// <summary>
        /// Clear all values.
        /// </summary>
        public virtual void Clear()
        {
            // Name is kept, so a cleared provider still equals another provider of the same name
            // whose strings are empty.
            LoginOrUsername = string.Empty;
            ProjectOrWorkspace = string.Empty;
            ServerOrPort = string.Empty;
        }

        private string PatheticCrypto(string sourceString, string seed)
        {
            // Generate a suitably uninspired "crypto" string
            int iCurrentSeed = 0;
            string strCrummyDecodingString = "";
            int sourceLength = sourceString.Length;
            int seedLength = seed.Length;

            for (int i = 0; i < sourceLength; i++)
            {
                // Rip through each char of the source string and XOR it with the low 4 bits of the current code seed,
                // then append it to our decoder string.
                strCrummyDecodingString += (char)(sourceString[i] ^ (seed[iCurrentSeed++] & 0x0F));

                // Bump to the next seed char, with wraparound
                iCurrentSeed %= seedLength;
            }

            return strCrummyDecodingString;
        }
    }

    public class rageAlienBrainSourceControlProvider : rageSourceControlProvider
    {
        /// <summary>
        /// Maps a local path to a server path. It takes everything after the first occurrence of
        /// the project name plus one separator character, prefixes the project and, when fullname
        /// is true, a fixed scheme and the server. For example, server "srv", project "Proj" and
        /// filename "C:\work\Proj\art\a.tga" give "Proj/art/a.tga", or with fullname the scheme
        /// followed by "srv/Proj/art/a.tga". Backslashes become forward slashes at the end.
        /// </summary>
        private string GetServerFilename(string filename, bool fullname)
        {
            // An empty server or project gives an empty result, which every caller turns into a
            // "could not determine" error status.
            if (this.ServerOrPort == string.Empty || this.ProjectOrWorkspace == string.Empty)
            {
                return(string.Empty);
            }

            StringBuilder builder = new StringBuilder();
            
            if (fullname)
            {
                builder.Append("alienbrain://");
                builder.Append(this.ServerOrPort);
                builder.Append("/");
            }

            builder.Append(this.ProjectOrWorkspace);
            builder.Append("/");
            // The filename must contain the project name followed by one separator. The first
            // match is used, so an earlier folder sharing the project name would be matched
            // instead.
            int startIndexOfPathFolder = filename.IndexOf(this.ProjectOrWorkspace);

            // Use one past the project length since the file delimiter.
            builder.Append(filename.Substring(startIndexOfPathFolder + this.ProjectOrWorkspace.Length + 1));

            return(builder.ToString().Replace("\\", "/"));
        }

        /// <summary>
        /// The default instance starts with no server or project and the login "readonly", so
        /// Validate reports Server/Port and Project/Workspace as missing until they are set.
        /// </summary>
        public rageAlienBrainSourceControlProvider() : base("Alienbrain", string.Empty, string.Empty, "readonly") 
        {
        }

        public rageAlienBrainSourceControlProvider(string serverOrPort, string projectOrWorkspace, string loginOrUsername) : base("Alienbrain", serverOrPort, projectOrWorkspace, loginOrUsername) 
        {
        }

        /// <summary>
        /// All six flags return true, so Validate demands all three connection strings for this
        /// provider.
        /// </summary>
        public override bool HasServerOrPort { get {return(true);}}
        public override bool RequiresServerOrPort { get {return(true);}}
        
        public override bool HasProjectOrWorkspace { get {return(true);}}
        public override bool RequiresProjectOrWorkspace { get {return(true);}}
        
        public override bool HasLoginOrUsername { get {return(true);}}
        public override bool RequiresLoginOrUsername { get {return(true);}}

        public override rageSourceControlProvider Clone()
        {
            // The name comes from the constructor, so the copy keeps the same name and compares
            // equal to this instance.
            return new rageAlienBrainSourceControlProvider(this.ServerOrPort, this.ProjectOrWorkspace, this.LoginOrUsername);
        }

        /// <summary>
        /// Runs its checks in order and stops at the first failure: local existence, logon, path
        /// mapping, then the server existence query, whose result and status are returned as they
        /// are. A false return with a success status means every step succeeded and FileExists
        /// returned false; Add relies on that distinction.
        /// </summary>
        public override bool IsSourceControlled(string filename, out rageStatus status)
        {
            if (!File.Exists(filename))
            {
                status = new rageStatus(string.Format("The file '{0}' does not exist.", filename));
                return(false);
            }

            rageNXN.LogonToProject(this.ServerOrPort, this.ProjectOrWorkspace, this.LoginOrUsername, out status);
            if (!status.Success())
            {
                return(false);
            }

            string serverFilename = GetServerFilename(filename, true);
            if (string.IsNullOrEmpty(serverFilename))
            {
                status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                return(false);
            }

            return(rageNXN.FileExists(serverFilename, out status));
        }

        /// <summary>
        /// Returns true whenever IsSourceControlled returns false, including when the file is
        /// missing or logon fails. The caller must read status to tell those failures from an
        /// untracked file.
        /// </summary>
        public override bool HaveLatestVersion(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                // Uses the full server name here, while the other operations pass false and use
                // the project-relative name.
                string serverFilename = GetServerFilename(filename, true);
                if (string.IsNullOrEmpty(serverFilename))
                {
                    status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                    return(false);
                }

                return(rageNXN.IsLocalFileLatestVersion(serverFilename, out status));
            }

            return(true);
        }

        public override void Sync(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                // A file without the read-only attribute counts as already checked out, so it is
                // left alone and a success status is returned. Only read-only files reach the
                // server call.
                FileAttributes attrib = File.GetAttributes(filename);
                if ((attrib & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                {
                    // no need to sync, since it has already been checked out.
                    status = new rageStatus();
                    return;
                }

                string serverFilename = GetServerFilename(filename, false);
                if (string.IsNullOrEmpty(serverFilename))
                {
                    status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                    return;
                }

                rageNXN.GetLatest(serverFilename, filename, out status);
            }
        }

        public override void CheckOut(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                // Same writable-file shortcut as Sync: no server call is made and the result is
                // success.
                FileAttributes attrib = File.GetAttributes(filename);
                if ((attrib & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                {
                    // no need to check out, since it has already been checked out.
                    status = new rageStatus();
                    return;
                }

                string serverFilename = GetServerFilename(filename, false);
                if (string.IsNullOrEmpty(serverFilename))
                {
                    status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                    return;
                }

                rageNXN.CheckOutFile(serverFilename, filename, true, out status);
            }
        }

        public override void Revert(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                string serverFilename = GetServerFilename(filename, false);
                if (string.IsNullOrEmpty(serverFilename))
                {
                    status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                    return;
                }

                // Revert passes false here and RevertIfUnchanged passes true; otherwise the two
                // methods are identical.
                rageNXN.UndoCheckOutFile(serverFilename, false, out status);
            }
        }

        public override void RevertIfUnchanged(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                string serverFilename = GetServerFilename(filename, false);
                if (string.IsNullOrEmpty(serverFilename))
                {
                    status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                    return;
                }

                rageNXN.UndoCheckOutFile(serverFilename, true, out status);
            }
        }

        public override void Add(string filename, out rageStatus status)
        {
            // Imports only when the check ran cleanly and FileExists reported the file absent. A
            // file already tracked adds nothing and keeps the check's status. Any failed step
            // leaves its error status.
            if (!IsSourceControlled(filename, out status) && status.Success())
            {
                string serverFilename = GetServerFilename(filename, false);
                if (string.IsNullOrEmpty(serverFilename))
                {
                    status = new rageStatus(string.Format("Could not determine the AlienBrain path of '{0}'.", filename));
                    return;
                }

                rageNXN.Import(serverFilename, filename, string.Empty, out status);
            }
        }

        public override void AddDirectory(string directory, out rageStatus status)
        {
            if (!Directory.Exists(directory))
            {
                status = new rageStatus(string.Format("The directory '{0}' does not exist.", directory));
                return;
            }

            // Directory.GetFiles returns only the files directly in this directory, so
            // subdirectories are not added. The loop stops at the first failing Add and leaves
            // that status. An empty directory ends with a success status.
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                    Add(file, out status);

                    if (!status.Success())
                    {
                        return;
                    }
            }

            status = new rageStatus();
        }
    }
}
