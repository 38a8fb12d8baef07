/*
 * Runs the program's game for a few frames per test, then checks what those frames leave behind.
 * The checks cover the start state holding its world still until a line arrives on standard input,
 * and a state switch fading out and then in. They also cover which entities and lights the camera
 * keeps, and how node transforms, bounds and a chase camera follow their ancestors. Each test
 * builds a TTestGame whose step callback runs after every base Update to change the scene or
 * record state, and it asserts once Run returns. With fast frames, every Update gets a fixed 0.125
 * s, so fade frame counts do not depend on how fast the machine runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Burst;
using Burst.Game;
using Burst.Physics;
using Burst.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.Burst
{
    // TBaseGame keeps its device and content in static fields and the keyboard is the process's
    // standard input, so the tests that run a game share one collection and never run at once.
    [Collection("Burst game")]
    public class BurstCoreTests
    {
        // The program's game; each frame the step sees the frame number and ends the run by returning true.
        private class TTestGame : TGame
        {
            /// <summary>
            /// This is the elapsed time handed to each frame when fast frames are on. It is why
            /// B2's 0.5 s fades take exactly four frames.
            /// </summary>
            private static readonly TimeSpan Step = TimeSpan.FromSeconds(0.125);
            private Func<int, bool> mStep;
            private int mFrame;

            public TTestGame(bool fastFrames, Func<int, bool> step)
            {
                mStep = step;
                // Fast frames turn the fixed time step off. Update then replaces the variable real
                // elapsed time with Step, keeping the frame count for a given span of game time
                // the same on every run.
                IsFixedTimeStep = !fastFrames;
            }

            protected override void Update(GameTime gameTime)
            {
                if (!IsFixedTimeStep)
                {
                    // The total game time is kept from the real frame, and only the elapsed parts
                    // are replaced by Step.
                    gameTime = new GameTime(TimeSpan.Zero, Step, gameTime.TotalGameTime, Step);
                }
                base.Update(gameTime);
                // The frame number is incremented before the call, so the first step sees 1, and
                // it runs after base.Update has handled that frame. The 200-frame cap stops a run
                // whose step never returns true.
                if (mStep(++mFrame) || mFrame > 200)
                {
                    Exit();
                }
            }
        }

        private class TLogState : TStartState
        {
            /// <summary>
            /// Shared with the step callback in B2, so "enter" lands in the same list as the
            /// per-frame labels and shows where in the fade the switch happens.
            /// </summary>
            public List<string> Log = new List<string>();

            public override void OnEnter(TGameStateManager gameStateManager)
            {
                base.OnEnter(gameStateManager);
                Log.Add("enter");
            }
        }

        [Fact]
        public void B1_StartStateEntersAndStartsOnEnterThenRunsItsWorld()
        {
            // Standard input is replaced at frame 10, so the real reader is saved here and put
            // back in the finally block.
            TextReader input = Console.In;
            // These start at values the asserts reject, so the test fails if frame 10 is never
            // reached.
            bool startedBeforeEnter = true;
            TBody body = null;
            float heightBeforeEnter = 1;
            int startedFrames = 0;
            TGame game = null;
            game = new TTestGame(false, frame =>
            {
                if (frame == 1)
                {
                    // The body is placed at the origin after the first update, with no shape, so
                    // only gravity can move it.
                    body = new TBody(Vector3.Zero, Matrix.Identity, 1f);
                    ((TGameWorld)game.WorldManager).PhysicsWorld.AddDynamicBody(body);
                }
                if (frame == 10)
                {
                    startedBeforeEnter = game.GameStateManager.ActiveGameState.IsGameStarted;
                    heightBeforeEnter = body.Position.Y;
                    // A newline on standard input serves as the key press the start state waits
                    // for.
                    Console.SetIn(new StringReader("\n"));
                }
                if (game.GameStateManager.ActiveGameState.IsGameStarted)
                {
                    startedFrames++;
                }
                // The run ends on the second frame that sees the game started, giving the world at
                // least one step after the start.
                return startedFrames == 2;
            });
            try
            {
                game.Run();
            }
            finally
            {
                // This restores the real input even if Run throws, so later tests and the console
                // are not left reading the StringReader.
                Console.SetIn(input);
            }

            Assert.IsType<TStartState>(game.GameStateManager.ActiveGameState);
            Assert.False(startedBeforeEnter);
            Assert.True(game.GameStateManager.ActiveGameState.IsGameStarted);
            // The world stood still until the start, then one 0.125 s step of gravity moved the body down.
            Assert.Equal(0f, heightBeforeEnter);
            Assert.True(body.Position.Y < 0f);
        }

        [Fact]
        public void B2_SetActiveGameStateFadesOutThenEntersAndFadesIn()
        {
            TLogState next = new TLogState();
            TGameState first = null;
            TGame game = null;
            game = new TTestGame(true, frame =>
            {
                TGameState active = game.GameStateManager.ActiveGameState;
                if (frame == 1)
                {
                    first = active;
                    // The switch is requested after the first update, so the fade out begins with
                    // the second frame's update.
                    game.GameStateManager.SetActiveGameState(next);
                }
                // Each frame gets one label: "first", "out" or "exited" while the first state is
                // still active, then "in" or "next" once the new state is. OnEnter adds "enter"
                // between the fifth and sixth steps.
                next.Log.Add(active == first ? (first.IsGameExiting ? "out" : first.IsGameExited ? "exited" : "first")
                    : (next.IsGameEntering ? "in" : "next"));
                return frame == 12;
            });
            game.Run();

            // 0.5 s fades at 0.125 s a frame: four frames out, the switch, then four frames in.
            Assert.Equal(new[] { "out", "out", "out", "out", "exited", "enter", "in", "in", "in", "in", "next" },
                next.Log.GetRange(0, 11));
            Assert.Same(next, game.GameStateManager.ActiveGameState);
        }

        [Fact]
        public void B4_SceneGraphDrawsTheNodeInFrontOfTheCameraOnly()
        {
            TSceneManager sceneManager = null;
            TSceneNode front = new TSceneNode("front");
            TSceneNode behind = new TSceneNode("behind");
            TSceneNode mast = new TSceneNode("mast");
            TSceneNode flag = new TSceneNode("flag");
            TEntity frontEntity = new TEntity("front");
            TEntity behindEntity = new TEntity("behind");
            front.AddEntity(frontEntity);
            behind.AddEntity(behindEntity);
            TPointLightNode light = new TPointLightNode("light", Color.White, 10);
            front.AddChild(mast);
            mast.AddChild(flag);
            behind.AddChild(light);
            // The mast is one unit above front and the flag one unit above the mast. Once front
            // moves to (3, 0, -10), the flag's world position is (3, 2, -10).
            mast.Position = new Vector3(0, 1, 0);
            flag.Position = new Vector3(0, 1, 0);

            // The default camera stands at z = 5 and looks down -Z; the front node moves after the first frame.
            TGame game = null;
            game = new TTestGame(true, frame =>
            {
                if (frame == 1)
                {
                    sceneManager = game.SceneManager;
                    sceneManager.RootNode.AddChild(front);
                    sceneManager.RootNode.AddChild(behind);
                    front.Position = new Vector3(0, 0, -10);
                    // front sits 15 units ahead of the camera and behind sits 15 units behind it,
                    // so only front's entity should be kept for rendering.
                    behind.Position = new Vector3(0, 0, 20);
                }
                else
                {
                    // This moves front again on frames 2 and 3, so the flag's transform must
                    // follow an ancestor that moved after it was first computed.
                    front.Position = new Vector3(3, 0, -10);
                }
                return frame == 3;
            });
            game.Run();

            Assert.Equal(new[] { frontEntity }, sceneManager.Camera.EntitiesToRender);
            Assert.Equal(new[] { light }, sceneManager.Camera.ActivePointLights);
            Assert.Equal(new Vector3(3, 2, -10), flag.WorldTransform.Translation);
        }

        private class TBoxEntity : TEntity
        {
            public TBoxEntity(BoundingBox box)
            {
                // The protected bounds are set directly, giving the entity a known box from -1 to
                // 1 with no model loaded.
                mAABB = box;
                mBoundingSphere = BoundingSphere.CreateFromBoundingBox(box);
            }
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Transforms built in different orders differ by rounding, so vectors are compared
            // within a distance of 1e-3.
            Assert.True((expected - actual).Length() < 1e-3f, string.Format("expected {0}, got {1}", expected, actual));
        }

        [Fact]
        public void B4_GrandchildTakesItsAncestorsRotationAndScaleAndTheChaseCameraFacesItsNode()
        {
            TSceneNode ship = new TSceneNode("ship");
            TSceneNode deck = new TSceneNode("deck");
            TSceneNode mast = new TSceneNode("mast");
            ship.AddChild(deck);
            deck.AddChild(mast);
            deck.Position = new Vector3(1, 0, 0);
            deck.Rotation = Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);
            deck.SetScale(2);
            mast.Position = new Vector3(0, 0, 1);
            BoundingBox box = new BoundingBox(-Vector3.One, Vector3.One);
            mast.AddEntity(new TBoxEntity(box));
            mast.AddEntity(new TBoxEntity(box));
            TChaseCamera chase = new TChaseCamera(ship);

            // The ship turns 45 degrees after the first frame and moves after the second, once the mast was drawn.
            TGame game = null;
            game = new TTestGame(true, frame =>
            {
                if (frame == 1)
                {
                    game.SceneManager.RootNode.AddChild(ship);
                    game.SetCamera1(chase);
                    ship.Rotation = Matrix.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver4);
                }
                else if (frame == 2)
                {
                    // Reading the transform here computes it before the ship moves, so the final
                    // check proves a cached transform is refreshed when an ancestor changes.
                    _ = mast.WorldTransform;
                    ship.Position = new Vector3(0, 0, -10);
                }
                return frame == 3;
            });
            game.Run();

            // XNA multiplies row vectors, so the leftmost matrix applies first. For the point (1,
            // 2, 3): the mast offset gives (1, 2, 4), scale 2 gives (2, 4, 8), and the deck's 90
            // degree turn about Y gives (8, 4, -2). The deck offset then gives (9, 4, -2). The
            // ship's 45 degree turn gives about (4.95, 4, -7.78), and its move to z = -10 gives
            // about (4.95, 4, -17.78).
            Matrix world = Matrix.CreateTranslation(mast.Position)
                * Matrix.CreateScale(2) * deck.Rotation * Matrix.CreateTranslation(deck.Position)
                * ship.Rotation * Matrix.CreateTranslation(ship.Position);
            Vector3 point = new Vector3(1, 2, 3);
            Near(Vector3.Transform(point, world), Vector3.Transform(point, mast.WorldTransform));
            Vector3[] corners = new Vector3[8];
            box.GetCorners(corners);
            // A rotated box's axis-aligned bounds are the min and max of its eight transformed
            // corners, which TransformedAABB must match.
            Vector3.Transform(corners, ref world, corners);
            Vector3 min = corners[0], max = corners[0];
            foreach (Vector3 corner in corners)
            {
                min = Vector3.Min(min, corner);
                max = Vector3.Max(max, corner);
            }
            Near(min, mast.TransformedAABB.Min);
            Near(max, mast.TransformedAABB.Max);
            // Two unit boxes at the node's centre: a radius of sqrt(3), times the unit scale's length.
            Assert.Equal(3f, mast.BoundingSphereVolume.Radius, 3);
            // The chase camera's rotation must face along the line from its position to the point
            // it looks at.
            Near(Vector3.Normalize(chase.LookAtPosition - chase.Position), Matrix.CreateFromQuaternion(chase.Rotation).Forward);
        }
    }
}
