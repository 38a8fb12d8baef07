// Stand-in for XNA Framework 3.x: BoundingSphere, a Center and a Radius.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework
{
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        public static BoundingSphere CreateFromBoundingBox(BoundingBox box)
        {
            return new BoundingSphere((box.Min + box.Max) * 0.5f, (box.Max - box.Min).Length() * 0.5f);
        }

        // The smallest sphere holding both: the larger one when it holds the other.
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 offset = additional.Center - original.Center;
            float distance = offset.Length();
            if (distance + additional.Radius <= original.Radius)
            {
                return original;
            }
            if (distance + original.Radius <= additional.Radius)
            {
                return additional;
            }
            float radius = (distance + original.Radius + additional.Radius) * 0.5f;
            Vector3 center = original.Center + offset * ((radius - original.Radius) / distance);
            return new BoundingSphere(center, radius);
        }

        public static bool operator ==(BoundingSphere a, BoundingSphere b)
        {
            return a.Center == b.Center && a.Radius == b.Radius;
        }

        public static bool operator !=(BoundingSphere a, BoundingSphere b)
        {
            return !(a == b);
        }

        public bool Equals(BoundingSphere other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is BoundingSphere && this == (BoundingSphere)obj;
        }

        public override int GetHashCode()
        {
            return Center.GetHashCode() ^ Radius.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Center:{0} Radius:{1}}}", Center, Radius);
        }
    }
}
