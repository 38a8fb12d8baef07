/*
 * Static helpers that read the rotated basis vectors out of an XNA Quaternion and build the
 * rotation that turns one direction into another. Each axis getter computes one column of the
 * quaternion's rotation matrix straight from its components, so no Matrix is built. Decompose
 * reuses shared products to produce all three axes at once. The axis methods never normalize their
 * input, so their results are a pure rotation only for unit quaternions. CreateRotationTo treats
 * the dot product of its inputs as a cosine, so callers must pass unit vectors.
 */
using System;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// Holds only static methods. Most operations come in a value-returning overload and a ref/out
    /// overload that compute identical numbers. GetAxis with `this` is an extension method, so
    /// q.GetAxis(QuaternionAxis.Up) can be written.
    /// </summary>
    public static class QuaternionExtension
    {
        #region Methods
        #region Static

        /// <summary>
        /// Returns a rotation that carries direction source onto destination about the axis
        /// perpendicular to both, using the half-angle construction below. Both vectors must be
        /// unit length, because a longer vector pushes the dot product past the branch thresholds.
        /// Example: source UnitX and destination UnitY give cosTheta 0 and s = √2 ≈ 1.4142. The
        /// cross product is (0, 0, 1), so the result is (0, 0, 0.7071, 0.7071), a 90° turn about Z.
        /// </summary>
        public static Microsoft.Xna.Framework.Quaternion CreateRotationTo(Microsoft.Xna.Framework.Vector3 source, Microsoft.Xna.Framework.Vector3 destination)
        {
            // Left unassigned here. Each branch that reaches the return fills it completely first:
            // one through CreateFromAxisAngle, the other by setting all four fields, which the
            // compiler requires before Normalize can be called.
            Microsoft.Xna.Framework.Quaternion quaternion;

            float cosTheta = Vector3Extension.Dot(ref source, ref destination);
            // Equal directions, or rounding slightly above 1, need no rotation. Identity is
            // returned before the cross product, which would be zero.
            if (cosTheta >= 1.0f)
            {
                return Microsoft.Xna.Framework.Quaternion.Identity;
            }
            // For nearly opposite directions the cross product of the inputs is close to zero and
            // gives no usable axis, and s below would approach zero. So any axis perpendicular to
            // source is taken and a half turn (π) is applied about it.
            if (cosTheta < -0.999999f)
            {
                // Crossing with UnitX gives a vector perpendicular to source unless source lies
                // along X.
                Microsoft.Xna.Framework.Vector3 axis = Microsoft.Xna.Framework.Vector3.Cross(Microsoft.Xna.Framework.Vector3.UnitX, source);
                // For source = (±1, 0, 0) the first cross product is zero, so UnitY is used
                // instead; it cannot also be parallel to such a source.
                if (Vector3Extension.IsZeroLength(ref axis))
                {
                    axis = Microsoft.Xna.Framework.Vector3.Cross(Microsoft.Xna.Framework.Vector3.UnitY, source);
                }
                // The cross product's length is the sine of the angle between its operands rather
                // than 1, so it must be normalized before CreateFromAxisAngle uses it as an axis.
                axis.Normalize();
                quaternion = Microsoft.Xna.Framework.Quaternion.CreateFromAxisAngle(axis, (float)Math.PI);
            }
            else
            {
                // For unit inputs, 2(1 + cos θ) = 4cos²(θ/2), so s = 2cos(θ/2). The threshold
                // above keeps s away from zero.
                float s = (float)Math.Sqrt((1f + cosTheta) * 2f);
                float inverse = 1f / s;
                // The cross product has length sin θ = 2sin(θ/2)cos(θ/2), so dividing it by s
                // leaves sin(θ/2) times the unit axis. That is the vector part of the quaternion.
                Microsoft.Xna.Framework.Vector3 c = Microsoft.Xna.Framework.Vector3.Cross(source, destination);
                quaternion.X = c.X * inverse;
                quaternion.Y = c.Y * inverse;
                quaternion.Z = c.Z * inverse;
                // W = s / 2 = cos(θ/2), completing the half-angle form.
                quaternion.W = s * 0.5f;
                // Absorbs rounding and slightly non-unit inputs so the result stays a unit
                // rotation.
                quaternion.Normalize();
            }
            return quaternion;
        }

        /// <summary>
        /// Produces all three basis vectors in one pass, giving the same values as GetForwardAxis,
        /// GetRightAxis and GetUpAxis. For a unit quaternion, forward is the image of unit Z, right
        /// the image of unit X and up the image of unit Y. Example: a 90° turn about Y, (0, 0.7071,
        /// 0, 0.7071), gives yy = wy = 0.5. That yields forward (1, 0, 0), right (0, 0, -1) and up
        /// (0, 1, 0).
        /// </summary>
        public static void Decompose(ref Microsoft.Xna.Framework.Quaternion quaternion, out Microsoft.Xna.Framework.Vector3 forward, out Microsoft.Xna.Framework.Vector3 right, out Microsoft.Xna.Framework.Vector3 up)
        {
            float xx = quaternion.X * quaternion.X;
            float yy = quaternion.Y * quaternion.Y;
            float zz = quaternion.Z * quaternion.Z;

            // Each product pair is used with opposite signs in two different vectors. For example,
            // xy + wz appears in right.Y and xy - wz in up.X, so each is computed only once.
            float xy = quaternion.X * quaternion.Y;
            float wz = quaternion.Z * quaternion.W;

            float xz = quaternion.Z * quaternion.X;
            float wy = quaternion.Y * quaternion.W;

            float yz = quaternion.Y * quaternion.Z;
            float wx = quaternion.X * quaternion.W;

            forward = new Microsoft.Xna.Framework.Vector3((2.0f * (xz + wy)), (2.0f * (yz - wx)), (1.0f - 2.0f * (yy + xx)));
            right = new Microsoft.Xna.Framework.Vector3((1.0f - 2.0f * (yy + zz)), (2.0f * (xy + wz)), (2.0f * (xz - wy)));
            up = new Microsoft.Xna.Framework.Vector3((2.0f * (xy - wz)), (1.0f - 2.0f * (zz + xx)), (2.0f * (yz + wx)));
        }

        /// <summary>Gets the direction vector that represents the forward direction relative to 
        /// this <see cref="Microsoft.Xna.Framework.Quaternion"/> rotation.</summary>
        /// <param name="quaternion">Quaternion to get the direction vector from.</param>
        /// <returns>The direction vector.</returns>
        public static Microsoft.Xna.Framework.Vector3 GetForwardAxis(Microsoft.Xna.Framework.Quaternion quaternion)
        {
            // These are the third column of the rotation matrix, the rotated unit Z. The identity
            // (0, 0, 0, 1) gives (0, 0, 1).
            return new Microsoft.Xna.Framework.Vector3()
            {
                X = 2.0f * (quaternion.Z * quaternion.X + quaternion.Y * quaternion.W),
                Y = 2.0f * (quaternion.Y * quaternion.Z - quaternion.X * quaternion.W),
                Z = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.X * quaternion.X)
            };
        }

        /// <summary>
        /// Same formula as the value overload, taking the quaternion by reference and writing to
        /// result.
        /// </summary>
        public static void GetForwardAxis(ref Microsoft.Xna.Framework.Quaternion quaternion, out Microsoft.Xna.Framework.Vector3 result)
        {
            result = new Microsoft.Xna.Framework.Vector3();
            result.X = 2.0f * (quaternion.Z * quaternion.X + quaternion.Y * quaternion.W);
            result.Y = 2.0f * (quaternion.Y * quaternion.Z - quaternion.X * quaternion.W);
            result.Z = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.X * quaternion.X);
        }

        /// <summary>Gets the direction vector that represents the right direction relative to this <see cref="Microsoft.Xna.Framework.Quaternion"/> rotation.</summary>
        /// <param name="quaternion">Quaternion to get the direction vector from.</param>
        /// <returns>The direction vector.</returns>
        public static Microsoft.Xna.Framework.Vector3 GetRightAxis(Microsoft.Xna.Framework.Quaternion quaternion)
        {
            // First column of the rotation matrix, the rotated unit X. The identity gives (1, 0,
            // 0).
            return new Microsoft.Xna.Framework.Vector3()
            {
                X = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z),
                Y = 2.0f * (quaternion.X * quaternion.Y + quaternion.Z * quaternion.W),
                Z = 2.0f * (quaternion.Z * quaternion.X - quaternion.Y * quaternion.W)
            };
        }

        /// <summary>
        /// By-reference form of GetRightAxis with an identical result.
        /// </summary>
        public static void GetRightAxis(ref Microsoft.Xna.Framework.Quaternion quaternion, out Microsoft.Xna.Framework.Vector3 result)
        {
            result = new Microsoft.Xna.Framework.Vector3();
            result.X = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z);
            result.Y = 2.0f * (quaternion.X * quaternion.Y + quaternion.Z * quaternion.W);
            result.Z = 2.0f * (quaternion.Z * quaternion.X - quaternion.Y * quaternion.W);
        }

        /// <summary>Gets the direction vector that represents the up direction relative to this <see cref="Microsoft.Xna.Framework.Quaternion"/> rotation.</summary>
        /// <param name="quaternion">Quaternion to get the direction vector from.</param>
        /// <returns>The direction vector.</returns>
        public static Microsoft.Xna.Framework.Vector3 GetUpAxis(Microsoft.Xna.Framework.Quaternion quaternion)
        {
            // Second column of the rotation matrix, the rotated unit Y. The identity gives (0, 1,
            // 0).
            return new Microsoft.Xna.Framework.Vector3()
            {
                X = 2.0f * (quaternion.X * quaternion.Y - quaternion.Z * quaternion.W),
                Y = 1.0f - 2.0f * (quaternion.Z * quaternion.Z + quaternion.X * quaternion.X),
                Z = 2.0f * (quaternion.Y * quaternion.Z + quaternion.X * quaternion.W)
            };
        }

        /// <summary>
        /// By-reference form of GetUpAxis with an identical result.
        /// </summary>
        public static void GetUpAxis(ref Microsoft.Xna.Framework.Quaternion quaternion, out Microsoft.Xna.Framework.Vector3 result)
        {
            result = new Microsoft.Xna.Framework.Vector3();
            result.X = 2.0f * (quaternion.X * quaternion.Y - quaternion.Z * quaternion.W);
            result.Y = 1.0f - 2.0f * (quaternion.Z * quaternion.Z + quaternion.X * quaternion.X);
            result.Z = 2.0f * (quaternion.Y * quaternion.Z + quaternion.X * quaternion.W);
        }

        /// <summary>Gets a direction vector by it's <see cref="Zalsato.Xna.Framework.QuaternionAxis"/> of this <see cref="Microsoft.Xna.Framework.Quaternion">Quaternion's</see> rotation.</summary>
        /// <param name="quaternion">Quaternion to get the floats from.</param>
        /// <param name="axis"><see cref="Zalsato.Xna.Framework.QuaternionAxis"/> to get the floats from.</param>
        /// <returns><see cref="Microsoft.Xna.Framework.Vector3"/> containing x, y and z floats for the direction.</returns>
        public static Microsoft.Xna.Framework.Vector3 GetAxis(this Microsoft.Xna.Framework.Quaternion quaternion, QuaternionAxis axis)
        {
            Microsoft.Xna.Framework.Vector3 axisResult = new Microsoft.Xna.Framework.Vector3();
            // Uses the same formulas as the dedicated axis getters. Any value other than the three
            // named members, such as (QuaternionAxis)3, reaches default and throws an
            // ArgumentException with no message.
            switch (axis)
            {
                case QuaternionAxis.Forward:
                    axisResult.X = 2.0f * (quaternion.Z * quaternion.X + quaternion.Y * quaternion.W);
                    axisResult.Y = 2.0f * (quaternion.Y * quaternion.Z - quaternion.X * quaternion.W);
                    axisResult.Z = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.X * quaternion.X);
                    break;
                case QuaternionAxis.Right:
                    axisResult.X = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z);
                    axisResult.Y = 2.0f * (quaternion.X * quaternion.Y + quaternion.Z * quaternion.W);
                    axisResult.Z = 2.0f * (quaternion.Z * quaternion.X - quaternion.Y * quaternion.W);
                    break;
                case QuaternionAxis.Up:
                    axisResult.X = 2.0f * (quaternion.X * quaternion.Y - quaternion.Z * quaternion.W);
                    axisResult.Y = 1.0f - 2.0f * (quaternion.Z * quaternion.Z + quaternion.X * quaternion.X);
                    axisResult.Z = 2.0f * (quaternion.Y * quaternion.Z + quaternion.X * quaternion.W);
                    break;
                default:
                    throw new ArgumentException();
            }
            return axisResult;
        }

        /// <summary>
        /// Same as the extension overload but takes the quaternion by reference. It is not an
        /// extension method, so it is called as QuaternionExtension.GetAxis(ref q, axis).
        /// </summary>
        public static Microsoft.Xna.Framework.Vector3 GetAxis(ref Microsoft.Xna.Framework.Quaternion quaternion, QuaternionAxis axis)
        {
            Microsoft.Xna.Framework.Vector3 axisResult = new Microsoft.Xna.Framework.Vector3();
            switch (axis)
            {
                case QuaternionAxis.Forward:
                    axisResult.X = 2.0f * (quaternion.Z * quaternion.X + quaternion.Y * quaternion.W);
                    axisResult.Y = 2.0f * (quaternion.Y * quaternion.Z - quaternion.X * quaternion.W);
                    axisResult.Z = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.X * quaternion.X);
                    break;
                case QuaternionAxis.Right:
                    axisResult.X = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z);
                    axisResult.Y = 2.0f * (quaternion.X * quaternion.Y + quaternion.Z * quaternion.W);
                    axisResult.Z = 2.0f * (quaternion.Z * quaternion.X - quaternion.Y * quaternion.W);
                    break;
                case QuaternionAxis.Up:
                    axisResult.X = 2.0f * (quaternion.X * quaternion.Y - quaternion.Z * quaternion.W);
                    axisResult.Y = 1.0f - 2.0f * (quaternion.Z * quaternion.Z + quaternion.X * quaternion.X);
                    axisResult.Z = 2.0f * (quaternion.Y * quaternion.Z + quaternion.X * quaternion.W);
                    break;
                default:
                    throw new ArgumentException();
            }
            return axisResult;
        }

        /// <summary>Gets a direction vector by it's <see cref="Zalsato.Xna.Framework.QuaternionAxis"/> of this <see cref="Microsoft.Xna.Framework.Quaternion">Quaternion's</see> rotation.</summary>
        /// <param name="quaternion">Quaternion to get the floats from.</param>
        /// <param name="axis"><see cref="Zalsato.Xna.Framework.QuaternionAxis"/> to get the floats from.</param>
        /// <param name="result"><see cref="Microsoft.Xna.Framework.Vector3"/> containing x, y and z floats for the direction.</param>
        public static void GetAxis(ref Microsoft.Xna.Framework.Quaternion quaternion, QuaternionAxis axis, out Microsoft.Xna.Framework.Vector3 result)
        {
            result = new Microsoft.Xna.Framework.Vector3();
            // Mirrors the other GetAxis overloads but writes into result instead of returning it.
            // An unknown axis throws ArgumentException.
            switch (axis)
            {
                case QuaternionAxis.Forward:
                    result.X = 2.0f * (quaternion.Z * quaternion.X + quaternion.Y * quaternion.W);
                    result.Y = 2.0f * (quaternion.Y * quaternion.Z - quaternion.X * quaternion.W);
                    result.Z = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.X * quaternion.X);
                    break;
                case QuaternionAxis.Right:
                    result.X = 1.0f - 2.0f * (quaternion.Y * quaternion.Y + quaternion.Z * quaternion.Z);
                    result.Y = 2.0f * (quaternion.X * quaternion.Y + quaternion.Z * quaternion.W);
                    result.Z = 2.0f * (quaternion.Z * quaternion.X - quaternion.Y * quaternion.W);
                    break;
                case QuaternionAxis.Up:
                    result.X = 2.0f * (quaternion.X * quaternion.Y - quaternion.Z * quaternion.W);
                    result.Y = 1.0f - 2.0f * (quaternion.Z * quaternion.Z + quaternion.X * quaternion.X);
                    result.Z = 2.0f * (quaternion.Y * quaternion.Z + quaternion.X * quaternion.W);
                    break;
                default:
                    throw new ArgumentException();
            }
        }
        #endregion
        #endregion
    }
}
