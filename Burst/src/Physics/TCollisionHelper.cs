using System;
using Microsoft.Xna.Framework;

namespace Burst.Physics.Collision
{
    public static class TCollisionHelper
    {
        /// <summary>
        /// Whether self, moving by velocity * dt, touches the still box other during the step.
        /// u0 and u1 get the first and last contact times as parts of the step (0 when they already overlap).
        /// </summary>
        public static bool AABBSweep(ref BoundingBox other, ref BoundingBox self, Vector3 velocity, float dt,
            ref float u0, ref float u1)
        {
            if (other.Intersects(self))
            {
                u0 = 0f;
                u1 = 0f;
                return true;
            }

            float first = 0f;
            float last = 1f;
            if (!SweepAxis(other.Min.X, other.Max.X, self.Min.X, self.Max.X, velocity.X * dt, ref first, ref last) ||
                !SweepAxis(other.Min.Y, other.Max.Y, self.Min.Y, self.Max.Y, velocity.Y * dt, ref first, ref last) ||
                !SweepAxis(other.Min.Z, other.Max.Z, self.Min.Z, self.Max.Z, velocity.Z * dt, ref first, ref last))
            {
                return false;
            }
            u0 = first;
            u1 = last;
            return true;
        }

        // narrows [first, last] to the times when the two ranges overlap on one axis
        private static bool SweepAxis(float otherMin, float otherMax, float selfMin, float selfMax, float move,
            ref float first, ref float last)
        {
            if (move == 0f)
            {
                return selfMax >= otherMin && selfMin <= otherMax;
            }
            float enter = (move > 0f ? otherMin - selfMax : otherMax - selfMin) / move;
            float leave = (move > 0f ? otherMax - selfMin : otherMin - selfMax) / move;
            first = Math.Max(first, enter);
            last = Math.Min(last, leave);
            return first <= last;
        }
    }
}
