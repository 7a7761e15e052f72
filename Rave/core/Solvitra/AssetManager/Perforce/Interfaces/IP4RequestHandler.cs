namespace Solvitra.AssetManager.Perforce.Interfaces
{
    /// <summary>
    /// Runs Perforce requests on the asset manager's connection.
    /// </summary>
    public interface IP4RequestHandler
    {
        /// <summary>
        /// Runs the request and fills its Status, FormattedErrors and RecordSet.
        /// </summary>
        void ActionRequest(P4RunCmdRequest request);
    }
}
