/*
 * Tests one rigid body's collision group against every collision group in the system by brute
 * force, handing each pair and the shared context to the pairwise DetectCollisions overload.
 */
namespace Zalsato.Xna.Framework.Physics.CollisionSystems
{
    /// <summary>
    /// A collision system that checks the collision group of a rigid body against
    /// every collision group of the system by brute force.
    /// </summary>
    public class SimpleCollisionSystem : CollisionSystem
    {
        #region Methods

        public override void DetectCollisions(RigidBody rigidBody, CollisionContext context)
        {
            // Every group is visited, with no culling, so the cost grows with the number of
            // groups.
            for (int i = 0; i < CollisionGroups.Count; i++)
                DetectCollisions(rigidBody.CollisionGroup, CollisionGroups[i], context);
        }

        #endregion
    }
}
