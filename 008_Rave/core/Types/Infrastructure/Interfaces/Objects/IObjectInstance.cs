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
    }
}
