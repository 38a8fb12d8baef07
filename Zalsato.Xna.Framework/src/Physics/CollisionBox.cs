/*
 * Models an oriented box as a collision shape, given by its half-sizes in Extents. Its eight
 * corners are kept in world space, indexed as BoxCornerType names them: right adds 4 (+X), bottom
 * adds 2 (-Y) and back adds 1 (+Z). Edges lists the twelve edges by their two corners.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// Represents an oriented box CollisionShape.
    /// </summary>
    public class CollisionBox : CollisionShape
    {
        #region Edge

        /// <summary>
        /// An edge of a box, between two of its corners.
        /// </summary>
        public struct Edge
        {
            public BoxCornerType CornerType0;
            public BoxCornerType CornerType1;

            public Edge(BoxCornerType cornerType0, BoxCornerType cornerType1)
            {
                CornerType0 = cornerType0;
                CornerType1 = cornerType1;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The half-sizes of the box along its own axes.
        /// </summary>
        public Vector3 Extents;

        /// <summary>
        /// The corners of the box in world space.
        /// </summary>
        public readonly Vector3[] Corners = new Vector3[8];

        /// <summary>
        /// The twelve edges of a box.
        /// </summary>
        public static readonly Edge[] Edges = new Edge[]
        {
            new Edge(BoxCornerType.LeftTopFront, BoxCornerType.LeftTopBack),
            new Edge(BoxCornerType.LeftTopFront, BoxCornerType.LeftBottomFront),
            new Edge(BoxCornerType.LeftTopFront, BoxCornerType.RightTopFront),
            new Edge(BoxCornerType.LeftTopBack, BoxCornerType.LeftBottomBack),
            new Edge(BoxCornerType.LeftTopBack, BoxCornerType.RightTopBack),
            new Edge(BoxCornerType.LeftBottomFront, BoxCornerType.LeftBottomBack),
            new Edge(BoxCornerType.LeftBottomFront, BoxCornerType.RightBottomFront),
            new Edge(BoxCornerType.LeftBottomBack, BoxCornerType.RightBottomBack),
            new Edge(BoxCornerType.RightTopFront, BoxCornerType.RightTopBack),
            new Edge(BoxCornerType.RightTopFront, BoxCornerType.RightBottomFront),
            new Edge(BoxCornerType.RightTopBack, BoxCornerType.RightBottomBack),
            new Edge(BoxCornerType.RightBottomFront, BoxCornerType.RightBottomBack)
        };

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the CollisionBox class.
        /// </summary>
        public CollisionBox() : base(CollisionShapeType.Box)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills corners with the eight corners of the box at position with the given orientation
        /// and half-sizes.
        /// </summary>
        public static void GetBoxCorners(ref Vector3 position, ref Matrix orientation, ref Vector3 extents, Vector3[] corners)
        {
            for (int i = 0; i < 8; i++)
            {
                float x = (i & 4) != 0 ? extents.X : -extents.X;
                float y = (i & 2) != 0 ? -extents.Y : extents.Y;
                float z = (i & 1) != 0 ? extents.Z : -extents.Z;

                corners[i].X = position.X + x * orientation.M11 + y * orientation.M21 + z * orientation.M31;
                corners[i].Y = position.Y + x * orientation.M12 + y * orientation.M22 + z * orientation.M32;
                corners[i].Z = position.Z + x * orientation.M13 + y * orientation.M23 + z * orientation.M33;
            }
        }

        /// <summary>
        /// Updates the corners and takes the box over them.
        /// </summary>
        protected override void CalculateAABB()
        {
            GetBoxCorners(ref Position, ref Orientation, ref Extents, Corners);

            AABB.Min = Corners[0];
            AABB.Max = Corners[0];
            for (int i = 1; i < 8; i++)
            {
                AABB.Min.X = Math.Min(AABB.Min.X, Corners[i].X);
                AABB.Min.Y = Math.Min(AABB.Min.Y, Corners[i].Y);
                AABB.Min.Z = Math.Min(AABB.Min.Z, Corners[i].Z);
                AABB.Max.X = Math.Max(AABB.Max.X, Corners[i].X);
                AABB.Max.Y = Math.Max(AABB.Max.Y, Corners[i].Y);
                AABB.Max.Z = Math.Max(AABB.Max.Z, Corners[i].Z);
            }
        }

        /// <summary>
        /// Clips the ray segment against the three pairs of faces in the box's own space; the hit
        /// is where the segment enters the box, or its start when that lies inside, where the
        /// normal is zero.
        /// </summary>
        public override bool IntersectsWith(ref CollisionRay ray, out Vector3 position, out Vector3 normal, out float t)
        {
            Vector3 start = new Vector3(ray.Position.X - Position.X, ray.Position.Y - Position.Y, ray.Position.Z - Position.Z);
            Vector3 localStart;
            Vector3 localVector;
            localStart.X = start.X * Orientation.M11 + start.Y * Orientation.M12 + start.Z * Orientation.M13;
            localStart.Y = start.X * Orientation.M21 + start.Y * Orientation.M22 + start.Z * Orientation.M23;
            localStart.Z = start.X * Orientation.M31 + start.Y * Orientation.M32 + start.Z * Orientation.M33;
            localVector.X = ray.Vector.X * Orientation.M11 + ray.Vector.Y * Orientation.M12 + ray.Vector.Z * Orientation.M13;
            localVector.Y = ray.Vector.X * Orientation.M21 + ray.Vector.Y * Orientation.M22 + ray.Vector.Z * Orientation.M23;
            localVector.Z = ray.Vector.X * Orientation.M31 + ray.Vector.Y * Orientation.M32 + ray.Vector.Z * Orientation.M33;

            float tMin = 0.0f;
            float tMax = 1.0f;
            int axis = -1;
            float sign = 0.0f;
            position = Vector3.Zero;
            normal = Vector3.Zero;
            t = 0.0f;

            for (int i = 0; i < 3; i++)
            {
                float s = Vector3Extension.GetComponent(ref localStart, (VectorIndex)i);
                float v = Vector3Extension.GetComponent(ref localVector, (VectorIndex)i);
                float e = Vector3Extension.GetComponent(ref Extents, (VectorIndex)i);

                // A segment parallel to this pair of faces misses unless it lies between them.
                if (Math.Abs(v) < MathExtension.Epsilon)
                {
                    if (Math.Abs(s) > e)
                        return false;
                    continue;
                }

                // The segment enters through the face it travels towards first.
                float t0 = (-Math.Sign(v) * e - s) / v;
                float t1 = (Math.Sign(v) * e - s) / v;
                if (t0 > tMin)
                {
                    tMin = t0;
                    axis = i;
                    sign = -Math.Sign(v);
                }
                tMax = Math.Min(tMax, t1);
                if (tMin > tMax)
                    return false;
            }

            t = tMin;
            ray.GetPointAt(t, out position);
            if (axis >= 0)
            {
                MatrixExtension.GetAxis(ref Orientation, (MatrixAxis)axis, out normal);
                normal.X *= sign;
                normal.Y *= sign;
                normal.Z *= sign;
            }
            return true;
        }

        protected internal override float GetVolume()
        {
            return 8.0f * Extents.X * Extents.Y * Extents.Z;
        }

        /// <summary>
        /// Mass is density times volume; the inertia of a solid box with the half-sizes a, b, c
        /// about its centre is mass / 3 * (b² + c²) and so on, moved to OffsetPosition.
        /// </summary>
        public override void CalculateMassProperties(float density, out float mass, out Matrix inertiaTensor)
        {
            mass = density * GetVolume();
            float x2 = Extents.X * Extents.X;
            float y2 = Extents.Y * Extents.Y;
            float z2 = Extents.Z * Extents.Z;
            inertiaTensor = new Matrix();
            inertiaTensor.M11 = mass / 3.0f * (y2 + z2);
            inertiaTensor.M22 = mass / 3.0f * (x2 + z2);
            inertiaTensor.M33 = mass / 3.0f * (x2 + y2);
            inertiaTensor.M44 = 1;
            inertiaTensor = MatrixExtension.TransferAxis(inertiaTensor, OffsetPosition, mass);
        }

        #endregion
    }
}
