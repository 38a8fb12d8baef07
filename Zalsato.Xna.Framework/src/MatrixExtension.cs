/*
 * Static helpers for XNA matrices, most of them in pairs: a by-value form that returns a new
 * Matrix and a ref/out form that fills a caller's variable to avoid copying the 64-byte struct.
 * Most helpers work only on the upper-left 3×3 block and write the rest as identity, dropping any
 * translation; GetAxis and SetAxis instead read or write one row through pointer arithmetic,
 * CreateView builds the inverse of a rotation plus position, and Decompose turns a rotation block
 * into three angles. The methods share no state and may be called in any order.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// Provides methods for working with <see cref="Matrix"/> instances.
    /// </summary>
    public static class MatrixExtension
    {
        /// <summary>
        /// Reads the first three floats of one row. The matrix is a by-value parameter living on
        /// the stack, so its address can be taken without fixed; the code needs unsafe compilation
        /// enabled.
        /// </summary>
        public unsafe static Vector3 GetAxis(this Matrix matrix, MatrixAxis axis)
        {
            Vector3 result = new Vector3();
            // Matrix stores M11 through M44 as sixteen consecutive floats row by row, so the axis
            // value shifted left by two is the row's start in floats. For example, a value of 1
            // gives offset 4 and returns (M21, M22, M23), and 3 gives offset 12, the translation
            // row; only values 0 to 3 stay inside the matrix.
            int offset = (int)axis << 2;
            Matrix* ptr = &matrix;
            result.X = *((float*)ptr + offset);
            result.Y = *((float*)ptr + offset + 1);
            result.Z = *((float*)ptr + offset + 2);

            return result;
        }

        /// <summary>
        /// Same read as the by-value overload, but the ref parameter may point into a heap object
        /// such as an array element, so fixed pins it while the pointer is in use.
        /// </summary>
        public unsafe static void GetAxis(ref Matrix matrix, MatrixAxis axis, out Vector3 result)
        {
            result = new Vector3();
            int offset = (int)axis << 2;
            fixed (Matrix* ptr = &matrix)
            {
                result.X = *((float*)ptr + offset);
                result.Y = *((float*)ptr + offset + 1);
                result.Z = *((float*)ptr + offset + 2);
            }
        }

        /// <summary>
        /// Writes the first three floats of the row chosen as in GetAxis; the fourth column of that
        /// row (M14, M24, M34 or M44) is left as it was.
        /// </summary>
        public unsafe static void SetAxis(ref Matrix matrix, MatrixAxis axis, Vector3 value)
        {
            // Same offset rule as GetAxis: a value of 2 writes M31, M32 and M33.
            int offset = (int)axis << 2;
            fixed (Matrix* ptr = &matrix)
            {
                *((float*)ptr + offset) = value.X;
                *((float*)ptr + offset + 1) = value.Y;
                *((float*)ptr + offset + 2) = value.Z;
            }
        }

        /// <summary>
        /// Multiplies the upper-left 3x3 components of two matrices.
        /// </summary>
        /// <param name="matrix1">First source matrix.</param>
        /// <param name="matrix2">Second source matrix.</param>
        /// <returns>The multiplied matrix.</returns>
        public static Matrix Multiply33(Matrix matrix1, Matrix matrix2)
        {
            // Row-by-column product of the two 3×3 blocks with matrix1 on the left; both inputs'
            // fourth row and column are ignored, so a translation in either input has no effect
            // and the result has M44 of 1.
            return new Matrix
            {

                M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31,
                M12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32,
                M13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33,
                M14 = 0f,
                M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31,
                M22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32,
                M23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33,
                M24 = 0f,
                M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31,
                M32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32,
                M33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33,
                M34 = 0f,
                M41 = 0f,
                M42 = 0f,
                M43 = 0f,
                M44 = 1f
            };
        }

        /// <summary>
        /// Multiplies the upper-left 3x3 components of two matrices.
        /// </summary>
        /// <param name="matrix1">First source matrix.</param>
        /// <param name="matrix2">Second source matrix.</param>
        /// <param name="result">Multiplied matrix..</param>
        public static void Multiply33(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            // All nine products go into locals before result is assigned, so the same variable can
            // be passed as an input and as result; assigning result first would zero that input
            // before it is read.
            float m11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31;
            float m12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32;
            float m13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33;
            float m21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31;
            float m22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32;
            float m23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33;
            float m31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31;
            float m32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32;
            float m33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33;

            result = new Matrix();

            result.M11 = m11;
            result.M12 = m12;
            result.M13 = m13;
            result.M14 = 0f;
            result.M21 = m21;
            result.M22 = m22;
            result.M23 = m23;
            result.M24 = 0f;
            result.M31 = m31;
            result.M32 = m32;
            result.M33 = m33;
            result.M34 = 0f;
            result.M41 = 0f;
            result.M42 = 0f;
            result.M43 = 0f;
            result.M44 = 1f;
        }

        /// <summary>
        /// Multiplies and transposes the upper-left 3x3 components of two matrices.
        /// </summary>
        /// <param name="matrix1">First source matrix.</param>
        /// <param name="matrix2">Second source matrix.</param>
        /// <returns>The multiplied and transposed matrix.</returns>
        public static Matrix MultiplyTranspose33(Matrix matrix1, Matrix matrix2)
        {
            // Each entry is a row of matrix1 dotted with a row of matrix2, which equals matrix1
            // times the transpose of matrix2 on the 3×3 blocks; for a rotation matrix2 this
            // multiplies by its inverse.
            return new Matrix
            {
                M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M12 + matrix1.M13 * matrix2.M13,
                M12 = matrix1.M11 * matrix2.M21 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M23,
                M13 = matrix1.M11 * matrix2.M31 + matrix1.M12 * matrix2.M32 + matrix1.M13 * matrix2.M33,
                M14 = 0f,
                M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M12 + matrix1.M23 * matrix2.M13,
                M22 = matrix1.M21 * matrix2.M21 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M23,
                M23 = matrix1.M21 * matrix2.M31 + matrix1.M22 * matrix2.M32 + matrix1.M23 * matrix2.M33,
                M24 = 0f,
                M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M12 + matrix1.M33 * matrix2.M13,
                M32 = matrix1.M31 * matrix2.M21 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M23,
                M33 = matrix1.M31 * matrix2.M31 + matrix1.M32 * matrix2.M32 + matrix1.M33 * matrix2.M33,
                M34 = 0f,
                M41 = 0f,
                M42 = 0f,
                M43 = 0f,
                M44 = 1f
            };
        }

        /// <summary>
        /// Multiplies and transposes the upper-left 3x3 components of two matrices.
        /// </summary>
        /// <param name="matrix1">First source matrix.</param>
        /// <param name="matrix2">Second source matrix.</param>
        /// <param name="result">The multiplied and transposed matrix.</param>
        public static void MultiplyTranspose33(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            // The products pair two rows rather than a row and a column, which folds the transpose
            // of matrix2 into the multiplication without building it.
            result = new Matrix();
            result.M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M12 + matrix1.M13 * matrix2.M13;
            result.M12 = matrix1.M11 * matrix2.M21 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M23;
            result.M13 = matrix1.M11 * matrix2.M31 + matrix1.M12 * matrix2.M32 + matrix1.M13 * matrix2.M33;
            result.M14 = 0f;
            result.M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M12 + matrix1.M23 * matrix2.M13;
            result.M22 = matrix1.M21 * matrix2.M21 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M23;
            result.M23 = matrix1.M21 * matrix2.M31 + matrix1.M22 * matrix2.M32 + matrix1.M23 * matrix2.M33;
            result.M24 = 0f;
            result.M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M12 + matrix1.M33 * matrix2.M13;
            result.M32 = matrix1.M31 * matrix2.M21 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M23;
            result.M33 = matrix1.M31 * matrix2.M31 + matrix1.M32 * matrix2.M32 + matrix1.M33 * matrix2.M33;
            result.M34 = 0f;
            result.M41 = 0f;
            result.M42 = 0f;
            result.M43 = 0f;
            result.M44 = 1f;
        }

        /// <summary>
        /// Inverts the upper-left 3x3 components of a <see cref="Matrix"/>, ignoring the translation it represents.
        /// </summary>
        /// <param name="matrix">Matrix to invert.</param>
        /// <returns>Inverted matrix.</returns>
        public static Matrix Invert33(Matrix matrix)
        {
            // m0 to m5 are two-entry products reused both in the determinant and in the cofactors
            // for M22, M23, M32 and M33; m6 is the 3×3 determinant expanded along the first row.
            var m0 = matrix.M11 * matrix.M22;
            var m1 = matrix.M11 * matrix.M32;
            var m2 = matrix.M21 * matrix.M12;
            var m3 = matrix.M31 * matrix.M12;
            var m4 = matrix.M21 * matrix.M13;
            var m5 = matrix.M31 * matrix.M13;
            var m6 = m0 * matrix.M33 - m1 * matrix.M23 - m2 * matrix.M33 + m3 * matrix.M23 + m4 * matrix.M32 - m5 * matrix.M22;
            // A singular block gives a zero determinant, and float division then yields infinity
            // rather than throwing, so the entries come out infinite or NaN. For example, diagonal
            // entries 2, 4 and 5 give a determinant of 40 and M11 of 20 / 40 = 0.5.
            var num = 1 / m6;
            // Each entry is the transposed cofactor times the reciprocal determinant, the adjugate
            // formula for a 3×3 inverse.
            return new Matrix
            {
                M11 = (matrix.M22 * matrix.M33 - matrix.M32 * matrix.M23) * num,
                M12 = -(matrix.M12 * matrix.M33 - matrix.M32 * matrix.M13) * num,
                M13 = (matrix.M12 * matrix.M23 - matrix.M22 * matrix.M13) * num,
                M14 = 0f,
                M21 = -(matrix.M21 * matrix.M33 - matrix.M31 * matrix.M23) * num,
                M22 = (matrix.M11 * matrix.M33 - m5) * num,
                M23 = -(matrix.M11 * matrix.M23 - m4) * num,
                M24 = 0f,
                M31 = (matrix.M21 * matrix.M32 - matrix.M31 * matrix.M22) * num,
                M32 = -(m1 - m3) * num,
                M33 = (m0 - m2) * num,
                M34 = 0f,
                M41 = 0,
                M42 = 0,
                M43 = 0,
                M44 = 1f
            };
        }

        /// <summary>
        /// Inverts the upper-left 3x3 components of a <see cref="Matrix"/>, ignoring the translation it represents.
        /// </summary>
        /// <param name="matrix">Matrix to invert.</param>
        /// <param name="result">Inverted matrix.</param>
        public static void Invert33(ref Matrix matrix, out Matrix result)
        {
            var m0 = matrix.M11 * matrix.M22;
            var m1 = matrix.M11 * matrix.M32;
            var m2 = matrix.M21 * matrix.M12;
            var m3 = matrix.M31 * matrix.M12;
            var m4 = matrix.M21 * matrix.M13;
            var m5 = matrix.M31 * matrix.M13;
            // Same determinant as the by-value overload; when it is zero, num becomes infinity and
            // result holds infinite or NaN entries instead of an exception being raised.
            var m6 = m0 * matrix.M33 - m1 * matrix.M23 - m2 * matrix.M33 + m3 * matrix.M23 + m4 * matrix.M32 - m5 * matrix.M22;
            var num = 1 / m6;

            result = new Matrix();
            result.M11 = (matrix.M22 * matrix.M33 - matrix.M32 * matrix.M23) * num;
            result.M12 = -(matrix.M12 * matrix.M33 - matrix.M32 * matrix.M13) * num;
            result.M13 = (matrix.M12 * matrix.M23 - matrix.M22 * matrix.M13) * num;
            result.M14 = 0f;
            result.M21 = -(matrix.M21 * matrix.M33 - matrix.M31 * matrix.M23) * num;
            result.M22 = (matrix.M11 * matrix.M33 - m5) * num;
            result.M23 = -(matrix.M11 * matrix.M23 - m4) * num;
            result.M24 = 0f;
            result.M31 = (matrix.M21 * matrix.M32 - matrix.M31 * matrix.M22) * num;
            result.M32 = -(m1 - m3) * num;
            result.M33 = (m0 - m2) * num;
            result.M34 = 0f;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1f;
        }

        /// <summary>
        /// Transposes the upper-left 3x3 components of a <see cref="Matrix"/>, ignoring the translation it represents.
        /// </summary>
        /// <param name="matrix">Matrix to transpose.</param>
        /// <returns>Transposed matrix.</returns>
        public static Matrix Transpose33(Matrix matrix)
        {
            // Swaps entries across the diagonal of the 3×3 block; for a pure rotation this is its
            // inverse and much cheaper than Invert33.
            return new Matrix
            {
                M11 = matrix.M11,
                M12 = matrix.M21,
                M13 = matrix.M31,
                M14 = 0f,
                M21 = matrix.M12,
                M22 = matrix.M22,
                M23 = matrix.M32,
                M24 = 0f,
                M31 = matrix.M13,
                M32 = matrix.M23,
                M33 = matrix.M33,
                M34 = 0f,
                M41 = 0,
                M42 = 0,
                M43 = 0,
                M44 = 1
            };
        }

        /// <summary>
        /// Transposes the upper-left 3x3 components of a <see cref="Matrix"/>, ignoring the translation it represents.
        /// </summary>
        /// <param name="matrix">Matrix to transpose.</param>
        /// <param name="result">Transposed matrix.</param>
        public static void Transpose33(ref Matrix matrix, out Matrix result)
        {
            // The nine entries are copied to locals first so the call still works when matrix and
            // result are the same variable.
            float m0 = matrix.M11;
            float m1 = matrix.M12;
            float m2 = matrix.M13;
            float m3 = matrix.M21;
            float m4 = matrix.M22;
            float m5 = matrix.M23;
            float m6 = matrix.M31;
            float m7 = matrix.M32;
            float m8 = matrix.M33;

            result = new Matrix();
            result.M11 = m0;
            result.M12 = m3;
            result.M13 = m6;
            result.M14 = 0f;
            result.M21 = m1;
            result.M22 = m4;
            result.M23 = m7;
            result.M24 = 0f;
            result.M31 = m2;
            result.M32 = m5;
            result.M33 = m8;
            result.M34 = 0f;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        /// <summary>
        /// Uses a second matrix to convert a matrix's basis relative to the other's local axes.
        /// </summary>
        /// <param name="matrix1">First matrix.</param>
        /// <param name="matrix2">Second matrix.</param>
        /// <returns>The first matrix's basis relative to the second matrix.</returns>
        public static Matrix ConvertBasis33(Matrix matrix1, Matrix matrix2)
        {
            // m0 to m8 hold matrix1 times matrix2 grouped by column: m0 to m2 are its first
            // column, m3 to m5 the second, m6 to m8 the third.
            var m0 = matrix2.M11 * matrix1.M11 + matrix2.M21 * matrix1.M12 + matrix2.M31 * matrix1.M13;
            var m1 = matrix2.M11 * matrix1.M21 + matrix2.M21 * matrix1.M22 + matrix2.M31 * matrix1.M23;
            var m2 = matrix2.M11 * matrix1.M31 + matrix2.M21 * matrix1.M32 + matrix2.M31 * matrix1.M33;
            var m3 = matrix2.M12 * matrix1.M11 + matrix2.M22 * matrix1.M12 + matrix2.M32 * matrix1.M13;
            var m4 = matrix2.M12 * matrix1.M21 + matrix2.M22 * matrix1.M22 + matrix2.M32 * matrix1.M23;
            var m5 = matrix2.M12 * matrix1.M31 + matrix2.M22 * matrix1.M32 + matrix2.M32 * matrix1.M33;
            var m6 = matrix2.M13 * matrix1.M11 + matrix2.M23 * matrix1.M12 + matrix2.M33 * matrix1.M13;
            var m7 = matrix2.M13 * matrix1.M21 + matrix2.M23 * matrix1.M22 + matrix2.M33 * matrix1.M23;
            var m8 = matrix2.M13 * matrix1.M31 + matrix2.M23 * matrix1.M32 + matrix2.M33 * matrix1.M33;
            // Each entry dots a column of that product with a column of matrix2, giving
            // transpose(matrix2) × matrix1 × matrix2 on the 3×3 blocks. When matrix2 is a rotation
            // its transpose is its inverse, so this is a similarity transform; with an identity
            // matrix2 the result is matrix1's 3×3 block unchanged.
            return new Matrix
            {
                M11 = m0 * matrix2.M11 + m1 * matrix2.M21 + m2 * matrix2.M31,
                M21 = m0 * matrix2.M12 + m1 * matrix2.M22 + m2 * matrix2.M32,
                M31 = m0 * matrix2.M13 + m1 * matrix2.M23 + m2 * matrix2.M33,
                M41 = 0f,
                M12 = m3 * matrix2.M11 + m4 * matrix2.M21 + m5 * matrix2.M31,
                M22 = m3 * matrix2.M12 + m4 * matrix2.M22 + m5 * matrix2.M32,
                M32 = m3 * matrix2.M13 + m4 * matrix2.M23 + m5 * matrix2.M33,
                M42 = 0f,
                M13 = m6 * matrix2.M11 + m7 * matrix2.M21 + m8 * matrix2.M31,
                M23 = m6 * matrix2.M12 + m7 * matrix2.M22 + m8 * matrix2.M32,
                M33 = m6 * matrix2.M13 + m7 * matrix2.M23 + m8 * matrix2.M33,
                M43 = 0f,
                M14 = 0f,
                M24 = 0f,
                M34 = 0f,
                M44 = 1f
            };
        }

        /// <summary>
        /// Uses a second matrix to convert a matrix's basis relative to the other's local axes.
        /// </summary>
        /// <param name="matrix1">First matrix.</param>
        /// <param name="matrix2">Second matrix.</param>
        /// <param name="result">The first matrix's basis relative to the second matrix.</param>
        public static void ConvertBasis33(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            float m0 = matrix2.M11 * matrix1.M11 + matrix2.M21 * matrix1.M12 + matrix2.M31 * matrix1.M13;
            float m1 = matrix2.M11 * matrix1.M21 + matrix2.M21 * matrix1.M22 + matrix2.M31 * matrix1.M23;
            float m2 = matrix2.M11 * matrix1.M31 + matrix2.M21 * matrix1.M32 + matrix2.M31 * matrix1.M33;
            float m3 = matrix2.M12 * matrix1.M11 + matrix2.M22 * matrix1.M12 + matrix2.M32 * matrix1.M13;
            float m4 = matrix2.M12 * matrix1.M21 + matrix2.M22 * matrix1.M22 + matrix2.M32 * matrix1.M23;
            float m5 = matrix2.M12 * matrix1.M31 + matrix2.M22 * matrix1.M32 + matrix2.M32 * matrix1.M33;
            float m6 = matrix2.M13 * matrix1.M11 + matrix2.M23 * matrix1.M12 + matrix2.M33 * matrix1.M13;
            float m7 = matrix2.M13 * matrix1.M21 + matrix2.M23 * matrix1.M22 + matrix2.M33 * matrix1.M23;
            float m8 = matrix2.M13 * matrix1.M31 + matrix2.M23 * matrix1.M32 + matrix2.M33 * matrix1.M33;

            result = new Matrix();
            // All nine intermediate products are finished before result is written, matching the
            // by-value overload entry for entry.
            result.M11 = m0 * matrix2.M11 + m1 * matrix2.M21 + m2 * matrix2.M31;
            result.M21 = m0 * matrix2.M12 + m1 * matrix2.M22 + m2 * matrix2.M32;
            result.M31 = m0 * matrix2.M13 + m1 * matrix2.M23 + m2 * matrix2.M33;
            result.M41 = 0f;
            result.M12 = m3 * matrix2.M11 + m4 * matrix2.M21 + m5 * matrix2.M31;
            result.M22 = m3 * matrix2.M12 + m4 * matrix2.M22 + m5 * matrix2.M32;
            result.M32 = m3 * matrix2.M13 + m4 * matrix2.M23 + m5 * matrix2.M33;
            result.M42 = 0f;
            result.M13 = m6 * matrix2.M11 + m7 * matrix2.M21 + m8 * matrix2.M31;
            result.M23 = m6 * matrix2.M12 + m7 * matrix2.M22 + m8 * matrix2.M32;
            result.M33 = m6 * matrix2.M13 + m7 * matrix2.M23 + m8 * matrix2.M33;
            result.M43 = 0f;
            result.M14 = 0f;
            result.M24 = 0f;
            result.M34 = 0f;
            result.M44 = 1f;
        }

        /// <summary>
        /// Adds mass × (|offset|² · identity − offset · offsetᵀ) to the 3×3 block, the
        /// parallel-axis shift of an inertia tensor. Only M12, M23 and M31 are read from the
        /// off-diagonal pairs and each is mirrored to its partner, so the input block is assumed
        /// symmetric. For example, offset (1, 0, 0) and mass 2 leave M11 and every off-diagonal
        /// unchanged and add 2 to M22 and M33.
        /// </summary>
        public static Matrix TransferAxis(Matrix matrix, Vector3 offset, float mass)
        {
            // Each mirrored off-diagonal value is computed once and written to both positions, so
            // the result is exactly symmetric.
            float m1 = matrix.M12 + mass * -offset.X * offset.Y;
            float m2 = matrix.M23 + mass * -offset.Y * offset.Z;
            float m3 = matrix.M31 + mass * -offset.Z * offset.X;
            return new Matrix
            {
                M11 = matrix.M11 + mass * (offset.Y * offset.Y + offset.Z * offset.Z),
                M12 = m1,
                M13 = m3,
                M14 = 0.0f,
                M21 = m1,
                M22 = matrix.M22 + mass * (offset.Z * offset.Z + offset.X * offset.X),
                M23 = m2,
                M24 = 0.0f,
                M31 = m3,
                M32 = m2,
                M33 = matrix.M33 + mass * (offset.X * offset.X + offset.Y * offset.Y),
                M34 = 0.0f,
                M41 = 0.0f,
                M42 = 0.0f,
                M43 = 0.0f,
                M44 = 1f
            };
        }

        public static void TransferAxis(ref Matrix matrix, Vector3 offset, float mass, out Matrix result)
        {
            result = new Matrix();
            float m1 = matrix.M12 + mass * -offset.X * offset.Y;
            float m2 = matrix.M23 + mass * -offset.Y * offset.Z;
            float m3 = matrix.M31 + mass * -offset.Z * offset.X;
            result.M11 = matrix.M11 + mass * (offset.Y * offset.Y + offset.Z * offset.Z);
            result.M12 = m1;
            result.M13 = m3;
            result.M14 = 0.0f;
            result.M21 = m1;
            result.M22 = matrix.M22 + mass * (offset.Z * offset.Z + offset.X * offset.X);
            result.M23 = m2;
            result.M24 = 0.0f;
            result.M31 = m3;
            result.M32 = m2;
            result.M33 = matrix.M33 + mass * (offset.X * offset.X + offset.Y * offset.Y);
            result.M34 = 0.0f;
            result.M41 = 0.0f;
            result.M42 = 0.0f;
            result.M43 = 0.0f;
            result.M44 = 1f;
        }

        /// <summary>
        /// Builds the inverse of a rigid transform with rotation orientation and translation
        /// position: the upper block is orientation transposed and each translation entry is minus
        /// a row of orientation dotted with position. This is a true inverse only when
        /// orientation's 3×3 block is orthonormal; its fourth row and column are ignored. For
        /// example, an identity orientation at (1, 2, 3) gives translation (−1, −2, −3).
        /// </summary>
        public static Matrix CreateView(Vector3 position, Matrix orientation)
        {
            return new Matrix
            {
                M11 = orientation.M11,
                M12 = orientation.M21,
                M13 = orientation.M31,
                M14 = 0f,
                M21 = orientation.M12,
                M22 = orientation.M22,
                M23 = orientation.M32,
                M24 = 0f,
                M31 = orientation.M13,
                M32 = orientation.M23,
                M33 = orientation.M33,
                M34 = 0f,
                M41 = -(orientation.M11 * position.X + orientation.M12 * position.Y + orientation.M13 * position.Z),
                M42 = -(orientation.M21 * position.X + orientation.M22 * position.Y + orientation.M23 * position.Z),
                M43 = -(orientation.M31 * position.X + orientation.M32 * position.Y + orientation.M33 * position.Z),
                M44 = 1f
            };

        }

        public static void CreateView(ref Vector3 position, ref Matrix orientation, out Matrix result)
        {
            result = new Matrix();
            result.M11 = orientation.M11;
            result.M12 = orientation.M21;
            result.M13 = orientation.M31;
            result.M14 = 0f;
            result.M21 = orientation.M12;
            result.M22 = orientation.M22;
            result.M23 = orientation.M32;
            result.M24 = 0f;
            result.M31 = orientation.M13;
            result.M32 = orientation.M23;
            result.M33 = orientation.M33;
            result.M34 = 0f;
            // Same translation as the by-value overload; for a pure rotation it carries position
            // to the view's origin.
            result.M41 = -(orientation.M11 * position.X + orientation.M12 * position.Y + orientation.M13 * position.Z);
            result.M42 = -(orientation.M21 * position.X + orientation.M22 * position.Y + orientation.M23 * position.Z);
            result.M43 = -(orientation.M31 * position.X + orientation.M32 * position.Y + orientation.M33 * position.Z);
            result.M44 = 1f;
        }

        /// <summary>
        /// Reads the block as a rotation whose M12 is the sine of roll, so the angles hold only for
        /// an unscaled rotation. When M12 is beyond ±0.998, about 86.4 degrees of roll, the atan2
        /// arguments of the general case all shrink toward zero and lose precision, so pitch is set
        /// to zero, roll snaps to ±π/2 and the remaining rotation is reported as yaw from M31 and
        /// M33.
        /// </summary>
        public static void Decompose(this Matrix matrix, out float yaw, out float pitch, out float roll)
        {
            var m = matrix;

            // 1.57 rad = 90 deg
            const float threshold = 0.998f;

            // M12 is tested directly rather than asin's result so the near-vertical cases are
            // caught before any general formula runs.
            if (m.M12 > threshold)
            {
                yaw = (float)Math.Atan2(m.M31, m.M33);
                pitch = 0;
                roll = MathHelper.PiOver2;
                return;
            }

            if (m.M12 < -threshold)
            {
                // Same yaw formula as the positive branch; only the sign of roll differs.
                yaw = (float)Math.Atan2(m.M31, m.M33);
                pitch = 0;
                roll = -MathHelper.PiOver2;
                return;
            }

            // General case: atan2 gives yaw and pitch in −π to π, and asin gives roll in −π/2 to
            // π/2.
            yaw = (float)Math.Atan2(-m.M13, m.M11);
            pitch = (float)Math.Atan2(-m.M32, m.M22);
            roll = (float)Math.Asin(m.M12);
        }

        /// <summary>
        /// Not an extension method; it copies the ref argument into a local and then runs the same
        /// branches as the by-value overload.
        /// </summary>
        public static void Decompose(ref Matrix matrix, out float yaw, out float pitch, out float roll)
        {
            var m = matrix;

            // 1.57 rad = 90 deg
            const float threshold = 0.998f;

            if (m.M12 > threshold)
            {
                yaw = (float)Math.Atan2(m.M31, m.M33);
                pitch = 0;
                roll = MathHelper.PiOver2;
                return;
            }

            if (m.M12 < -threshold)
            {
                yaw = (float)Math.Atan2(m.M31, m.M33);
                pitch = 0;
                roll = -MathHelper.PiOver2;
                return;
            }

            yaw = (float)Math.Atan2(-m.M13, m.M11);
            pitch = (float)Math.Atan2(-m.M32, m.M22);
            roll = (float)Math.Asin(m.M12);
        }
    }
}
