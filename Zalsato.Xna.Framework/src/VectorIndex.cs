/*
 * Indexes the X, Y and Z components as 0–2; None takes the next value, 3.
 */
namespace Zalsato.Xna.Framework
{
    public enum VectorIndex : int
    {
        X = 0,
        Y = 1,
        Z = 2,
        None = 3
    }
}
