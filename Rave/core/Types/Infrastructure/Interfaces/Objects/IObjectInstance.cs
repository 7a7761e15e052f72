using System.Collections.Generic;
using System.Xml;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Structs;

namespace Rave.Types.Infrastructure.Interfaces.Objects
{
    /// <summary>
    /// One object of a bank: its node, its names and the objects its fields refer to.
    /// </summary>
    public interface IObjectInstance
    {
        string Name { get; }

        /// <summary>
        /// The metadata type, e.g. SOUNDS.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// The object's own type, its element name, e.g. SimpleSound.
        /// </summary>
        string TypeName { get; }

        XmlNode Node { get; }

        IObjectBank Bank { get; }

        IEnumerable<ObjectRef> References { get; }

        /// <summary>
        /// A copy of the object whose node lies in a document of its own, so that changing the
        /// copy leaves the bank as it is.
        /// </summary>
        IObjectInstance Copy();
    }
}
