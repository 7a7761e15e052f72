using System.IO;

namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// Provider for Perforce, over ragePerforce: the server is the Perforce port, the project is
    /// the client workspace and the login is the Perforce user. Local file paths are passed to p4
    /// as they are, and the workspace maps them to the depot.
    /// </summary>
    public class ragePerforceSourceControlProvider : rageSourceControlProvider
    {
        /// <summary>
        /// Starts with no settings, so p4 uses its own defaults until they are set.
        /// </summary>
        public ragePerforceSourceControlProvider() : base("Perforce", string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Sets all three settings at once.
        /// </summary>
        public ragePerforceSourceControlProvider(string serverOrPort, string projectOrWorkspace, string loginOrUsername) : base("Perforce", serverOrPort, projectOrWorkspace, loginOrUsername)
        {
        }

        /// <summary>
        /// Perforce uses all three settings, but only the workspace is required; p4 falls back on
        /// its own port and user.
        /// </summary>
        public override bool HasServerOrPort { get {return(true);}}
        /// <summary>
        /// A port is not required.
        /// </summary>
        public override bool RequiresServerOrPort { get {return(false);}}

        /// <summary>
        /// A workspace is used.
        /// </summary>
        public override bool HasProjectOrWorkspace { get {return(true);}}
        /// <summary>
        /// A workspace is required.
        /// </summary>
        public override bool RequiresProjectOrWorkspace { get {return(true);}}

        /// <summary>
        /// A user is used.
        /// </summary>
        public override bool HasLoginOrUsername { get {return(true);}}
        /// <summary>
        /// A user is not required.
        /// </summary>
        public override bool RequiresLoginOrUsername { get {return(false);}}

        /// <summary>
        /// Builds a new instance from the three settings; Name comes from the constructor.
        /// </summary>
        public override rageSourceControlProvider Clone()
        {
            return new ragePerforceSourceControlProvider(this.ServerOrPort, this.ProjectOrWorkspace, this.LoginOrUsername);
        }

        /// <summary>
        /// ragePerforce keeps its settings in statics, so each operation sets them from this
        /// provider first.
        /// </summary>
        private void UseSettings()
        {
            ragePerforce.Port = this.ServerOrPort;
            ragePerforce.WorkspaceName = this.ProjectOrWorkspace;
            ragePerforce.UserName = this.LoginOrUsername;
        }

        /// <summary>
        /// A missing local file counts as not controlled and sets an error status; otherwise the
        /// workspace's have list decides.
        /// </summary>
        public override bool IsSourceControlled(string filename, out rageStatus status)
        {
            if (!File.Exists(filename))
            {
                status = new rageStatus(string.Format("The file '{0}' does not exist.", filename));
                return(false);
            }

            UseSettings();
            return(ragePerforce.FileExists(filename, out status));
        }

        /// <summary>
        /// Files that are not controlled report true, as with Alienbrain; check status to tell
        /// these apart from errors.
        /// </summary>
        public override bool HaveLatestVersion(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                return(ragePerforce.IsLocalFileLatestVersion(filename, out status));
            }

            return(true);
        }

        /// <summary>
        /// Does nothing for files that are not controlled, leaving the status from
        /// IsSourceControlled.
        /// </summary>
        public override void Sync(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                ragePerforce.SyncFile(filename, out status);
            }
        }

        /// <summary>
        /// Opens the file for edit in the changelist ragePerforce keeps for this process.
        /// </summary>
        public override void CheckOut(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                ragePerforce.CheckOutFile(filename, null, out status);
            }
        }

        /// <summary>
        /// Undoes the checkout whether or not the file changed.
        /// </summary>
        public override void Revert(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                ragePerforce.RevertFile(filename, false, out status);
            }
        }

        /// <summary>
        /// Undoes the checkout only when the file is unchanged.
        /// </summary>
        public override void RevertIfUnchanged(string filename, out rageStatus status)
        {
            if (IsSourceControlled(filename, out status))
            {
                ragePerforce.RevertFile(filename, true, out status);
            }
        }

        /// <summary>
        /// Adds only files that are confirmed not to be controlled; a lookup error keeps its
        /// status.
        /// </summary>
        public override void Add(string filename, out rageStatus status)
        {
            if (!IsSourceControlled(filename, out status) && status.Success())
            {
                ragePerforce.AddFile(filename, false, out status);
            }
        }

        /// <summary>
        /// Adds the files directly inside the folder, not subfolders, and stops at the first
        /// failure.
        /// </summary>
        public override void AddDirectory(string directory, out rageStatus status)
        {
            if (!Directory.Exists(directory))
            {
                status = new rageStatus(string.Format("The directory '{0}' does not exist.", directory));
                return;
            }

            foreach (string file in Directory.GetFiles(directory))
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
