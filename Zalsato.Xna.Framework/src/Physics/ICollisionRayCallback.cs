/*
 * Filter contract: CanCompare answers true or false for each CollisionGroup it is given.
 */
namespace Zalsato.Xna.Framework.Physics
{
    public interface ICollisionRayCallback
    {
        #region Methods
        bool CanCompare(CollisionGroup collisionGroup);
        #endregion
    }
}
