/*
 * Callback that receives the camera position and orientation by reference, so an implementation
 * can change either one.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Viewpoint
{
    public interface ICameraCallback
    {
        #region Methods
        void GetTransform(ref Vector3 position, ref Matrix orientation);
        #endregion
    }
}
