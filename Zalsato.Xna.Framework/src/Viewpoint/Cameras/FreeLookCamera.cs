/*
 * A flying camera steered by gamepad 0 and the keyboard. Each Update splits the orientation into
 * yaw, pitch and roll, turns it with the right thumbstick and rebuilds it. It then moves Position
 * along the camera's own forward and right axes and along world up. Initialize must run before
 * Update, because Update reads the input service that Initialize stores.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Zalsato.Xna.Framework.Input;

namespace Zalsato.Xna.Framework.Viewpoint.Cameras
{
    public class FreeLookCamera : Camera
    {
        public FreeLookCamera(Game game, string name)
            : base(game, name)
        {

        }

        #region Fields...

        private IInputService inputService;
        private Vector2[] mouseSmoothingCache = new Vector2[10];

        #endregion

        #region Properties...

        protected IInputService InputService
        {
            get { return inputService; }
        }

        #endregion

        #region Methods...

        public override void Initialize()
        {
            inputService = Game.GetService<IInputService>();

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            float yawOrientation, pitchOrientation, rollOrientation;
            MatrixExtension.Decompose(ref Orientation, out yawOrientation, out pitchOrientation, out rollOrientation);

            // Yaw turns ten times faster than pitch. Holding the stick fully over for 0.5 s
            // changes yaw by 5 radians and pitch by only 0.5.
            yawOrientation -= InputService.GetGamePadRightThumbStick(0).X * elapsed * 10.0f;
            pitchOrientation -= InputService.GetGamePadRightThumbStick(0).Y * elapsed;

            Orientation = Matrix.CreateFromYawPitchRoll(yawOrientation, pitchOrientation, rollOrientation);

            const float cameraSpeed = 40.0f;

            // The distance covered this frame. At 40 units per second and 1/60 s this is about
            // 0.67 units.
            float walk = elapsed * cameraSpeed;
            // Negative means forward, because the row used below is the orientation's backward
            // axis. Pushing the stick up or holding W therefore moves the camera forward.
            float positionForward = -InputService.GetGamePadLeftThumbStick(0).Y * walk;
            if (inputService.IsKeyDown(Keys.W))
            {
                positionForward -= walk;
            }
            if (inputService.IsKeyDown(Keys.S))
            {
                positionForward += walk;
            }

            float positionRight = InputService.GetGamePadLeftThumbStick(0).X * walk;
            if (inputService.IsKeyDown(Keys.A))
            {
                positionRight -= walk;
            }
            if (inputService.IsKeyDown(Keys.D))
            {
                positionRight += walk;
            }

            // Triggers range from 0 to 1. The right trigger raises the camera and the left lowers
            // it, and X and C do the same on the keyboard.
            float positionUp = (InputService.GetGamePadRightTrigger(0) - InputService.GetGamePadLeftTrigger(0)) * elapsed * cameraSpeed;
            if (inputService.IsKeyDown(Keys.X))
            {
                positionUp -= walk;
            }
            if (inputService.IsKeyDown(Keys.C))
            {
                positionUp += walk;
            }

            // Row 3 (M31–M33) is the backward axis and row 1 (M11–M13) is the right axis, so both
            // movements follow the camera's current facing.
            Position.X += Orientation.M31 * positionForward + Orientation.M11 * positionRight;
            Position.Y += Orientation.M32 * positionForward + Orientation.M12 * positionRight;
            Position.Z += Orientation.M33 * positionForward + Orientation.M13 * positionRight;
            // Vertical movement uses world Y whatever the camera's orientation.
            Position.Y += positionUp;

            base.Update(gameTime);
        }

        #endregion
    }
}
