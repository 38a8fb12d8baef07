/*
 * Flag set for collision groups; Sensor, value 1, is the only bit defined.
 */
using System;

namespace Zalsato.Xna.Framework.Physics
{
    [Flags]
    public enum CollisionGroupFlags : int
    {
        None = 0,
        Sensor = 1
    }
}
