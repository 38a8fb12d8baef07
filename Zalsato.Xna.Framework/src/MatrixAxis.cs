/*
 * Names a matrix's three axis vectors and its translation as indices 0–3.
 */
namespace Zalsato.Xna.Framework
{
    public enum MatrixAxis : int
    {
        X = 0,
        Y = 1,
        Z = 2,
        Translation = 3
    }
}
