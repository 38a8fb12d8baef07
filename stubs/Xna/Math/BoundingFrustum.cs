// Stand-in for XNA Framework 3.x: BoundingFrustum, the volume a view-projection matrix sees.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public class BoundingFrustum
    {
        private Matrix matrix;
        // Near, far, left, right, top, bottom; each normal (X, Y, Z) points out, W is the plane's D.
        private readonly Vector4[] planes = new Vector4[6];
        private readonly Vector3[] corners = new Vector3[8];

        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                Vector4 x = new Vector4(m.M11, m.M21, m.M31, m.M41);
                Vector4 y = new Vector4(m.M12, m.M22, m.M32, m.M42);
                Vector4 z = new Vector4(m.M13, m.M23, m.M33, m.M43);
                Vector4 w = new Vector4(m.M14, m.M24, m.M34, m.M44);
                // Clip space holds -w <= x, y <= w and 0 <= z <= w; each plane is the negated inside test.
                SetPlane(0, -z);
                SetPlane(1, z - w);
                SetPlane(2, -w - x);
                SetPlane(3, x - w);
                SetPlane(4, y - w);
                SetPlane(5, -w - y);
                Matrix inverse = Matrix.Invert(value);
                for (int i = 0; i < 8; i++)
                {
                    Vector4 clip = new Vector4((i == 0 || i == 3 || i == 4 || i == 7) ? -1f : 1f,
                        (i % 4) < 2 ? 1f : -1f, i < 4 ? 0f : 1f, 1f);
                    Vector4 world = Vector4.Transform(clip, inverse);
                    corners[i] = new Vector3(world.X, world.Y, world.Z) / world.W;
                }
            }
        }

        private void SetPlane(int index, Vector4 plane)
        {
            planes[index] = plane / new Vector3(plane.X, plane.Y, plane.Z).Length();
        }

        private float Distance(int index, Vector3 point)
        {
            Vector4 p = planes[index];
            return p.X * point.X + p.Y * point.Y + p.Z * point.Z + p.W;
        }

        // False only when the box lies wholly outside one of the six planes.
        public bool Intersects(BoundingBox box)
        {
            for (int i = 0; i < 6; i++)
            {
                Vector4 p = planes[i];
                Vector3 nearest = new Vector3(p.X >= 0f ? box.Min.X : box.Max.X,
                    p.Y >= 0f ? box.Min.Y : box.Max.Y, p.Z >= 0f ? box.Min.Z : box.Max.Z);
                if (Distance(i, nearest) > 0f)
                {
                    return false;
                }
            }
            return true;
        }

        public bool Intersects(BoundingSphere sphere)
        {
            for (int i = 0; i < 6; i++)
            {
                if (Distance(i, sphere.Center) > sphere.Radius)
                {
                    return false;
                }
            }
            return true;
        }

        // The near face's corners, then the far face's, each clockwise from top left.
        public void GetCorners(Vector3[] corners)
        {
            this.corners.CopyTo(corners, 0);
        }
    }
}
