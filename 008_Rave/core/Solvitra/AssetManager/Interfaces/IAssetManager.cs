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

        void Disconnect();

        /// <summary>
        /// Connects again with the current project's settings.
        /// </summary>
        void Reconnect();
    }
}
