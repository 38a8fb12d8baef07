/*
 * Checks the static math helpers for yaw, rotation, screen-to-world conversion and spherical
 * positions, along with a timed message list, an object pool and a content manager that hands out
 * copies. The math tests use XNA's own matrix and viewport functions as the reference, and Near
 * compares vectors to within 1e-3. The logger test advances time by hand through Update. The
 * content test must create a graphics device before any model loads.
 */
using System;
using Burst.Game;
using Burst.System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.Burst
{
    public class HelperTests
    {
        /// <summary>
        /// Passes when the two points lie less than 0.001 apart; on failure the message shows both
        /// vectors.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length() < 1e-3f, string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void THelper_YawTurnsForwardOntoTheDirection()
        {
            // Covers the four axis directions and two diagonals in the XZ plane. For each one the
            // yaw must fall in [0, 2π], and a pure yaw rotation by it must carry Forward onto that
            // direction.
            foreach (Vector3 direction in new[] { Vector3.Forward, Vector3.Right, Vector3.Left, Vector3.Backward,
                Vector3.Normalize(new Vector3(1, 0, 1)), Vector3.Normalize(new Vector3(-1, 0, -2)) })
            {
                // The copy is what goes by ref, so the loop variable itself is never passed.
                Vector3 d = direction;
                float yaw = THelper.GetYawFromDirection(ref d);
                Assert.InRange(yaw, 0, MathHelper.TwoPi);
                Near(direction, Matrix.CreateFromYawPitchRoll(yaw, 0, 0).Forward);
            }
            Vector2 flat = new Vector2(-1, -2);
            // The 2D overload must give exactly the same yaw whether it gets a vector or two
            // components.
            Assert.Equal(THelper.GetYawFromDirection(-1, -2), THelper.GetYawFromDirection(ref flat));
            // Worked case: atan(0.5) ≈ 0.4636, so (1, 2) is expected at π + 0.4636 ≈ 3.6052, to
            // five places.
            Assert.Equal(MathHelper.Pi + (float)Math.Atan(0.5), THelper.GetYawFromDirection(1, 2), 5);
            // Straight along X, as the 3D overload and the neighbouring directions give it.
            Vector3 right = Vector3.Right;
            Vector2 flatRight = new Vector2(1, 0);
            // Along +X the 2D overloads must match the 3D result, to five places.
            Assert.Equal(THelper.GetYawFromDirection(ref right), THelper.GetYawFromDirection(ref flatRight), 5);
            Assert.Equal(THelper.GetYawFromDirection(ref right), THelper.GetYawFromDirection(1, 0), 5);

            Quaternion turned = Quaternion.CreateFromRotationMatrix(Matrix.CreateFromYawPitchRoll(0.7f, 0, 0));
            // A yaw of 0.7 stored in a quaternion must read back as 0.7, to four places.
            Assert.Equal(0.7f, THelper.GetYaw(ref turned), 4);

            Vector3 facing = Vector3.Normalize(new Vector3(1, 0.5f, -1));
            Matrix rotation;
            // The rotation's Forward must equal the direction exactly, and its Right and Up must
            // be perpendicular to it.
            THelper.GetRotationByDirection(ref facing, out rotation);
            Assert.Equal(facing, rotation.Forward);
            Assert.Equal(0f, Vector3.Dot(rotation.Right, facing), 4);
            Assert.Equal(0f, Vector3.Dot(rotation.Up, facing), 4);

            // The shorter way round, across zero, and no further than the target.
            Assert.Equal(6.2532f, THelper.BlendYaw(0.02f, 6.2f, 0.05f), 3);
            // From 0.02 toward 6.2, the way back across zero is 0.02 + (2π − 6.2) ≈ 0.1032, far
            // shorter than 6.18 forward. The 0.05 step therefore gives −0.03, which wraps to
            // 6.2532. In this second case the 0.02 gap is smaller than the step, so the result
            // stops at the target 1.02.
            Assert.Equal(1.02f, THelper.BlendYaw(1, 1.02f, 0.05f), 5);
        }

        [Fact]
        public void THelper_ScreenPositionConvertsBackToTheWorldPointSeenThere()
        {
            // An 800 by 600 viewport with the camera 10 units out on +Z, looking at the origin.
            // The point (2, 1, 0) goes through XNA's Viewport.Project, so the helpers are checked
            // as its inverse.
            var viewport = new Viewport { Width = 800, Height = 600, MaxDepth = 1 };
            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            float fov = MathHelper.PiOver4;
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(fov, viewport.AspectRatio, 1, 100);
            Vector3 point = new Vector3(2, 1, 0);
            Vector3 screen = viewport.Project(point, projection, view, Matrix.Identity);

            // Given the projected screen depth, UnprojectEx must recover the original point.
            Near(point, THelper.UnprojectEx(viewport, screen, projection, view, Matrix.Identity));
            // Given its depth in front of the camera.
            Vector3 position = new Vector3(screen.X, screen.Y, 10);
            // Here the depth is the camera distance 10, and the field of view replaces the
            // projection matrix. The world point comes back through the same ref argument.
            THelper.GetWorldPositionFromScreen(viewport, view, fov, ref position);
            Near(point, position);

            Vector3 pivot = Vector3.UnitX, axis = Vector3.Up, around = new Vector3(2, 0, 0);
            // Worked case: (2,0,0) sits 1 unit along X from the pivot (1,0,0). A quarter turn
            // about Up carries that offset to (0,0,−1), and adding the pivot gives (1,0,−1).
            Near(new Vector3(1, 0, -1), THelper.RotateAroundPoint(ref around, ref pivot, ref axis, MathHelper.PiOver2));
            // Spherical coordinates: a negative phi turns the other way round the equator.
            Near(new Vector3(-0.866f, 0, 0.5f), THelper.GetPositionFromSC(1, -MathHelper.Pi / 3, MathHelper.PiOver2));
        }

        [Fact]
        public void TMessageLogger_KeepsTheNewestFirstAndExpiresTheOldest()
        {
            // Holds at most three messages, each with a one-second span.
            var logger = new TMessageLogger(3, 1.0f);
            foreach (string message in new[] { "a", "b", "c", "d" })
                logger.AddMessage(message);
            Assert.Equal(3, logger.MessageCount);
            // The fourth message pushed out the oldest, "a", and index 0 holds the newest.
            Assert.Equal(new[] { "d", "c", "b" }, new[] { logger.GetMessage(0), logger.GetMessage(1), logger.GetMessage(2) });

            logger.Update(0.5f);
            Assert.Equal(3, logger.MessageCount);
            // Elapsed time is now 1.1 s, past the span. Only "b", the oldest, expires, and its
            // former slot reads null.
            logger.Update(0.6f);
            Assert.Equal(2, logger.MessageCount);
            Assert.Null(logger.GetMessage(2));
            Assert.Equal("c", logger.GetMessage(1));
            // The next oldest lives a full span of its own.
            logger.Update(0.5f);
            Assert.Equal(2, logger.MessageCount);
            // "c" was added together with "b", yet it expires only after these two further half
            // seconds.
            logger.Update(0.5f);
            Assert.Equal(1, logger.MessageCount);
        }

        [Fact]
        public void TObjectPool_ReusedObjectCountsAsActiveAgain()
        {
            // Freeing a moves it to the free list. The next CreateObject returns that same
            // instance rather than a new one, and both counts move back.
            var pool = new TObjectPool<object>();
            object a = pool.CreateObject();
            object b = pool.CreateObject();
            pool.RemoveObject(a);
            Assert.Equal(1, pool.ActiveObjectCount);
            Assert.Equal(1, pool.FreeObjectCount);

            Assert.Same(a, pool.CreateObject());
            Assert.Equal(2, pool.ActiveObjectCount);
            Assert.Equal(0, pool.FreeObjectCount);
            pool.RemoveObject(a);
            pool.RemoveObject(b);
            Assert.Equal(0, pool.ActiveObjectCount);
            Assert.Equal(2, pool.FreeObjectCount);
        }

        [Fact]
        public void TCloneContentManager_LoadsAFreshCopyEachTime()
        {
            using (var game = new Microsoft.Xna.Framework.Game())
            {
                // The graphics device must exist before any model can load.
                var graphics = new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                var clones = new TCloneContentManager(game.Services, "Content");
                var shared = new ContentManager(game.Services, "Content");

                Model model = clones.Load<Model>("Models/Tree");
                // Forward and back slashes name the same asset. The cloning manager still returns
                // a distinct model and distinct effects each time, while the plain ContentManager
                // returns one cached instance for both spellings.
                Assert.NotSame(model, clones.Load<Model>("Models\\Tree"));
                Assert.NotSame(model.Meshes[0].Effects[0], clones.Load<Model>("Models/Tree").Meshes[0].Effects[0]);
                Assert.Same(shared.Load<Model>("Models/Tree"), shared.Load<Model>("Models\\Tree"));
            }
        }
    }
}
