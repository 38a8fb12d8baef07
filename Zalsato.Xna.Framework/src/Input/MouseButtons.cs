/*
 * Bit flags, so several mouse buttons fit in one value; Left | Right = 3.
 */
using System;

namespace Zalsato.Xna.Framework.Input
{
    [Flags]
    public enum MouseButtons : int
    {
        Left = 0x0001,
        Right = 0x0002,
        Middle = 0x0004
    }
}
