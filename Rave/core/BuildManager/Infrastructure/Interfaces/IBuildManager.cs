using System;
using rage;
using Rave.BuildManager.Infrastructure.Enums;

namespace Rave.BuildManager.Infrastructure.Interfaces
{
    /// <summary>
    /// Runs the project's builds: metadata builds through the metadata compiler, build sets on the
    /// build server.
    /// </summary>
    public interface IBuildManager
    {
        /// <summary>
        /// Raised before each build, so that changed banks are saved first.
        /// </summary>
        event Action SaveAllBanks;

        /// <summary>
        /// Runs the metadata compiler on the metadata type, for its code or its data.
        /// </summary>
        void Build(MetadataBuildType buildType, audMetadataType metadataType);

        /// <summary>
        /// Sends the build set's job, for one platform tag or "All Platforms", to the build
        /// server. onFinished, when not null, is called with whether the build succeeded.
        /// </summary>
        void Build(audBuildSet buildSet, string platform, Action<bool> onFinished);
    }
}
