/*
 * Pulls the camera toward a point fixed relative to a target using a damped spring, and aims it at
 * a second point on the target. Each Update asks the callback for the target's position and
 * orientation, then builds a frame from the target's forward direction and world up. It offsets
 * the desired camera position and the look-at point within that frame, then integrates the spring
 * force into velocity and position. The base Update then rebuilds View from the new position.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Viewpoint.Cameras
{
    /// <summary>
    /// Represents a camera that chases a target.  This class is
    /// exposed as a GameComponent.
    /// </summary>
    public class ChaseCamera : Camera
    {
        #region Private Members

        /// <summary>
        /// The callback is required and is queried on every Update for the target's transform.
        /// </summary>
        private ICameraCallback callback;

        public Vector3 ChasePosition;
        /// <summary>
        /// World up serves both as the view's up vector and as the up axis of the offset frame.
        /// </summary>
        private Vector3 ChaseUp = Vector3.Up;
        /// <summary>
        /// Setting Matrix.Forward stores the negated direction in the third row, so a positive Z
        /// offset points backward. The default (0, 30, 30) puts the desired position 30 units above
        /// the target and 30 units behind it.
        /// </summary>
        public Vector3 TargetPositionOffset = new Vector3(0, 30, 30);
        public Vector3 LookAtOffset = new Vector3(0, 2.8f, 0);

        private Vector3 targetPosition;
        private Vector3 lookAt;
        private Vector3 chaseDirection;
        private Vector3 velocity;

        /// <summary>
        /// The Mass setter keeps inverseMass in sync. A mass of 0 makes inverseMass infinite, which
        /// turns the camera position into NaN on the next step.
        /// </summary>
        private float mass = 50;
        private float inverseMass = 1.0f / 50;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ChaseCamera class.
        /// </summary>
        /// <param name="game">
        /// A reference to the game which this Camera will
        /// be a part of.
        /// </param>
        /// <param name="name">
        /// The name of this Camera to identify with the
        /// drawing component.
        /// </param>
        /// <param name="callback">
        /// A reference to an object that implements
        /// the ICameraCallback interface.
        /// </param>
        public ChaseCamera(Game game, string name, ICameraCallback callback) :
            base(game, name)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            this.callback = callback;

            // With mass 50, these defaults give an angular frequency of sqrt(1800/50) = 6 rad/s
            // and a damping ratio of 600 / (2 × sqrt(1800 × 50)) = 1. The camera is therefore
            // critically damped and settles without overshooting.
            Stiffness = 1800.0f;
            Damping = 600.0f;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the stiffness applied to the camera.
        /// </summary>
        public float Stiffness { get; set; }

        /// <summary>
        /// Gets or sets the damping applied to the camera.
        /// </summary>
        public float Damping { get; set; }

        /// <summary>
        /// Gets or sets the mass of the camera.
        /// </summary>
        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                inverseMass = 1.0f / mass;
            }
        }

        #endregion

        #region View and Projection Matrix Methods

        protected override void UpdateView()
        {
            // Orientation is ignored here; the view comes only from Position, the look-at point
            // and world up. Before the first Update, lookAt is the zero vector.
            View = Matrix.CreateLookAt(Position, lookAt, ChaseUp);
        }

        #endregion

        #region GameComponent Implementation

        /// <summary>
        /// Updates the ChaseCamera.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A zero elapsed time leaves both velocity and position unchanged for that frame.
            float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Matrix chaseOrientation = Matrix.Identity;

            // The callback overwrites ChasePosition and chaseOrientation through the ref
            // parameters.
            callback.GetTransform(ref ChasePosition, ref chaseOrientation);

            chaseDirection = chaseOrientation.Forward;

            Matrix cameraOrientation = Matrix.Identity;
            cameraOrientation.Forward = chaseDirection;
            cameraOrientation.Up = ChaseUp;
            cameraOrientation.Right = Vector3.Cross(ChaseUp, chaseDirection);
            targetPosition = ChasePosition +
                Vector3.TransformNormal(TargetPositionOffset, cameraOrientation);

            lookAt = ChasePosition +
                Vector3.TransformNormal(LookAtOffset, cameraOrientation);

            // This is the displacement from the desired position, which is what the spring acts
            // on.
            Vector3 displacement = Position - targetPosition;

            Vector3 springForce = displacement * -Stiffness;
            Vector3 dampingForce = velocity * Damping;

            // The spring pulls against the displacement and the damping term opposes velocity.
            Vector3 force = springForce - dampingForce;

            Vector3 acceleration = force * inverseMass;

            // Velocity is updated first and the new velocity then moves the position
            // (semi-implicit Euler). For example, starting at rest 10 units off target with a 1/60
            // s step: force = -18000, acceleration = -360, velocity = -6, and the camera moves 0.1
            // units.
            velocity += acceleration * seconds;

            Position += velocity * seconds;

            // The base Update calls the overridden UpdateView, so View uses the position just
            // integrated.
            base.Update (gameTime);
        }

        #endregion
    }
}
