// Stand-in for XNA Framework 3.x: BoundingBox, an axis-aligned box from Min to Max.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public static BoundingBox CreateMerged(BoundingBox original, BoundingBox additional)
        {
            return new BoundingBox(Vector3.Min(original.Min, additional.Min), Vector3.Max(original.Max, additional.Max));
        }

        public static void CreateMerged(ref BoundingBox original, ref BoundingBox additional, out BoundingBox result)
        {
            result = CreateMerged(original, additional);
        }

        public bool Intersects(BoundingBox box)
        {
            return Min.X <= box.Max.X && Max.X >= box.Min.X
                && Min.Y <= box.Max.Y && Max.Y >= box.Min.Y
                && Min.Z <= box.Max.Z && Max.Z >= box.Min.Z;
        }

        // The four corners of the Max.Z face, then those of the Min.Z face, each clockwise from top left.
        public void GetCorners(Vector3[] corners)
        {
            // There is no check on the array. A null array throws NullReferenceException, and one
            // with fewer than eight slots throws IndexOutOfRangeException after its first slots
            // are filled. XNA throws ArgumentNullException or ArgumentOutOfRangeException before
            // writing anything.
            corners[0] = new Vector3(Min.X, Max.Y, Max.Z);
            corners[1] = new Vector3(Max.X, Max.Y, Max.Z);
            corners[2] = new Vector3(Max.X, Min.Y, Max.Z);
            corners[3] = new Vector3(Min.X, Min.Y, Max.Z);
            corners[4] = new Vector3(Min.X, Max.Y, Min.Z);
            corners[5] = new Vector3(Max.X, Max.Y, Min.Z);
            corners[6] = new Vector3(Max.X, Min.Y, Min.Z);
            corners[7] = new Vector3(Min.X, Min.Y, Min.Z);
        }

        public static bool operator ==(BoundingBox a, BoundingBox b)
        {
            return a.Min == b.Min && a.Max == b.Max;
        }

        public static bool operator !=(BoundingBox a, BoundingBox b)
        {
            return !(a == b);
        }

        public bool Equals(BoundingBox other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is BoundingBox && this == (BoundingBox)obj;
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() ^ Max.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Min:{0} Max:{1}}}", Min, Max);
        }
    }
}
