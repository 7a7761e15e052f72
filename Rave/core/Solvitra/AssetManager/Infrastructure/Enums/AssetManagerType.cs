/*
 * Names the type of asset store; Perforce is its only member.
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum AssetManagerType
    {
        Perforce
    }
}
