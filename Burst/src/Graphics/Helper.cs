using System;

namespace Burst.Graphics
{
    public static class Helper
    {
        public static class Gaussian
        {
            /// <summary>
            /// Fills the nine sample offsets, from -4 to +4 texel steps, and their Gaussian weights.
            /// </summary>
            public static void Fill(ref float[] offsets, float texelStep, ref float[] weights,
                float mean, float stdDev, float amplitude)
            {
                for (int i = 0; i < 9; i++)
                {
                    float x = i - 4;
                    offsets[i] = x * texelStep;
                    weights[i] = amplitude / (stdDev * (float)Math.Sqrt(2.0 * Math.PI)) *
                        (float)Math.Exp(-(x - mean) * (x - mean) / (2.0f * stdDev * stdDev));
                }
            }
        }
    }
}
