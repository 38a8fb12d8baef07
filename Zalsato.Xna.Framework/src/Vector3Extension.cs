/*
 * Static helpers for Vector3 that work on references, so callers in tight loops copy no vectors:
 * a dot product, a zero-length test (also as an extension on a value), a normalize that leaves a
 * zero-length vector alone, and component access by VectorIndex.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// Provides static extension methods for the Vector3 type.
    /// </summary>
    public static class Vector3Extension
    {
        /// <summary>
        /// Returns the dot product of two vectors.
        /// </summary>
        public static float Dot(ref Vector3 vector1, ref Vector3 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
        }

        /// <summary>
        /// Returns true when the vector is shorter than MathExtension.Epsilon.
        /// </summary>
        public static bool IsZeroLength(ref Vector3 vector)
        {
            return vector.X * vector.X + vector.Y * vector.Y + vector.Z * vector.Z < MathExtension.Epsilon * MathExtension.Epsilon;
        }

        /// <summary>
        /// Returns true when the vector is shorter than MathExtension.Epsilon.
        /// </summary>
        public static bool IsZeroLength(this Vector3 vector)
        {
            return IsZeroLength(ref vector);
        }

        /// <summary>
        /// Normalizes the vector in place unless it is of zero length, which is left as it is.
        /// </summary>
        public static void SafeNormalize(ref Vector3 vector)
        {
            if (!IsZeroLength(ref vector))
                vector.Normalize();
        }

        /// <summary>
        /// Gets the component of the vector at the given index; VectorIndex.None throws.
        /// </summary>
        public static float GetComponent(ref Vector3 vector, VectorIndex index)
        {
            switch (index)
            {
                case VectorIndex.X:
                    return vector.X;
                case VectorIndex.Y:
                    return vector.Y;
                case VectorIndex.Z:
                    return vector.Z;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
