/*
 * Internal tag for the kind of collision shape, with None as 0.
 */
namespace Zalsato.Xna.Framework.Physics
{
    internal enum CollisionShapeType : int
    {
        None = 0,
        Plane = 1,
        Sphere = 2,
        Box = 3,
        Mesh = 4
    }
}
