/*
 * Combinable rigid body flags, each a separate bit: 1, 2, 4 and 8.
 */
using System;

namespace Zalsato.Xna.Framework.Physics
{
    [Flags]
    public enum RigidBodyFlags : int
    {
        None = 0,
        Disabled = 1,
        AutoDisable = 2,
        Static = 4,
        NoResponse = 8
    }
}
