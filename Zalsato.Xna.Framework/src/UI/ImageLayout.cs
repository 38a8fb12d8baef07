/*
 * Ways to fit an image into its area, numbered 0–4 from None to Zoom.
 */
namespace Zalsato.Xna.Framework.UI
{
    public enum ImageLayout : int
    {
        None = 0,
        Tile = 1,
        Center = 2,
        Stretch = 3,
        Zoom = 4
    }
}
