/*
 * Callback that receives two colliding CollisionShape instances, a normal passed by reference and
 * a list of CollisionPoint, and returns a bool to its caller.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    public interface ICollisionCallback
    {
        #region Methods
        bool OnCollided(CollisionShape shape0, CollisionShape shape1, ref Vector3 normal, IList<CollisionPoint> points);
        #endregion
    }
}
