/*
 * Indexes the eight box corners 0–7: right adds 4, bottom adds 2 and back adds 1, while the
 * single-side names hold only 0 or 1.
 */
namespace Zalsato.Xna.Framework
{
    public enum BoxCornerType : int
    {
        Left = 0,
        LeftTopFront = 0,
        LeftTopBack = 1,
        Right = 1,
        Top = 0,
        LeftBottomFront = 2,
        LeftBottomBack = 3,
        RightTopFront = 4,
        RightTopBack = 5,

        Bottom = 1,
        Front = 0,
        Back = 1,
        RightBottomFront = 6,
        RightBottomBack = 7
    }
}
