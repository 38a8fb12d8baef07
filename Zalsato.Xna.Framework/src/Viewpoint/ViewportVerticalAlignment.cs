/*
 * Vertical placement choices for a viewport: None, Top, Bottom or Full.
 */
namespace Zalsato.Xna.Framework.Viewpoint
{
    public enum ViewportVerticalAlignment : int
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Full = 3
    }
}
