using Rave.AssetManager.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;

namespace Rave.AssetManager
{
    public class RaveAssetManager : IRaveAssetManager
    {
        private IAssetManager m_AssetManager;

        /// <summary>
        /// Points Rave at the asset manager the project loader connected.
        /// </summary>
        public void SetAssetManager(IAssetManager assetManager)
        {
            m_AssetManager = assetManager;
        }
    }
}
