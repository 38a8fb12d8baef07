/*
 * Static math and random helpers for the game. They return yaw angles from a quaternion or a
 * direction, wrapped into [0, 2π), which is the range BlendYaw expects for its inputs. They also
 * build orientation matrices, convert spherical coordinates, rotate about a pivot and turn screen
 * positions back into world space. All random offsets draw from one shared generator.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace Burst.System
{
    public sealed class THelper
    {
        public static Random sRandom = new Random();

        private THelper()
        {

        }

        /// <summary>
        /// Takes the arcsine of -2(XZ - WY), so the result lies in [-π/2, π/2] rather than the full
        /// circle that the direction-based overloads return.
        /// </summary>
        public static float GetYaw(ref Quaternion q)
        {
            return (float)Math.Asin(-2.0f * (q.X * q.Z - q.W * q.Y));
        }

        public static void GetRotationByDirection(ref Vector3 direction, out Matrix rotation)
        {
            rotation = Matrix.Identity;
            // Lowering Y by 0.01 gives a vector slightly off the direction, so the cross product
            // below is nonzero and perpendicular to it; that becomes the Right axis. Up then comes
            // from Right crossed with the direction, and the direction should be unit length
            // because it is stored as given.
            Vector3 offDirection = new Vector3(direction.X, direction.Y - 0.01f, direction.Z);
            offDirection.Normalize();
            Vector3 right = Vector3.Cross(offDirection, direction); right.Normalize();
            Vector3 up = Vector3.Cross(right, direction); up.Normalize();
            rotation.Forward = direction;
            rotation.Up = up; rotation.Right = right;
        }

        /// <summary>
        /// Atan of X/Z only covers (-π/2, π/2), so a half turn is added when Z is not negative,
        /// then the sum is wrapped into [0, 2π). Examples: (0,0,-1) gives 0, (0,0,1) gives π, and
        /// (1,0,0) gives Atan(+∞) = π/2 plus π = 3π/2.
        /// </summary>
        public static float GetYawFromDirection(ref Vector3 direction)
        {
            float yaw = 0;

            yaw = (float)Math.Atan(direction.X / direction.Z);
            if (direction.Z >= 0.0f)
            {
                yaw += MathHelper.Pi;
            }

            if (yaw < 0.0f)
            {
                yaw += MathHelper.TwoPi;
            }
            else if (yaw >= MathHelper.TwoPi)
            {
                yaw -= MathHelper.TwoPi;
            }

            return yaw;

        }

        /// <summary>
        /// Wraps the same way with Y in place of Z, so (1,0) gives 3π/2 and (0,1) gives π.
        /// </summary>
        public static float GetYawFromDirection(ref Vector2 direction)
        {
            float yaw = 0;

            yaw = (float)Math.Atan(direction.X / direction.Y);
            if (direction.Y >= 0.0f)
            {
                yaw += MathHelper.Pi;
            }

            if (yaw < 0.0f)
            {
                yaw += MathHelper.TwoPi;
            }
            else if (yaw >= MathHelper.TwoPi)
            {
                yaw -= MathHelper.TwoPi;
            }

            return yaw;
        }

        public static float GetYawFromDirection(float x, float z)
        {
            float yaw = 0;

            yaw = (float)Math.Atan(x / z);
            if (z >= 0.0f)
            {
                yaw += MathHelper.Pi;
            }

            if (yaw < 0.0f)
            {
                yaw += MathHelper.TwoPi;
            }
            else if (yaw >= MathHelper.TwoPi)
            {
                yaw -= MathHelper.TwoPi;
            }

            return yaw;
        }

        /// <summary>
        /// Turns yaw toward targetYaw by at most angleDelta along the shorter way round, and
        /// Math.Min stops on the target instead of overshooting. Example: yaw 0.02, target 6.2,
        /// delta 0.05. The difference 6.18 wraps to about -0.103, so the result is -0.03, which
        /// wraps to about 6.253.
        /// </summary>
        public static float BlendYaw(float yaw, float targetYaw, float angleDelta)
        {
            float angleDifference = targetYaw - yaw;

            if (angleDifference > MathHelper.Pi)
            {
                angleDifference -= MathHelper.TwoPi;
            }
            else if (angleDifference < -MathHelper.Pi)
            {
                angleDifference += MathHelper.TwoPi;
            }

            float result = yaw;
            if (angleDifference < 0.0f)
            {
                result = yaw - Math.Min(angleDelta, -angleDifference);
            }
            else if (angleDifference > 0.0f)
            {
                result = yaw + Math.Min(angleDelta, angleDifference);
            }

            if (result < 0.0f)
            {
                result += MathHelper.TwoPi;
            }
            else if (result >= MathHelper.TwoPi)
            {
                result -= MathHelper.TwoPi;
            }

            return result;
        }


        #region Mathematical stuff

        public static Vector3 GetPositionFromSC(float r, float phi, float theta)
        {
            //(x, y, z) = (r sin θ sin φ, r cos θ, r cos φ)
            float x, y, z;

            float cosP = (float)Math.Cos(phi);
            float sinP = (float)Math.Sin(phi);

            float cosT = (float)Math.Cos(theta);
            
            float sinT = (float)Math.Sin(theta);

            x = r * sinT * sinP;
            y = r * cosT;
            z = r * sinT * cosP;

            Vector3 pos;
            pos.X = x;
            pos.Y = y;
            pos.Z = z;

            return pos;
        }

        /// <summary>
        /// Moves the point so the pivot is the origin, rotates it, then moves it back;
        /// CreateFromAxisAngle expects a unit axis. Example: point (2,0,0), pivot (1,0,0), axis +Y
        /// and π/2. The offset (1,0,0) becomes (0,0,-1), so the result is (1,0,-1).
        /// </summary>
        public static Vector3 RotateAroundPoint(ref Vector3 point, ref Vector3 originPoint, ref Vector3 rotationAxis, float radiansToRotate)
        {
            Vector3 relativePoint = point - originPoint;
            Matrix rotationTransform = Matrix.CreateFromAxisAngle(rotationAxis, radiansToRotate);
            Vector3.Transform(ref relativePoint, ref rotationTransform, out relativePoint);
            relativePoint.X += originPoint.X;
            relativePoint.Y += originPoint.Y;
            relativePoint.Z += originPoint.Z;

            return relativePoint;
        }


        public static void GetWorldPositionFromScreen(Viewport viewport, Matrix view, float fov
            , ref Vector3 position)
        {
            GetWorldPositionFromScreen(ref viewport, ref view, fov, ref position);
        }

        public static void GetWorldPositionFromScreen(ref Viewport viewport, ref Matrix view, float fov
            , ref Vector3 position)
        {
            // X and Y are pixels and Z is view-space depth. Pixels map to [-1, 1] with Y flipped
            // and X stretched by the aspect ratio, then tan(fov/2) turns them into ray slopes that
            // are scaled by Z. For 800x600, pixel (400, 300) is (0, 0) and (800, 0) is (1.333, 1).
            double x = (position.X / (viewport.Width / 2f) - 1) * viewport.AspectRatio;
            double y = 1 - position.Y / (viewport.Height / 2f);

            double tangent = Math.Tan(fov / 2);
            x *= tangent;
            y *= tangent;


            Vector3 localPosition = new Vector3((float)x * position.Z, (float)y * position.Z, -position.Z);

            Matrix viewInverse = Matrix.Invert(view);


            position = Vector3.Transform(localPosition, viewInverse);
        }

        /// <summary>
        /// Screen X and Y map to clip space [-1, 1] with Y flipped, and Z is rescaled from the
        /// viewport depth range to [0, 1]. The inverse of world*view*projection is applied and the
        /// result is divided by W. Passing Identity as world returns world coordinates.
        /// </summary>
        public static Vector3 UnprojectEx(Viewport viewport, Vector3 screenSpace, Matrix projection, Matrix view, Matrix world)
        {
            var matrix = Matrix.Multiply(Matrix.Multiply(world, view), projection);

            Vector3 screen = new Vector3()
            {
                X = (screenSpace.X - viewport.X) / viewport.Width * 2f - 1f,
                Y = -((screenSpace.Y - viewport.Y) / viewport.Height * 2f - 1f),
                Z = (screenSpace.Z - viewport.MinDepth) / (viewport.MaxDepth - viewport.MinDepth)
            };

            var vector = Vector4.Transform(new Vector4(screen, 1), Matrix.Invert(matrix));
            
            var modelSpace = new Vector3(vector.X, vector.Y, vector.Z);
            return modelSpace / vector.W;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Length must be zeroed first, because capacity cannot be set below the current length.
        /// This empties the builder and releases its buffer, so later appends allocate again.
        /// </summary>
        public static void ClearStringBuilder(StringBuilder builder)
        {
            builder.Length = 0;
            builder.Capacity = 0;
        }

        public static float GetRandomHalf()
        {
            return (float)sRandom.NextDouble() - 0.5f;
        }

        /// <summary>
        /// Pushes the value in [-0.5, 0.5) away from zero by minValue and keeps its sign. With 0.2,
        /// a draw of -0.1 becomes -0.3 and 0.3 becomes 0.5, and an exact 0 counts as positive.
        /// </summary>
        public static float GetRandomHalf(float minValue)
        {
            float r = GetRandomHalf();
            if (r < 0)
            {
                r -= minValue;
            }
            else
            {
                r += minValue;
            }

            return r;
        }

        #endregion
    }

}
