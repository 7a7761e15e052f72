using System.Collections.Generic;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;

namespace Solvitra.AssetManager.Main
{
    /// <summary>
    /// Hands out one asset manager of each type, shared by Rave and its plug-ins.
    /// </summary>
    public static class AssetManagerFactory
    {
        private static readonly Dictionary<AssetManagerType, IAssetManager> m_Instances = new Dictionary<AssetManagerType, IAssetManager>();

        /// <summary>
        /// Returns the asset manager of the type, or null for a type there is none of.
        /// </summary>
        public static IAssetManager GetInstance(AssetManagerType type)
        {
            lock (m_Instances)
            {
                IAssetManager instance;
                if (!m_Instances.TryGetValue(type, out instance))
                {
                    switch (type)
                    {
                        case AssetManagerType.Perforce:
                            instance = new PerforceAssetManager();
                            break;
                        default:
                            return null;
                    }
                    m_Instances.Add(type, instance);
                }
                return instance;
            }
        }
    }
}
