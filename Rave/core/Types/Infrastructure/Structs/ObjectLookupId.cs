/*
 * A value key pairing metadata type and episode, whose Equals and GetHashCode both use ordinal
 * case-insensitive comparison so that dictionary lookups agree.
 */
using System;

namespace Rave.Types.Infrastructure.Structs
{
    /// <summary>
    /// The key of an object lookup table: a metadata type and an episode, both matched ignoring
    /// case.
    /// </summary>
    public struct ObjectLookupId : IEquatable<ObjectLookupId>
    {
        /// <summary>
        /// Chaining this() lets the auto-property setters be used inside the struct constructor.
        /// </summary>
        public ObjectLookupId(string type, string episode) : this()
        {
            Type = type;
            Episode = episode;
        }

        public string Type { get; private set; }

        public string Episode { get; private set; }

        public bool Equals(ObjectLookupId other)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(Type, other.Type)
                   && StringComparer.OrdinalIgnoreCase.Equals(Episode, other.Episode);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectLookupId && Equals((ObjectLookupId)obj);
        }

        public override int GetHashCode()
        {
            // Null parts hash as empty strings; XOR is symmetric, so a swapped type and episode
            // hash alike but still compare unequal.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Type ?? string.Empty)
                   ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Episode ?? string.Empty);
        }
    }
}
