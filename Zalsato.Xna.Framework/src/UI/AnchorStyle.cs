/*
 * Flags for anchoring a control to its edges; for example, Top | Left = 5.
 */
using System;

namespace Zalsato.Xna.Framework.UI
{
    [Flags]
    public enum AnchorStyle : int
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 4,
        Right = 8
    }
}
