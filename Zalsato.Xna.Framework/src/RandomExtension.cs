/*
 * Extension methods on Random that scale NextDouble into float ranges and build Vector3 and
 * Quaternion values from one draw per axis. Each two-bound overload computes value * (max - min) +
 * min. The single-range vector and quaternion overloads reuse that range for X, Y and Z.
 */
using Microsoft.Xna.Framework;
using System;

namespace Zalsato.Xna.Framework {
    public static class RandomExtension {
        public static float NextSingle(this Random random) {
            return (float)random.NextDouble();
        }

        /// <summary>
        /// The draw is scaled by max, so for max 10 a draw of 0.25 gives 2.5, and a negative max
        /// gives values between max and zero.
        /// </summary>
        public static float NextSingle(this Random random, float max) {
            return (float)random.NextDouble() * max;
        }

        public static float NextSingle(this Random random, float min, float max) {
            // For min 2 and max 5, a draw of 0.5 gives 0.5 * 3 + 2 = 3.5. If min is larger than
            // max, the span is negative, and results still fall between the two bounds.
            return (float)random.NextDouble() * (max - min) + min;
        }

        public static Vector3 NextVector3(this Random random, float min, float max) {
            return NextVector3(random, min, max, min, max, min, max);
        }
        /// <summary>
        /// X, Y and Z are drawn in that order from the same generator, so a seeded Random gives the
        /// same vector every time.
        /// </summary>
        public static Vector3 NextVector3(this Random random, float minX, float maxX, float minY, float maxY, float minZ, float maxZ) {
            return new Vector3 {
                X = (float)random.NextDouble() * (maxX - minX) + minX,
                Y = (float)random.NextDouble() * (maxY - minY) + minY,
                Z = (float)random.NextDouble() * (maxZ - minZ) + minZ,
            };
        }

        public static Quaternion NextQuaternion(this Random random, float min, float max) {
            return NextQuaternion(random, min, max, min, max, min, max);
        }
        public static Quaternion NextQuaternion(this Random random, float minX, float maxX, float minY, float maxY, float minZ, float maxZ) {
            // X, Y and Z are the angles about those axes: pitch, yaw and roll.
            return Quaternion.CreateFromYawPitchRoll(
                    pitch: (float)random.NextDouble() * (maxX - minX) + minX,
                    yaw: (float)random.NextDouble() * (maxY - minY) + minY,
                    roll: (float)random.NextDouble() * (maxZ - minZ) + minZ);
        }
    }
}
