// Stand-in for XNA Framework 3.x: MathHelper, common float constants and helpers.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2.0);
        public const float PiOver2 = (float)(Math.PI / 2.0);
        public const float PiOver4 = (float)(Math.PI / 4.0);

        public static float Clamp(float value, float min, float max)
        {
            value = value > max ? max : value;
            return value < min ? min : value;
        }

        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        public static float Min(float value1, float value2)
        {
            return Math.Min(value1, value2);
        }

        public static float ToRadians(float degrees)
        {
            return degrees * (Pi / 180f);
        }
    }
}
