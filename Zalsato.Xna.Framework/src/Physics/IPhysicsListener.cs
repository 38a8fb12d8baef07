/*
 * Two hooks, PreStep and PostStep, each called with the elapsed time as a float.
 */
namespace Zalsato.Xna.Framework.Physics
{
    public interface IPhysicsListener
    {
        #region Methods
        void PreStep(float elapsed);
        void PostStep(float elapsed);
        #endregion
    }
}
