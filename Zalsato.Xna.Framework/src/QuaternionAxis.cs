/*
 * Selects which rotated basis vector QuaternionExtension.GetAxis returns; any other value throws.
 */
namespace Zalsato.Xna.Framework
{
    public enum QuaternionAxis : int
    {
        Right = 0,
        Up = 1,
        Forward = 2
    }
}
