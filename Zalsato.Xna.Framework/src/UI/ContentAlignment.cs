/*
 * Nine alignment positions numbered row by row, so value / 3 gives the row and value % 3 gives the
 * column.
 */
namespace Zalsato.Xna.Framework.UI
{
    public enum ContentAlignment : int
    {
        TopLeft = 0,
        TopCenter = 1,
        TopRight = 2,

        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,

        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8
    }
}
