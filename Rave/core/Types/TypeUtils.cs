using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types
{
    /// <summary>
    /// Objects the editors share.
    /// </summary>
    public static class TypeUtils
    {
        /// <summary>
        /// The bank of rolloff curves (ROLLOFF_CURVES of the CURVES type), when the project has one.
        /// </summary>
        public static IXmlBank RolloffCurves { get; set; }

        /// <summary>
        /// The last object copied.
        /// </summary>
        public static IObjectInstance ObjectClipboard { get; set; }
    }
}
