/*
 * A request's outcome; the handler sets Failed whenever the run returns errors.
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum RequestStatus
    {
        Succeeded,
        Failed
    }
}
