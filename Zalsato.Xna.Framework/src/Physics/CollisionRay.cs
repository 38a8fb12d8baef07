/*
 * A ray segment: the points Position + t * Vector for t from 0 to 1.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// A ray segment used for intersection tests with collision shapes.
    /// </summary>
    public struct CollisionRay
    {
        /// <summary>
        /// The start of the segment.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The direction and length of the segment.
        /// </summary>
        public Vector3 Vector;

        /// <summary>
        /// Gets the point Position + t * Vector.
        /// </summary>
        public void GetPointAt(float t, out Vector3 point)
        {
            point.X = Position.X + Vector.X * t;
            point.Y = Position.Y + Vector.Y * t;
            point.Z = Position.Z + Vector.Z * t;
        }
    }
}
