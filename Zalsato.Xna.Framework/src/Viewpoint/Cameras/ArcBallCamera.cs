/*
 * Orbits a camera around Target using keyboard and game pad input. Each Update splits the current
 * Orientation into heading, pitch and roll. It changes heading and pitch from turn input and the
 * distance to Target from zoom input, clamps them, rebuilds Orientation and then places Position
 * at that distance along its backward axis. The input service is fetched in Initialize, which must
 * run before Update.
 */
namespace Zalsato.Xna.Framework.Viewpoint.Cameras
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Zalsato.Xna.Framework;
    using Zalsato.Xna.Framework.Input;

    public class ArcBallCamera : Camera
    {
        // Modifiers and variables
        public Vector3 Target;
        /// <summary>
        /// This is 0 unless set, so by default pitch is clamped to between -π/2 and 0.
        /// </summary>
        public float MaximumArc;
        public float MinimumArc = -MathHelper.PiOver2;
        public float MaximumDistance = 200.0f;
        public float MinimumDistance = 50.0f;

        private IInputService inputService;        

        public ArcBallCamera(Game game, string name)
            : base(game, name)
        {
        }

        protected IInputService InputService
        {
            get { return inputService; }
        }

        // Initialize some stuff.
        public override void Initialize()
        {            
            inputService = Game.GetService<IInputService>();
            
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // Hook into the time.
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Decompose the cameras matrix.
            float heading, pitch, roll;
            MatrixExtension.Decompose(ref Orientation, out heading, out pitch, out roll);

            // Getting deltas.
            float x = Position.X - Target.X;
            float y = Position.Y - Target.Y;
            float z = Position.Z - Target.Z;

            // Determining the sqrt for distance.
            float distance = (float)Math.Sqrt(x * x + y * y + z * z);

            // Determining the "orientation" of the camera.
            pitch -= InputService.GetGamePadLeftThumbStick(0).Y * elapsedTime * 0.005f;
            if (inputService.IsKeyDown(Keys.W))
            {
                pitch -= elapsedTime * 0.005f;
            }
            if (inputService.IsKeyDown(Keys.S))
            {
                pitch += elapsedTime * 0.005f;
            }

            pitch = MathHelper.Clamp(pitch, MinimumArc, MaximumArc);

            // Determining the "heading" of the camera.
            heading += InputService.GetGamePadLeftThumbStick(0).X * elapsedTime * 0.005f;
            if (inputService.IsKeyDown(Keys.A))
            {
                heading -= elapsedTime * 0.005f;
            }
            if (inputService.IsKeyDown(Keys.D))
            {
                heading += elapsedTime * 0.005f;
            }

            // Determining the "distance" buttons are pressed.
            distance += (InputService.GetGamePadRightTrigger(0) - InputService.GetGamePadLeftTrigger(0))*elapsedTime*0.5f;
            if (inputService.IsKeyDown(Keys.X))
            {
                distance -= elapsedTime * 0.5f;
            }
            if (inputService.IsKeyDown(Keys.C))
            {
                distance += elapsedTime * 0.5f;
            }

            distance = MathHelper.Clamp(distance, MinimumDistance, MaximumDistance);

            // Recompose the matrix based on new changes.
            Matrix.CreateFromYawPitchRoll(heading, pitch, roll, out Orientation);          
            // Row three of an XNA matrix is its Backward vector, so looking along Forward from
            // Position leads back to Target, distance units away.
            Position.X = Target.X + Orientation.M31 * distance;
            Position.Y = Target.Y + Orientation.M32 * distance;
            Position.Z = Target.Z + Orientation.M33 * distance;

            base.Update(gameTime);
        }
    }
}
