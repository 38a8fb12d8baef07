// Stand-in for XNA Framework 3.x: Ray, a Position and a Direction.
using System;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct Ray
    {
        public Vector3 Position;
        public Vector3 Direction;

        // Distance along Direction to the box by the slab test; 0 from inside, null when it misses.
        public float? Intersects(BoundingBox box)
        {
            float near = float.MinValue, far = float.MaxValue;
            float[] p = { Position.X, Position.Y, Position.Z };
            float[] d = { Direction.X, Direction.Y, Direction.Z };
            float[] min = { box.Min.X, box.Min.Y, box.Min.Z };
            float[] max = { box.Max.X, box.Max.Y, box.Max.Z };
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0f)
                {
                    if (p[i] < min[i] || p[i] > max[i])
                    {
                        return null;
                    }
                    continue;
                }
                float t1 = (min[i] - p[i]) / d[i];
                float t2 = (max[i] - p[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far || far < 0f)
                {
                    return null;
                }
            }
            return Math.Max(near, 0f);
        }
    }
}
