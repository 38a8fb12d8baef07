/*
 * Carries the tolerance of a collision detection and hands each contact the detectors find on to
 * the caller's ICollisionCallback.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    public class CollisionContext
    {
        /// <summary>
        /// The distance within which shapes count as touching.
        /// </summary>
        public float Tolerance;

        private readonly ICollisionCallback collisionCallback;

        public CollisionContext(ICollisionCallback collisionCallback)
        {
            this.collisionCallback = collisionCallback;
        }

        public bool OnCollided(CollisionShape shape0, CollisionShape shape1, ref Vector3 normal, IList<CollisionPoint> points)
        {
            return this.collisionCallback.OnCollided(shape0, shape1, ref normal, points);
        }
    }
}
