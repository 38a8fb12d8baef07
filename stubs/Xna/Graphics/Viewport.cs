// Stand-in for XNA Framework 3.x: the viewport, with real projection to and from screen space.

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio
        {
            get { return Height == 0 ? 0f : (float)Width / Height; }
        }

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 v = TransformCoordinate(source, world * view * projection);
            return new Vector3(
                (v.X + 1f) * 0.5f * Width + X,
                (1f - v.Y) * 0.5f * Height + Y,
                v.Z * (MaxDepth - MinDepth) + MinDepth);
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 clip = new Vector3(
                (source.X - X) / Width * 2f - 1f,
                1f - (source.Y - Y) / Height * 2f,
                (source.Z - MinDepth) / (MaxDepth - MinDepth));
            return TransformCoordinate(clip, Matrix.Invert(world * view * projection));
        }

        private static Vector3 TransformCoordinate(Vector3 p, Matrix m)
        {
            float w = p.X * m.M14 + p.Y * m.M24 + p.Z * m.M34 + m.M44;
            return new Vector3(
                (p.X * m.M11 + p.Y * m.M21 + p.Z * m.M31 + m.M41) / w,
                (p.X * m.M12 + p.Y * m.M22 + p.Z * m.M32 + m.M42) / w,
                (p.X * m.M13 + p.Y * m.M23 + p.Z * m.M33 + m.M43) / w);
        }
    }
}
