/*
 * Extends ICloneable with a CopyFrom that takes another such object, and Reset.
 */
using System;

namespace rageUsefulCSharpToolClasses
{
    public interface IRageClonableObject : ICloneable
    {
        void CopyFrom (IRageClonableObject other);
        void Reset();
    }
} // namespace rageUsefulCSharpToolClasses
