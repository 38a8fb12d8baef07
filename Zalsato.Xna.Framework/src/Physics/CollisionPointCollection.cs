/*
 * A collection of contact points taken from a shared static pool; Recycle empties a collection
 * before returning it to the pool.
 */
using System.Collections.ObjectModel;

namespace Zalsato.Xna.Framework.Physics
{
    public class CollisionPointCollection : Collection<CollisionPoint>
    {
        public CollisionPointCollection()
        {
        }
        
        static ObjectPool<CollisionPointCollection> pool = new ObjectPool<CollisionPointCollection>(8);

        internal static CollisionPointCollection Retrieve()
        {
            return pool.Retrieve();
        }

        internal static void Recycle(CollisionPointCollection collisionPoints)
        {
            // Clear only drops the references, and the contained points are not passed to
            // CollisionPoint.Recycle here.
            collisionPoints.Clear();
            pool.Recycle(collisionPoints);
        }
    }
}
