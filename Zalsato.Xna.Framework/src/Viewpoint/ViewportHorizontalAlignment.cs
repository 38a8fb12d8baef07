/*
 * Horizontal placement choices for a viewport: None, Left, Right or Full.
 */
namespace Zalsato.Xna.Framework.Viewpoint
{
    public enum ViewportHorizontalAlignment : int
    {
        None = 0,
        Left = 1,
        Right = 2,
        Full = 3
    }
}
