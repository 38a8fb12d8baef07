/*
 * A rigid body: its collision group, which sits at the body's position, its orientation, linear
 * and angular velocity, and the constraints acting on it. A body without mass properties has
 * zero inverse mass and inertia, so impulses do not move it.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    public class RigidBody
    {
        #region Fields

        public Matrix Orientation = Matrix.Identity;

        public Vector3 Velocity;

        /// <summary>
        /// The angular velocity.
        /// </summary>
        public Vector3 Rotation;

        public RigidBodyFlags Flags;

        internal float inverseMass;
        internal Matrix inverseInertiaTensorWorld;

        #endregion

        #region Initialization

        public RigidBody()
        {
            this.CollisionGroup = new CollisionGroup();
            this.Constraints = new ConstraintCollection();
        }

        #endregion

        #region Properties

        public CollisionGroup CollisionGroup { get; private set; }

        public ConstraintCollection Constraints { get; private set; }

        /// <summary>
        /// The position of the body, which is the position of its collision group.
        /// </summary>
        public Vector3 Position
        {
            get { return this.CollisionGroup.Position; }
            set { this.CollisionGroup.Position = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the mass and the body-space inertia tensor, such as those a shape's
        /// CalculateMassProperties gives; the inertia is turned into world space with the current
        /// orientation.
        /// </summary>
        public void SetMassProperties(float mass, Matrix inertiaTensor)
        {
            this.inverseMass = 1.0f / mass;
            this.inverseInertiaTensorWorld = MatrixExtension.Multiply33(
                MatrixExtension.Multiply33(MatrixExtension.Transpose33(this.Orientation), MatrixExtension.Invert33(inertiaTensor)),
                this.Orientation);
        }

        /// <summary>
        /// Applies an impulse at a point in world space, changing the linear and angular velocity.
        /// </summary>
        public void ApplyForceImpulse(ref Vector3 impulse, ref Vector3 worldPosition)
        {
            this.Velocity.X += impulse.X * this.inverseMass;
            this.Velocity.Y += impulse.Y * this.inverseMass;
            this.Velocity.Z += impulse.Z * this.inverseMass;

            Vector3 position = this.Position;
            float x = worldPosition.X - position.X;
            float y = worldPosition.Y - position.Y;
            float z = worldPosition.Z - position.Z;

            // The torque impulse is the lever arm crossed with the impulse.
            float tx = y * impulse.Z - z * impulse.Y;
            float ty = z * impulse.X - x * impulse.Z;
            float tz = x * impulse.Y - y * impulse.X;

            this.Rotation.X += tx * this.inverseInertiaTensorWorld.M11 + ty * this.inverseInertiaTensorWorld.M21 + tz * this.inverseInertiaTensorWorld.M31;
            this.Rotation.Y += tx * this.inverseInertiaTensorWorld.M12 + ty * this.inverseInertiaTensorWorld.M22 + tz * this.inverseInertiaTensorWorld.M32;
            this.Rotation.Z += tx * this.inverseInertiaTensorWorld.M13 + ty * this.inverseInertiaTensorWorld.M23 + tz * this.inverseInertiaTensorWorld.M33;
        }

        #endregion
    }
}
