using Solvitra.AssetManager.Interfaces;

namespace Rave.AssetManager.Infrastructure.Interfaces
{
    /// <summary>
    /// Rave's hold on the asset manager the project loader connected.
    /// </summary>
    public interface IRaveAssetManager
    {
        void SetAssetManager(IAssetManager assetManager);
    }
}
