/*
 * Small numeric helpers: a fast approximate inverse square root, a parity test, an integer base-2
 * logarithm, a power-of-two test, rounding to an increment and integer clamping, plus a shared
 * float epsilon.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// Provides static extension methods for the Math class.
    /// </summary>
    public static class MathExtension
    {
        #region Fields

        /// <summary>
        /// A small epsilon for floating point precision.
        /// </summary>
        public const float Epsilon = 1e-06f;

        #endregion
        
        #region Methods

        /// <summary>
        /// Gets the inverse square root of a specified value.
        /// </summary>
        /// http://en.wikipedia.org/wiki/Fast_inverse_square_root
        /// <param name="value">The value whose inverse square root is returned.</param>
        /// <returns>
        /// An approximation of the inverse square root of value.
        /// </returns>
        public static unsafe float InvSqrt(float value)
        {
            // xhalf is taken before value is overwritten, because the refinement step needs half
            // the original input. The float's bits are then read as an int to form a first guess,
            // which one Newton step y * (1.5 - x/2 * y * y) improves; the pointer casts need
            // unsafe code enabled.
            float xhalf = 0.5f * value;
            int i = *(int*)&value;
            i = 0x5f375a86 - (i >> 1); // Get initial guess.
            value = *(float*)&i;

            // Calculate better guess approximation.
            value *= 1.5f - xhalf * value * value;

            return value;
        }

        /// <summary>
        /// Returns a value indicating whether the specified number is odd.
        /// </summary>
        /// <param name="value">The value to be analyzed.</param>
        /// <returns>True if value is odd; otherwise false.</returns>
        public static bool Odd(int value)
        {
            // Masking the lowest bit also works for negative numbers in two's complement; for
            // example, -3 & 1 is 1, so -3 counts as odd.
            return (value & 1) == 1;
        }

        /// <summary>
        /// Returns the base 2 logarithm of a specified value.
        /// </summary>
        /// <param name="value">A value.</param>
        /// <returns>The base 2 logarithm of value.</returns>
        public static int Log2(int value)
        {
            // The ratio of common logarithms is truncated toward zero; for example, 10 gives about
            // 3.32, which becomes 3.
            return (int)(Math.Log10(value) / Math.Log10(2));
        }

        /// <summary>
        /// Returns a value indicating whether the specified value is a power of two.
        /// </summary>
        /// <param name="value">A value.</param>
        /// <returns>True if value is a power of two; otherwise false.</returns>
        public static bool PowerOfTwo(int value)
        {
            // value & (value - 1) clears the lowest set bit, so the result is zero only when
            // exactly one bit was set. For example, 8 & 7 is 0 but 6 & 5 is 4; zero is excluded
            // explicitly.
            return value != 0 && (value & (value - 1)) == 0;
        }

        /// <summary>
        /// Rounds a value to the closest multiple of another number.
        /// </summary>
        /// <param name="value">The number to round.</param>
        /// <param name="increment">The multiple to round to.</param>
        /// <returns>The rounded value.</returns>
        public static float RoundTo(float value, float increment)
        {
            // Math.Round rounds midpoints to even. For example, RoundTo(7, 5) rounds 1.4 to 1 and
            // gives 5, while RoundTo(2.5, 1) gives 2.
            return (float)Math.Round(value / increment) * increment;
        }

        /// <summary>
        /// Clamps a value between a minimum and maximum value.
        /// </summary>
        /// <param name="value">The value to clamp.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        public static int Clamp(int value, int min, int max)
        {
            // The maximum is applied first, so when min exceeds max the result is min; for
            // example, Clamp(5, 10, 3) gives 3 and then 10.
            value = (value > max) ? max : value;
            value = (value < min) ? min : value;

            return value;
        }

        #endregion
    }
}
