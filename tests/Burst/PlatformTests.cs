/*
 * Runs the engine's game class through real frames and checks keyboard and pad input, cues and
 * music, the Guide, the storage prompt, gamma, resolution and reset. Each test gives Run a
 * per-frame step, which drives a TStepGame until the step returns true or 200 frames pass, and
 * then disposes the game. Values are captured into locals during the frames and asserted only
 * after the run ends. The network test is different: it drives two managers by calling Update by
 * hand, without a game loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Burst;
using Burst.Audio;
using Burst.Game;
using Burst.Network;
using Burst.Scene;
using Burst.System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Xunit;

namespace Tests.Burst
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, so these never overlap the
    /// rendering tests that share this collection.
    /// </summary>
    [Collection("Burst game")]
    public class PlatformTests
    {
        // The program's game; each frame the step sees the frame number and ends the run by returning true.
        private class TStepGame : TGame
        {
            /// <summary>
            /// Called once per Update with the frame number; returning true ends the run.
            /// </summary>
            private Func<int, bool> mStep;
            private int mFrame;

            public TStepGame(Func<int, bool> step)
            {
                mStep = step;
            }

            protected override void Update(GameTime gameTime)
            {
                base.Update(gameTime);
                // The counter is incremented before the call, so the first frame the step sees is
                // 1. The 200-frame cap stops any run whose step never returns true.
                if (mStep(++mFrame) || mFrame > 200)
                {
                    Exit();
                }
            }
        }

        private static void Run(Func<TGame, int, bool> step)
        {
            TGame game = null;
            // The lambda reads game only when it runs, by which time the assignment has finished,
            // so the step receives the game itself.
            game = new TStepGame(frame => step(game, frame));
            using (game)
            {
                game.Run();
            }
        }

        [Fact]
        public void B3_TypedKeyIsPressedHeldThenReleasedAndNoPadButtonIs()
        {
            // Console input is replaced for the test and restored in the finally block, so later
            // code reads the real input again.
            TextReader input = Console.In;
            List<string> seen = new List<string>();
            bool padSeen = true;
            try
            {
                Run((game, frame) =>
                {
                    TInputManager inputManager = game.InputManager;
                    if (frame == 1)
                    {
                        // The character 'a' is fed in on frame 1, and the assertions expect the
                        // input manager to report it as key A.
                        Console.SetIn(new StringReader("a"));
                    }
                    // A press counts only on the frame the key went down while it is still down.
                    // After that, any frame with neither press nor release adds "none", which the
                    // final assert rejects, so the release must come on the very next frame.
                    if (inputManager.HasKeyPressed(Keys.A) && inputManager.CurrentKeyboardState.IsKeyDown(Keys.A))
                    {
                        seen.Add("pressed");
                    }
                    else if (inputManager.HasKeyRelease(Keys.A))
                    {
                        seen.Add("released");
                    }
                    else if (seen.Count == 1)
                    {
                        seen.Add("none");
                    }
                    // Overwritten every frame, so the assert sees the last frame's value: no pad
                    // connected, and button A never pressed, down or released.
                    padSeen = inputManager.HasButtonPressedForAll(Buttons.A) || inputManager.IsButtonDownForAll(Buttons.A)
                        || inputManager.HasButtonReleased(PlayerIndex.Two, Buttons.A) || inputManager.GetConnectedGamePadCount() != 0;
                    // Two recorded entries end the run.
                    return seen.Count == 2;
                });
            }
            finally
            {
                Console.SetIn(input);
            }

            Assert.Equal(new[] { "pressed", "released" }, seen);
            Assert.False(padSeen);
        }

        [Fact]
        public void B13_CuesFollowTheCameraListenerAndMusicPlaysAsEnabled()
        {
            // Loads the audio engine, wave bank and sound bank from Content/ before any cue can
            // play.
            TAudioManager.Init("Content/", "Audio.xgs", "Wave Bank.xwb", "Sound Bank.xsb");
            AudioEmitter emitter = new AudioEmitter();
            TCue3D stopped = null;
            TCue3D positioned = null;
            TCue3D reused = null;
            AudioEmitter playingEmitter = null;
            Vector3 listenerPosition = Vector3.Zero;
            Vector3 listenerForward = Vector3.Zero;
            List<MediaState> music = new List<MediaState>();
            Run((game, frame) =>
            {
                if (frame == 1)
                {
                    // The camera sits at (10,0,0) facing the origin, so one frame later the
                    // listener should have that position and a forward of (−1,0,0).
                    game.ActiveCamera.Position = new Vector3(10, 0, 0);
                    game.ActiveCamera.LookAt(Vector3.Zero, Vector3.Up);
                    TAudioManager.PlayCue2D("Click");
                    stopped = TAudioManager.PlayCue3D("Shot", emitter);
                    positioned = TAudioManager.PlayCue3D("Hit", new Vector3(1, 2, 3));
                    // 1.5 is above the allowed range, and the assert expects the volume to read 1.
                    TAudioManager.SetSoundVolume(1.5f);

                    // The music state is sampled after each call: playing, then stopped while
                    // music is disabled, playing again once enabled, and stopped by StopMusic. The
                    // volume of 2 is expected to end up at 1.
                    game.PlayMusic("Music/Theme");
                    music.Add(MediaPlayer.State);
                    game.IsMusicEnabled = false;
                    game.PlayMusic();
                    music.Add(MediaPlayer.State);
                    game.IsMusicEnabled = true;
                    game.SetMusicVolume(2);
                    game.PlayMusic();
                    music.Add(MediaPlayer.State);
                    game.StopMusic();
                    music.Add(MediaPlayer.State);
                }
                else if (frame == 2)
                {
                    listenerPosition = TAudioManager.AudioListener.Position;
                    listenerForward = TAudioManager.AudioListener.Forward;
                    // A cue started with a given emitter must keep that same emitter object.
                    playingEmitter = stopped.Emitter;
                    // Stopping immediately lets the manager dispose the cue and return its holder
                    // to the pool.
                    stopped.Cue.Stop(AudioStopOptions.Immediate);
                }
                else
                {
                    // From frame 3 on, a new cue is requested, and the run ends once one comes
                    // back.
                    reused = TAudioManager.CreateCue3D("Shot");
                }
                return reused != null;
            });

            Assert.Equal(new Vector3(10, 0, 0), listenerPosition);
            Assert.True((listenerForward - new Vector3(-1, 0, 0)).Length() < 1e-5f);
            Assert.Equal(1f, TAudioManager.Volume);
            Assert.Same(emitter, playingEmitter);
            Assert.Equal(new Vector3(1, 2, 3), positioned.Emitter.Position);
            Assert.True(positioned.Cue.IsPlaying);
            // The stopped cue was disposed and its holder went back to the pool for the next cue.
            Assert.Same(stopped, reused);
            Assert.False(reused.Cue.IsDisposed);
            Assert.Equal(new[] { MediaState.Playing, MediaState.Stopped, MediaState.Playing, MediaState.Stopped }, music);
            Assert.Equal(1f, MediaPlayer.Volume);
        }

        private static string[] Messages(TMessageLogger logger)
        {
            // Index 0 is the newest message, so reversing the range gives the log oldest first, in
            // the order the messages were added.
            return Enumerable.Range(0, logger.MessageCount).Select(logger.GetMessage).Reverse().ToArray();
        }

        private static TNetworkManager CreateManager(List<string> received)
        {
            TNetworkManager manager = new TNetworkManager();
            // Once a session exists, its first local gamer becomes the one that sends.
            manager.SessionCreatedEvent = () => manager.LocalNetworkGamer = manager.Session.LocalGamers[0];
            manager.OutcomingPacketEvent = () =>
            {
                // Each outgoing packet is the int 7 followed by "Hello". Receivers record "7
                // Hello": the int arrives as the packet type, and the reader is left positioned at
                // the string.
                manager.PacketWriter.Write(7);
                manager.PacketWriter.Write("Hello");
                manager.LocalNetworkGamer.SendData(manager.PacketWriter, SendDataOptions.ReliableInOrder);
            };
            manager.IncomingPacketEvent = (type, sender, reader) => received.Add(type + " " + reader.ReadString());
            return manager;
        }

        [Fact]
        public void B14_JoinedGamersExchangePacketsAndLogLeavingAndSessionEnd()
        {
            List<string> hostReceived = new List<string>();
            List<string> clientReceived = new List<string>();
            TNetworkManager host = CreateManager(hostReceived);
            TNetworkManager client = CreateManager(clientReceived);

            // Each step takes effect only after an Update. The host's session opens, the client
            // finds it and joins the last session found, and then each side sends one packet to
            // the other.
            host.HostGame(NetworkSessionType.SystemLink);
            host.Update();
            client.FindGame(NetworkSessionType.SystemLink);
            client.Update();
            client.JoinGame(client.AvailableSessionCount - 1);
            client.Update();
            host.Update();
            client.Update();

            Assert.Equal(new[] { "7 Hello" }, clientReceived);
            Assert.Equal(new[] { "7 Hello" }, hostReceived);

            // Without host migration the host's leaving ends the session for the client.
            host.Session.AllowHostMigration = false;
            // With host migration off, the host leaving ends the session. The client's Update
            // picks this up, and joining an invited game when no invitation was accepted only
            // writes a log line.
            host.LeaveGame();
            client.Update();
            client.JoinInvitedGame(1);

            Assert.Null(host.Session);
            Assert.Null(client.Session);
            // Both logs list the joins with gamer index 0 and 1. The client's log also records the
            // leaver with index −1, the end reason, and the failed invite.
            Assert.Equal(new[] { "Player1 with index 0 joined game.", "Player1 with index 1 joined game.", "Leaving Game." },
                Messages(host.MessageLogger));
            Assert.Equal(new[] { "Player1 with index 0 joined game.", "Player1 with index 1 joined game.",
                "Player1 with index -1 left game.", "Session ended with reason:  HostEndedSession",
                "No game invitation has been accepted." }, Messages(client.MessageLogger));
            host.Dispose();
            client.Dispose();
        }

        [Fact]
        public void B15_PurchaseOpensTheGuideAndGammaResolutionAndResetApply()
        {
            bool visibleBefore = true;
            bool visibleAfterPurchase = false;
            bool promptPending = true;
            TSceneManager first = null;
            TSceneManager afterReset = null;
            TGame game = null;
            // The game is built by hand here so that SetResolution can be called before Run.
            game = new TStepGame(frame =>
            {
                // Frame 1 prompted for the storage device, with the Guide still closed.
                if (frame == 2)
                {
                    visibleBefore = Guide.IsVisible;
                    // Purchase opens the Guide. A storage prompt requested while the Guide is open
                    // stays pending until a frame when the Guide is closed, and the reflection
                    // read below shows it cleared by frame 3.
                    game.Purchase(PlayerIndex.One);
                    visibleAfterPurchase = Guide.IsVisible;
                    game.StorageDeviceManager.PromptForDevice();
                    // Gamma 2 is expected to place 16384 at entry 128 of the red ramp.
                    game.SetGamma(2);
                    first = game.SceneManager;
                    // Reset replaces the scene manager. It is read again every frame, so
                    // afterReset holds the manager that exists after the reset.
                    game.Reset();
                }
                // The Guide closed again, so this frame showed the prompt.
                promptPending = (bool)typeof(StorageDeviceManager).GetField("mIsPromptPending",
                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.StorageDeviceManager);
                afterReset = game.SceneManager;
                return frame == 3;
            });
            using (game)
            {
                // Set before Run, the 640 by 480 size must reach the back buffer, the viewport,
                // and the camera of the scene manager that Reset creates.
                game.SetResolution(640, 480);
                game.Run();

                Assert.Equal(640, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(480, game.Viewport.Height);
                Assert.Equal((short)16384, game.GraphicsDevice.GetGammaRamp().GetRed()[128]);
            }

            Assert.False(visibleBefore);
            Assert.True(visibleAfterPurchase);
            Assert.False(promptPending);
            Assert.NotSame(first, afterReset);
            Assert.Equal(480, afterReset.Camera.Viewport.Height);
        }
    }
}
