/*
 * Base type for the fine collision test between two shapes of given kinds.
 */
namespace Zalsato.Xna.Framework.Physics
{
    public abstract class CollisionDetector
    {
        public abstract void Detect(CollisionShape shape0, CollisionShape shape1, CollisionContext context);
    }
}
