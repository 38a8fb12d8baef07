/*
 * Combinable text layout flags. Left, Top and Default are all 0, so testing them with a bitwise
 * AND always fails. Check for the absence of the other alignment bits instead.
 */
using System;

namespace Zalsato.Xna.Framework.Graphics
{
    [Flags]
    public enum TextFormatFlags : int
    {
        Default = 0,
        Left = 0,
        HorizontalCenter = 1,
        Right = 2,

        Top = 0,
        VerticalCenter = 4,
        Bottom = 8,

        WordBreak = 16,
        SingleLine = 32,
        ExpandTabs = 64,
        PathEllipsis = 16384,
        EndEllipsis = 32768,
        RightToLeft = 131072,
        WordEllipsis = 262144
    }
}
