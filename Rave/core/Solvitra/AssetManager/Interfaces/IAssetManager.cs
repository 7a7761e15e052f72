using System.Collections.Generic;

namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// Rave's and the report plug-ins' way to the asset store. Paths may be local or depot paths;
    /// a folder path ending in a separator stands for everything below the folder. A request the
    /// store refuses throws, with the store's errors as its message.
    /// </summary>
    public interface IAssetManager
    {
        /// <summary>
        /// The implementation's own request handler (an IP4RequestHandler for Perforce), for
        /// requests the interface does not offer.
        /// </summary>
        object RequestHandler { get; }

        /// <summary>
        /// Gets the latest revision of the path; force gets it again even where the workspace
        /// has it already.
        /// </summary>
        bool GetLatest(string path, bool force);

        /// <summary>
        /// Gets the latest revision of the path, forced, and throws on errors.
        /// </summary>
        bool GetLatestForceErrors(string path);

        string GetLocalPath(string path);

        string GetDepotPath(string path);

        /// <summary>
        /// Whether the path is a file in the asset store, not deleted at its head revision.
        /// </summary>
        bool ExistsAsAsset(string path);

        /// <summary>
        /// Whether the workspace has the latest revision of everything at the path.
        /// </summary>
        bool HaveLatest(string path);

        /// <summary>
        /// Makes a pending changelist with the description and returns its number.
        /// </summary>
        int CreateChangelist(string description);

        /// <summary>
        /// Opens the file in the pending changelist: for edit, which makes it writable, or for add
        /// when the store has no live revision of it.
        /// </summary>
        void CheckOut(string path, int changelist);

        /// <summary>
        /// The other workspaces that have the file open, as user@workspace.
        /// </summary>
        IList<string> GetOtherOpeners(string path);

        /// <summary>
        /// The number of the pending changelist the file is open in: 0 for the default changelist,
        /// -1 when the file is not open.
        /// </summary>
        int GetChangelist(string path);

        /// <summary>
        /// The workspace's pending changelists: their descriptions by number.
        /// </summary>
        IDictionary<int, string> GetPendingChangelists();

        /// <summary>
        /// The local paths of the files open in the pending changelist.
        /// </summary>
        IList<string> GetOpenedFiles(int changelist);

        void Submit(int changelist);

        /// <summary>
        /// Reverts the files open in the pending changelist, so that they are as the workspace had
        /// them and read-only again, and deletes the changelist.
        /// </summary>
        void Revert(int changelist);

        void Disconnect();

        /// <summary>
        /// Connects again with the current project's settings.
        /// </summary>
        void Reconnect();
    }
}
