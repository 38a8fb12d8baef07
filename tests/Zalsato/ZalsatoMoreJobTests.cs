/*
 * Drives the camera types of a ViewpointComponent, a free-look camera moved by a typed key, the
 * audio component's service lifetime, and diagnostic components whose text goes to standard
 * output. It also plays an animation read from a binary file written to a temporary folder, and
 * runs the shadow effect's render-then-apply sequence. Run passes a fixed elapsed time for each
 * frame to HostGame. RunTyped swaps standard input and output around a run and returns what was
 * drawn. Target hands cameras a fixed position, and Near compares vectors within 1e-3.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Zalsato.Xna.Framework;
using Zalsato.Xna.Framework.Audio;
using Zalsato.Xna.Framework.Content;
using Zalsato.Xna.Framework.Diagnostics;
using Zalsato.Xna.Framework.Graphics;
using Zalsato.Xna.Framework.Input;
using Zalsato.Xna.Framework.Viewpoint;
using Zalsato.Xna.Framework.Viewpoint.Cameras;

namespace Tests.Zalsato
{
    // These tests run a game, read the keyboard from standard input or its drawn text from
    // standard output, so they share the collection of the other tests that run a game.
    [Collection("Burst game")]
    public class ZalsatoMoreJobTests
    {
        /// <summary>
        /// TicksPerSecond is 10,000,000, so integer division gives 166,666 ticks, a hair under 1/60
        /// s; the tests' tolerances absorb the difference.
        /// </summary>
        private static readonly TimeSpan Frame60 = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private static void Run(int frames, TimeSpan elapsed, Action<HostGame> setup, Action<HostGame, int> step)
        {
            HostGame.Run(frames, elapsed, setup, step);
        }

        /// <summary>
        /// Both streams are restored in finally, even when a step assertion throws, before the
        /// captured output is returned.
        /// </summary>
        private static string RunTyped(string keys, int frames, TimeSpan elapsed, Action<HostGame> setup, Action<HostGame, int> step)
        {
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            var drawn = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(keys));
                Console.SetOut(drawn);
                Run(frames, elapsed, setup, step);
            }
            finally
            {
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return drawn.ToString();
        }

        /// <summary>
        /// Gives followed cameras a fixed point, the origin unless Position is set, with no
        /// rotation.
        /// </summary>
        private class Target : ICameraCallback
        {
            public Vector3 Position;

            public void GetTransform(ref Vector3 position, ref Matrix orientation)
            {
                position = this.Position;
                orientation = Matrix.Identity;
            }
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // The message shows both vectors, since a bare True assertion would not.
            Assert.True((expected - actual).Length() < 1e-3f, string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void Z4_EnabledCameraIsActiveAndOnlyItIsUpdated()
        {
            ViewpointComponent viewpoint = null;
            StaticCamera still = null;
            LookAtCamera lookAt = null;
            ChaseCamera chase = null;
            ArcBallCamera arcBall = null;
            Run(4, Frame60, game =>
            {
                viewpoint = new ViewpointComponent(game);
                still = new StaticCamera(game, "Static") { Position = new Vector3(0, 0, 10) };
                still.HorizontalAlignment = ViewportHorizontalAlignment.Right;
                still.VerticalAlignment = ViewportVerticalAlignment.Top;
                lookAt = new LookAtCamera(game, "LookAt", new Target()) { Position = new Vector3(10, 0, 0) };
                chase = new ChaseCamera(game, "Chase", new Target());
                arcBall = new ArcBallCamera(game, "ArcBall") { Target = new Vector3(1, 2, 3) };
                arcBall.Orientation = Matrix.CreateFromYawPitchRoll(MathHelper.PiOver2, 0, 0);
                viewpoint.Cameras.Add(still);
                viewpoint.Cameras.Add(lookAt);
                viewpoint.Cameras.Add(chase);
                viewpoint.Cameras.Add(arcBall);
                game.Components.Add(viewpoint);
            }, (game, frame) =>
            {
                // The chase camera moves on every update it gets, so it stays put until enabled.
                Assert.Equal(frame == 4, chase.Position != Vector3.Zero);
                // Each frame checks the camera enabled on the frame before, then enables the next,
                // so exactly one camera takes over per frame.
                switch (frame)
                {
                    case 1:
                        // The last camera added while enabled took over; it keeps its heading and
                        // comes out to the minimum distance behind the target.
                        Assert.Same(arcBall, game.GetService<IViewpointService>().ActiveCamera);
                        Assert.False(still.Enabled || lookAt.Enabled || chase.Enabled);
                        // Yaw π/2 turns the heading from −Z to −X, so behind the target (1, 2, 3)
                        // is +X: 1 + 50 = 51 at the minimum distance.
                        Near(new Vector3(51, 2, 3), arcBall.Position);
                        // Enabling another camera makes it the active one and disables the
                        // previous one, as frame 2 checks.
                        still.Enabled = true;
                        break;
                    case 2:
                        Assert.Same(still, viewpoint.ActiveCamera);
                        Assert.False(arcBall.Enabled);
                        // The camera sits at (0, 0, 10) looking down −Z, so its view puts the
                        // origin 10 units ahead at (0, 0, −10).
                        Assert.Equal(new Vector3(0, 0, -10), Vector3.Transform(Vector3.Zero, still.View));
                        // Right and Top alignment take the top right quarter of the 800 by 600
                        // viewport.
                        Assert.Equal(new Rectangle(400, 0, 400, 300),
                            new Rectangle(still.Viewport.X, still.Viewport.Y, still.Viewport.Width, still.Viewport.Height));
                        // M11 / M22 is the inverse aspect ratio: 300 / 400 for the 400 by 300
                        // viewport.
                        Assert.Equal(300f / 400f, still.Projection.M11 / still.Projection.M22, 4);
                        Assert.True(still.GetFrustum().Intersects(new BoundingSphere(Vector3.Zero, 0.5f)));
                        // A sphere at z = 20 lies behind the camera at z = 10, so it falls outside
                        // the frustum.
                        Assert.False(still.GetFrustum().Intersects(new BoundingSphere(new Vector3(0, 0, 20), 0.5f)));
                        Vector3 position, vector;
                        // (600, 150) is the centre of that viewport, so the ray starts on the near
                        // plane straight ahead, at 10 − 0.1 = 9.9, and points along −Z.
                        still.Project(new Vector2(600, 150), out position, out vector);
                        Near(new Vector3(0, 0, 9.9f), position);
                        Near(-Vector3.UnitZ, Vector3.Normalize(vector));
                        // Aligning it anew rebuilds the projection for the new viewport.
                        still.HorizontalAlignment = ViewportHorizontalAlignment.Full;
                        // Full width with Top alignment gives 800 by 300, so the ratio becomes 300
                        // / 800.
                        Assert.Equal(300f / 800f, still.Projection.M11 / still.Projection.M22, 4);
                        lookAt.Enabled = true;
                        break;
                    case 3:
                        // Placed at (10, 0, 0) and looking at the origin, it puts the origin 10
                        // units ahead in view space.
                        Near(new Vector3(0, 0, -10), Vector3.Transform(Vector3.Zero, lookAt.View));
                        chase.Enabled = true;
                        break;
                    case 4:
                        // One 1/60 s step of the critically damped spring toward (0, 30, 30).
                        Near(new Vector3(0, 0.3f, 0.3f), chase.Position);
                        // A removed active camera is no longer the active one.
                        viewpoint.Cameras.Remove(chase);
                        // No other camera is picked in its place.
                        Assert.Null(viewpoint.ActiveCamera);
                        break;
                }
            });
        }

        [Fact]
        public void Z4_FreeLookCameraWalksWhereItFaces()
        {
            FreeLookCamera camera = null;
            // W is typed over 15 frames of 1/60 s; the step does nothing, and only the final state
            // is checked.
            RunTyped("w", 15, Frame60, game =>
            {
                var viewpoint = new ViewpointComponent(game);
                camera = new FreeLookCamera(game, "FreeLook");
                camera.Orientation = Matrix.CreateFromYawPitchRoll(MathHelper.PiOver2, 0, 0);
                viewpoint.Cameras.Add(camera);
                game.Components.Add(viewpoint);
            }, (game, frame) => { });

            // W is down for one frame: 40 units a second along the facing, which is -X.
            Near(new Vector3(-40f / 60f, 0, 0), camera.Position);
            // With yaw π/2, forward is −X, which is Vector3.Left.
            Near(Vector3.Left, camera.Orientation.Forward);
        }

        [Fact]
        public void Z6_AudioComponentServesAndUpdatesTheAudioEngine()
        {
            AudioComponent audio = null;
            AudioEngine engine = null;
            // The game is built directly so it can still be queried after it is disposed.
            var game = new HostGame(2, Frame60, g =>
            {
                audio = new AudioComponent(g) { SettingsFile = "Content/Audio/Game.xgs" };
                g.Components.Add(audio);
            }, (g, frame) => engine = g.GetService<IAudioService>().AudioEngine);
            using (game)
            {
                game.Run();
            }

            Assert.NotNull(engine);
            Assert.Same(audio.AudioEngine, engine);
            // After disposal the audio service is gone, and the false argument makes the lookup
            // return null rather than throw.
            Assert.Null(game.GetService<IAudioService>(false));
        }

        [Fact]
        public void Z7_DiagnosticsDrawTheirCountsAndTheCursorStaysInTheViewport()
        {
            CursorComponent cursor = null;
            string drawn = RunTyped("d", 15, TimeSpan.FromSeconds(0.25), game =>
            {
                game.Components.Add(new ViewpointComponent(game));
                // At 2000 pixels a second and 0.25 s a frame, one frame with D held moves the
                // cursor 500 pixels.
                cursor = new CursorComponent(game) { Speed = 2000 };
                game.Components.Add(cursor);
                cursor.TextureName = "Textures/Cursor";
                game.Components.Add(new FrameRateComponent(game) { FontAssetName = "Fonts/Default", Position = new Vector2(0, 60) });
                game.Components.Add(new GCComponent(game) { FontAssetName = "Fonts/Default", Position = new Vector2(0, 80) });
            }, (game, frame) =>
            {
                if (frame == 2)
                    GC.Collect();
            });

            // Five frames of 0.25 s pass the one second basis: 4 frames a second.
            Assert.Contains("(0, 60) 4\n", drawn.Replace("\r", ""));
            // The GC component draws a non-zero count at its position.
            Assert.Matches(@"\(0, 80\) [1-9]", drawn);
            // D moves the cursor right from the centre (400, 300) by 500 pixels, held at the edge.
            Assert.Equal(new Vector2(800, 300), cursor.Position);
        }

        // The stand-in's content format (see its ContentReader) of a 2 s animation at one frame a
        // second: Root moves one unit along X a frame and its child Arm stays as it is.
        private static string WriteAnimation()
        {
            // A fresh folder named from a GUID keeps runs from sharing or overwriting each other's
            // files.
            string folder = Path.Combine(Path.GetTempPath(), "zalsato-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "Walk.xnb"))))
            {
                // Header: the reader's type name, the animation name, a float of 1, then the 2 s
                // duration, each string and time preceded by its type name.
                writer.Write(typeof(AnimationReader).FullName);
                writer.Write("System.String");
                writer.Write("Walk");
                writer.Write(1f);
                writer.Write("System.TimeSpan");
                writer.Write(TimeSpan.FromSeconds(2).Ticks);
                foreach (string bone in new[] { "Root", "Arm" })
                {
                    writer.Write("System.String");
                    writer.Write(bone);
                    writer.Write(bone == "Root" ? 1 : 0);
                }
                // Three keyframes at 0, 1 and 2 s; each holds its index, its time, a bone count of
                // 2, and per bone a name and 16 floats from M11 to M44.
                writer.Write(3);
                for (int frame = 0; frame < 3; frame++)
                {
                    writer.Write(frame);
                    writer.Write("System.TimeSpan");
                    writer.Write(TimeSpan.FromSeconds(frame).Ticks);
                    writer.Write(2);
                    foreach (string bone in new[] { "Root", "Arm" })
                    {
                        writer.Write("System.String");
                        writer.Write(bone);
                        // Root is moved to x = frame, so keyframe k puts it at (k, 0, 0).
                        Matrix m = bone == "Root" ? Matrix.CreateTranslation(new Vector3(frame, 0, 0)) : Matrix.Identity;
                        foreach (float value in new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                            m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 })
                            writer.Write(value);
                    }
                }
            }
            return folder;
        }

        [Fact]
        public void Z8_LoadedAnimationPlaysOntoTheModelBones()
        {
            string folder = WriteAnimation();
            var root = new ModelBone("Root", 0, Matrix.Identity, null);
            // Arm is a child of Root with its own offset of one unit up.
            var model = new Model(new[] { root, new ModelBone("Arm", 1, Matrix.CreateTranslation(Vector3.Up), root) }, new ModelMesh[0]);
            Animator loop = null, once = null, clamp = null, blend = null, reverse = null;
            try
            {
                // Nine frames of 0.25 s: 2.25 s of play.
                Run(9, TimeSpan.FromSeconds(0.25), game =>
                {
                    game.Content.RootDirectory = folder;
                    Animation animation = game.Content.Load<Animation>("Walk");
                    var component = new AnimationComponent(game);
                    loop = new Animator(model, animation);
                    once = new Animator(model, animation) { Cycle = AnimationCycle.Once };
                    clamp = new Animator(model, animation) { Cycle = AnimationCycle.Clamp, Speed = -1, Frame = 2 };
                    blend = new Animator(model, animation) { Speed = 0.5f, Interpolate = true };
                    reverse = new Animator(model, animation) { Speed = -0.5f, Interpolate = true, Frame = 2 };
                    // Five animators share one animation and differ only in cycle, speed, start
                    // frame and interpolation.
                    component.Animators.AddRange(new[] { loop, once, clamp, blend, reverse });
                    game.Components.Add(component);
                }, (game, frame) => { });
            }
            finally
            {
                // Deleted in finally, so the folder is removed even when the run fails.
                Directory.Delete(folder, true);
            }

            // The arm's absolute transform: the root's channel, then the arm's own offset.
            Assert.Equal(0, loop.Frame);
            // Looping 2.25 s over a 2 s animation lands back on keyframe 0; Root adds nothing,
            // which leaves the arm's offset (0, 1, 0).
            Assert.Equal(new Vector3(0, 1, 0), loop.Transforms[1].Translation);
            Assert.Equal(2, once.Frame);
            // Played once, it stops on the last keyframe, 2, and its speed drops to 0.
            Assert.Equal(0f, once.Speed);
            Assert.Equal(new Vector3(2, 1, 0), once.Transforms[1].Translation);
            // At speed −1 from keyframe 2, it reaches 0 and is held there, and its speed is kept.
            Assert.Equal(0, clamp.Frame);
            Assert.Equal(-1f, clamp.Speed);
            // Half speed plays 2.25 × 0.5 = 1.125 s, and interpolation puts Root at x = 1.125.
            Near(new Vector3(1.125f, 1, 0), blend.Transforms[1].Translation);
            // Starting at 2 s and playing backward at half speed gives 2 − 1.125 = 0.875.
            Near(new Vector3(0.875f, 1, 0), reverse.Transforms[1].Translation);
        }

        [Fact]
        public void Z9_ShadowMapIsRenderedForEachSplitThenApplied()
        {
            Run(1, Frame60, game =>
            {
                var viewpoint = new ViewpointComponent(game);
                viewpoint.Cameras.Add(new StaticCamera(game, "Camera"));
                game.Components.Add(viewpoint);
            }, (game, frame) =>
            {
                Camera camera = game.GetService<IViewpointService>().ActiveCamera;
                // The effect is bound to the active camera, whose view and projection it uses for
                // both the splits and the apply pass.
                var effect = new PssmEffect(game.GraphicsDevice, game.Content.Load<Effect>("Effects/Pssm")) { Camera = camera };
                effect.EnableDefaultLighting();
                // The camera at the origin looks down -Z; the scene reaches 100 units ahead.
                effect.BeginPssm(new BoundingBox(new Vector3(-10, -10, -100), new Vector3(10, 10, -1)));
                // The far distance sits 100 units past the near plane, matching the scene's depth.
                float near = camera.NearPlaneDistance, far = near + 100;
                var corners = new Vector3[8];
                for (int i = 0; i < 3; i++)
                {
                    // Each of the three splits renders into its own 1024-wide render target under
                    // the CreateShadow technique.
                    effect.BeginCreateShadow(i);
                    var target = (RenderTarget2D)game.GraphicsDevice.GetRenderTarget(0);
                    Assert.Equal(1024, target.Width);
                    Assert.Same(effect.Techniques["CreateShadow"], effect.CurrentTechnique);

                    // Each split mixes the logarithmic and the linear scheme half and half, and the
                    // light's projection is cropped to that split's frustum.
                    float[] split = new float[2];
                    for (int j = 0; j < 2; j++)
                    {
                        // Split i spans the fractions i/3 to (i+1)/3; for i = 0 and j = 0, both
                        // schemes give exactly the near distance.
                        float fraction = (i + j) / 3f;
                        split[j] = 0.5f * near * (float)Math.Pow(far / near, fraction) + 0.5f * (near + (far - near) * fraction);
                    }
                    new BoundingFrustum(camera.View * Matrix.CreatePerspectiveFieldOfView(
                        camera.FieldOfView, camera.Viewport.AspectRatio, split[0], split[1])).GetCorners(corners);
                    // Projecting the split frustum's eight corners through the light's view and
                    // projection must fill −1 to 1 in X and Y exactly, which shows the crop fits
                    // that split.
                    Matrix light = effect.Parameters["View"].GetValueMatrix() * effect.Parameters["Projection"].GetValueMatrix();
                    float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
                    foreach (Vector3 corner in corners)
                    {
                        Vector4 p = Vector4.Transform(new Vector4(corner, 1), light);
                        minX = Math.Min(minX, p.X / p.W);
                        maxX = Math.Max(maxX, p.X / p.W);
                        minY = Math.Min(minY, p.Y / p.W);
                        maxY = Math.Max(maxY, p.Y / p.W);
                    }
                    Assert.Equal(-1f, minX, 3);
                    Assert.Equal(1f, maxX, 3);
                    Assert.Equal(-1f, minY, 3);
                    Assert.Equal(1f, maxY, 3);

                    // Ending the split restores the default render target and hands the rendered
                    // map to that split's ShadowMapTexture parameter.
                    effect.EndCreateShadow(i);
                    Assert.Null(game.GraphicsDevice.GetRenderTarget(0));
                    Assert.Same(target.GetTexture(), effect.Parameters["ShadowMapTexture" + i].GetValueTexture2D());
                }

                // The apply pass switches back to the camera's own view and projection.
                effect.BeginApplyShadow();
                Assert.Same(effect.Techniques["ApplyShadow"], effect.CurrentTechnique);
                Assert.Equal(camera.View, effect.Parameters["View"].GetValueMatrix());
                Assert.Equal(camera.Projection, effect.Parameters["Projection"].GetValueMatrix());

                // A clone, whose source already holds the shadow map size, scales its splits the same way.
                var clone = (PssmEffect)effect.Clone(game.GraphicsDevice);
                clone.EnableDefaultLighting();
                clone.BeginPssm(new BoundingBox(new Vector3(-10, -10, -100), new Vector3(10, 10, -1)));
                clone.BeginCreateShadow(0);
                clone.EndCreateShadow(0);
                clone.BeginApplyShadow();
                // The first split's matrix must match between the effect and its clone.
                Assert.Equal(effect.Parameters["SplitViewProjections"].GetValueMatrixArray(1),
                    clone.Parameters["SplitViewProjections"].GetValueMatrixArray(1));
            });
        }
    }
}
