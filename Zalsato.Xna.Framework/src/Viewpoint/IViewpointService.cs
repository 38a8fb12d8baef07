/*
 * Read-only contract exposing the CameraCollection and the active Camera.
 */
namespace Zalsato.Xna.Framework.Viewpoint
{
    public interface IViewpointService
    {
        #region Properties
        Camera ActiveCamera { get; }
        CameraCollection Cameras { get; }
        #endregion
    }
}
