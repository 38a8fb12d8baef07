/*
 * Models a sphere as a collision shape. It derives a box bound from its centre and radius, and
 * intersects a ray segment with the sphere by solving a quadratic. It also supplies the volume,
 * the mass and a diagonal inertia tensor, which is passed through MatrixExtension.TransferAxis
 * with the shape's offset.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// Represents a spherical CollisionShape.
    /// </summary>
    public class CollisionSphere : CollisionShape
    {
        #region Fields

        /// <summary>
        /// The radius of the represented sphere.
        /// </summary>
        public float Radius;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the CollisionSphere class.
        /// </summary>
        public CollisionSphere() : base(CollisionShapeType.Sphere)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The box spans one radius on each side of Position on every axis; for example, centre
        /// (1,2,3) with radius 2 gives min (-1,0,1) and max (3,4,5).
        /// </summary>
        protected override void CalculateAABB()
        {
            AABB.Min.X = Position.X - Radius;
            AABB.Max.X = Position.X + Radius;
            AABB.Min.Y = Position.Y - Radius;
            AABB.Max.Y = Position.Y + Radius;
            AABB.Min.Z = Position.Z - Radius;
            AABB.Max.Z = Position.Z + Radius;
        }

        /// <summary>
        /// Points on the segment are ray.Position + t * ray.Vector with t from 0 to 1, and |c +
        /// t*v|² = r² is solved for t. Example: sphere at the origin with radius 1, ray from
        /// (-3,0,0) along (4,0,0). This gives length2 16, numerator0 -12, numerator1 9 and a
        /// discriminant of 144 - 16*8 = 16, root 4. Then t0 = 0.5 and t1 = 1, so the hit is
        /// (-1,0,0) with normal (-1,0,0).
        /// </summary>
        public override bool IntersectsWith(ref CollisionRay ray, out Vector3 position, out Vector3 normal, out float t)
        {
            Vector3 c = new Vector3(ray.Position.X - Position.X, ray.Position.Y - Position.Y, ray.Position.Z - Position.Z);
            float r2 = Radius * Radius;
            float length2 = ray.Vector.LengthSquared();

            // a ray of zero length has no direction to follow
            if (length2 <= 0.0f)
            {
                position = Vector3.Zero;
                normal = Vector3.Zero;
                t = 0.0f;

                return false;
            }

            // numerator0 is the half linear term c·v and numerator1 is |c|²; temp is the reduced
            // discriminant of t²|v|² + 2t(c·v) + |c|² - r² = 0.
            float numerator0 = Vector3Extension.Dot(ref c, ref ray.Vector);
            float numerator1 = c.LengthSquared();
            float temp = numerator0 * numerator0 - length2 * (numerator1 - r2);
            // A negative discriminant means even the infinite line through the ray misses the
            // sphere.
            if (temp < 0)
            {
                position = Vector3.Zero;
                normal = Vector3.Zero;
                t = 0.0f;

                return false;
            }

            temp = (float)Math.Sqrt(temp);

            // there are two intersections, we use the first one
            float t0 = (-numerator0 - temp) / (length2);
            float t1 = (-numerator0 + temp) / (length2);
            if (t0 > 1.0f || t1 < 0.0f) // both intersections lie outside the ray segment
            {
                position = Vector3.Zero;
                normal = Vector3.Zero;
                t = 0.0f;

                return false;
            }

            // Clamping t0 at zero makes a segment that starts inside the sphere report its own
            // start point (t = 0) as the hit.
            t = Math.Max(t0, 0.0f);

            ray.GetPointAt(t, out position);
            normal = Vector3.Zero;
            // The normal points from the sphere's centre to the hit point before it is normalized.
            normal.X = position.X - Position.X;
            normal.Y = position.Y - Position.Y;
            normal.Z = position.Z - Position.Z;
            Vector3Extension.SafeNormalize(ref normal);
            return true;
        }

        protected internal override float GetVolume()
        {
            // The result is the constant times the cube of the radius; for example, radius 2 gives
            // about 33.51.
            return 4.1887903f * Radius * Radius * Radius;
        }

        public override void CalculateMassProperties(float density, out float mass, out Matrix inertiaTensor)
        {
            // Mass is density times volume, and all three diagonal terms share v. For example,
            // density 1 and radius 1 give a mass of about 4.189 and v of about 1.676; the
            // off-diagonal terms are zero and M44 is 1.
            mass = density * GetVolume();
            float v = 2.0f / 5.0f * mass * Radius * Radius;
            inertiaTensor = new Matrix();
            inertiaTensor.M11 = v;
            inertiaTensor.M12 = 0;
            inertiaTensor.M13 = 0;
            inertiaTensor.M14 = 0;
            inertiaTensor.M21 = 0;
            inertiaTensor.M22 = v;
            inertiaTensor.M23 = 0;
            inertiaTensor.M24 = 0;
            inertiaTensor.M31 = 0;
            inertiaTensor.M32 = 0;
            inertiaTensor.M33 = v;
            inertiaTensor.M34 = 0;
            inertiaTensor.M41 = 0;
            inertiaTensor.M42 = 0;
            inertiaTensor.M43 = 0;
            inertiaTensor.M44 = 1;
            // The diagonal tensor, OffsetPosition and the mass go to MatrixExtension.TransferAxis,
            // whose result becomes the returned tensor.
            inertiaTensor = MatrixExtension.TransferAxis(inertiaTensor, OffsetPosition, mass);
        }

        #endregion
    }
}
