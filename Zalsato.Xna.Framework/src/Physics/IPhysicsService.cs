/*
 * Exposes the CollisionSystem and three IList collections: RigidBody instances, Constraint
 * instances and IPhysicsListener instances.
 */
using System.Collections.Generic;

namespace Zalsato.Xna.Framework.Physics
{
    public interface IPhysicsService
    {
        #region Properties
        CollisionSystem CollisionSystem { get; }

        IList<RigidBody> RigidBodies { get; }
        IList<Constraint> Constraints { get; }
        IList<IPhysicsListener> Listeners { get; }
        #endregion
    }
}
