/*
 * Base type for the collision shapes. A shape sits at its collision group's position plus its
 * OffsetPosition, keeps an axis-aligned bound of itself in AABB, and supplies ray intersection,
 * volume and mass properties.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// A shape that takes part in collision detection.
    /// </summary>
    public abstract class CollisionShape
    {
        #region Fields

        /// <summary>
        /// The world position of the shape.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The world orientation of the shape.
        /// </summary>
        public Matrix Orientation = Matrix.Identity;

        /// <summary>
        /// The offset of the shape from its collision group's position.
        /// </summary>
        public Vector3 OffsetPosition;

        /// <summary>
        /// The axis-aligned box that bounds the shape in world space.
        /// </summary>
        public BoundingBox AABB;

        internal readonly CollisionShapeType shapeType;

        #endregion

        #region Initialization

        internal CollisionShape(CollisionShapeType shapeType)
        {
            this.shapeType = shapeType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The collision group the shape has been added to.
        /// </summary>
        public CollisionGroup CollisionGroup { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Places the shape at its group's position plus its offset and recalculates its bound.
        /// </summary>
        internal void UpdatePosition()
        {
            Position = CollisionGroup.Position + OffsetPosition;
            CalculateAABB();
        }

        protected abstract void CalculateAABB();

        public abstract bool IntersectsWith(ref CollisionRay ray, out Vector3 position, out Vector3 normal, out float t);

        protected internal abstract float GetVolume();

        public abstract void CalculateMassProperties(float density, out float mass, out Matrix inertiaTensor);

        #endregion
    }
}
