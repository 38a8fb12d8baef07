/*
 * Models an infinite plane as a collision shape: the points p with Normal · p + Distance = 0, the
 * Normal pointing to the front side. It bounds all of space and has no volume or mass.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// Represents a planar CollisionShape.
    /// </summary>
    public class CollisionPlane : CollisionShape
    {
        #region Fields

        /// <summary>
        /// The unit normal of the plane.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// The signed distance of the origin from the plane.
        /// </summary>
        public float Distance;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the CollisionPlane class.
        /// </summary>
        public CollisionPlane() : base(CollisionShapeType.Plane)
        {
        }

        #endregion

        #region Methods

        protected override void CalculateAABB()
        {
            AABB.Min = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            AABB.Max = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }

        /// <summary>
        /// The segment meets the plane where Normal · (ray.Position + t * ray.Vector) + Distance
        /// is zero, for t from 0 to 1; a segment parallel to the plane misses it.
        /// </summary>
        public override bool IntersectsWith(ref CollisionRay ray, out Vector3 position, out Vector3 normal, out float t)
        {
            float denominator = Vector3Extension.Dot(ref Normal, ref ray.Vector);
            t = denominator == 0.0f ? -1.0f : -(Vector3Extension.Dot(ref Normal, ref ray.Position) + Distance) / denominator;
            if (t < 0.0f || t > 1.0f)
            {
                position = Vector3.Zero;
                normal = Vector3.Zero;
                t = 0.0f;

                return false;
            }

            ray.GetPointAt(t, out position);
            normal = Normal;
            return true;
        }

        protected internal override float GetVolume()
        {
            return 0.0f;
        }

        public override void CalculateMassProperties(float density, out float mass, out Matrix inertiaTensor)
        {
            mass = 0.0f;
            inertiaTensor = new Matrix();
        }

        #endregion
    }
}
