/*
 * A camera that, each frame, asks its callback for a point to look at and turns to face it from
 * its current Position. It builds its axes from CameraUp before the base Camera update runs.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Viewpoint.Cameras
{
    public class LookAtCamera : Camera
    {
        private ICameraCallback callback;

        #region Fields...

        public Vector3 CameraUp = Vector3.Up;

        #endregion

        public LookAtCamera(Game game, string name, ICameraCallback callback)
            : base(game, name)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            this.callback = callback;
        }

        #region Methods...

        public override void Update(GameTime gameTime)
        {
            Vector3 lookAt = Vector3.Zero;
            Matrix world = Matrix.Identity;
            callback.GetTransform(ref lookAt, ref world);

            // The target must differ from Position and must not lie straight along CameraUp, or a
            // zero vector is normalized and the axes become NaN.
            Orientation.Forward = Vector3.Normalize(lookAt - Position);
            Orientation.Right = Vector3.Normalize(Vector3.Cross(Orientation.Forward, CameraUp));
            // Up is recomputed from Right and Forward, so it stays perpendicular to both even when
            // CameraUp is not.
            Orientation.Up = Vector3.Cross(Orientation.Right, Orientation.Forward);

            base.Update(gameTime);
        }

        #endregion
    }
}
