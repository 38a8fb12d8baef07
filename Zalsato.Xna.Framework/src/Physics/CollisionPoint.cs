/*
 * Holds one contact between two bodies: its position relative to each body, its depth, and two
 * internal velocity values. Instances are taken from and returned to a shared static pool, so
 * points can be reused.
 */
using Microsoft.Xna.Framework;
using System;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// A collided point on two collision objects
    /// </summary>
    public class CollisionPoint
    {
        /// <summary>
        /// The contact position relative to the first body.
        /// </summary>
        public Vector3 RelativePosition0;

        /// <summary>
        /// The contact position relative to the second body.
        /// </summary>
        public Vector3 RelativePosition1;

        /// <summary>
        /// Reads and writes the same Depth field, so both names always agree.
        /// </summary>
        [Obsolete("Use the less suggestive CollisionPoint.Depth field instead.")]
        public float Penetration
        {
            get { return Depth; }
            set { Depth = value; }
        }

        /// <summary>
        /// The depth of contact between the two objects on this contact point.
        /// </summary>
        public float Depth;

        //Implementation
        internal float velocityChange = 0.0f;
        /// <summary>
        /// Internal working values; Retrieve sets both to zero.
        /// </summary>
        internal float desiredVelocityChange = 0.0f;

        /// <summary>
        /// Initializes a new instance of the CollisionPoint class.
        /// </summary>
        public CollisionPoint()
        {
        }

        /// <summary>
        /// One pool is shared by all callers, with 128 passed to its constructor.
        /// </summary>
        static ObjectPool<CollisionPoint> pool = new ObjectPool<CollisionPoint>(128);
        internal static CollisionPoint Retrieve()
        {
            // Only the two internal values are reset, so the positions and Depth keep whatever the
            // recycled point last held and must be set by the caller.
            CollisionPoint point = pool.Retrieve();

            point.velocityChange = 0;
            point.desiredVelocityChange = 0;

            return point;
        }

        internal static void Recycle(CollisionPoint point)
        {
            // The point goes back to the pool without being cleared.
            pool.Recycle(point);
        }
    }
}
