/*
 * Docking choices for a control; these are single values, not flags, with Fill as 5.
 */
namespace Zalsato.Xna.Framework.UI
{
    public enum DockStyle : int
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Left = 3,
        Right = 4,
        Fill = 5
    }
}
