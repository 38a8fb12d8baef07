/*
 * Each test runs a hosted game for a fixed number of frames: a setup callback builds components
 * before the run, and a step callback checks them on each frame, numbered from 1. The private Run
 * adds a ScreenSpaceService and an AudioComponent ahead of each test's own setup. StepScreen
 * records each transition hook GameStateComponent calls, and how often it updates;
 * CountingComponent counts updates of a component owned by a screen. Together they check four
 * things: services scoped to the active screen, the order of a screen change, key edges read from
 * standard input, and control layout with text written to standard output.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Zalsato.Xna.Framework;
using Zalsato.Xna.Framework.Audio;
using Zalsato.Xna.Framework.GameState;
using Zalsato.Xna.Framework.Input;
using Zalsato.Xna.Framework.UI;

namespace Tests.Zalsato
{
    // The keyboard is the process's standard input and drawn text goes to its standard output, so
    // these tests share the collection of the other tests that run a game.
    [Collection("Burst game")]
    public class ZalsatoJobTests
    {
        // The host with the services a GameScreen asks for.
        private static void Run(int frames, Action<HostGame> setup, Action<HostGame, int> step)
        {
            HostGame.Run(frames, null, game =>
            {
                // The object is not kept here, yet Z5 gets an IScreenSpaceService from the game,
                // so constructing it is enough to register it.
                new ScreenSpaceService(game);
                game.Components.Add(new AudioComponent(game));
                // The test's setup runs after these two, so it can rely on both services being
                // present.
                setup(game);
            }, step);
        }

        /// <summary>
        /// Has no members and is used only as the key for service registration in Z1; ScoreService
        /// instances are then told apart by identity.
        /// </summary>
        private interface IScoreService
        {
        }

        private class ScoreService : IScoreService
        {
        }

        private class StepScreen : GameScreen
        {
            public GameScreen Next;
            public GameScreen EnteredFrom;
            public bool Exited;
            public int Updates;

            public StepScreen(Game game, string name) : base(game, name)
            {
            }

            /// <summary>
            /// Hands out the queued screen once and clears it, so a later call does not change
            /// screens again; with nothing queued, newScreen is set to null.
            /// </summary>
            public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
            {
                newScreen = this.Next;
                this.Next = null;
                return true;
            }

            public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
            {
                this.EnteredFrom = previousScreen;
            }

            public override void Exit(GameTime gameTime)
            {
                this.Exited = true;
            }

            public override void Update(GameTime gameTime)
            {
                this.Updates++;
                // Calling the base keeps the screen's own components updating, which Z2 counts
                // through CountingComponent.
                base.Update(gameTime);
            }
        }

        private class CountingComponent : GameComponent
        {
            public int Updates;

            public CountingComponent(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                this.Updates++;
            }
        }

        [Fact]
        public void Z1_ServicesAreScopedToTheActiveScreenOrPromoted()
        {
            StepScreen screen = null;
            Run(1, game =>
            {
                var gameState = new GameStateComponent(game);
                screen = new StepScreen(game, "Main");
                gameState.Screens.Add(screen);
                game.Components.Add(gameState);
            }, (game, frame) =>
            {
                // A plain AddService lands in the active screen's container, not in the game's,
                // yet game.GetService still finds it through that screen.
                var scoped = new ScoreService();
                game.AddService<IScoreService>(scoped);
                Assert.Same(scoped, screen.Services.GetService(typeof(IScoreService)));
                Assert.Null(game.Services.GetService(typeof(IScoreService)));
                Assert.Same(scoped, game.GetService<IScoreService>());
                // The scoped instance already counts as present, so promoting a second one under
                // the same type fails, and the message names the type.
                var exists = Assert.Throws<GameServiceAlreadyExistsException>(() => game.AddService<IScoreService>(new ScoreService(), true));
                Assert.Contains(typeof(IScoreService).FullName, exists.Message);
                // The screen's container falls back on the game's services.
                Assert.Same(game.GetService<IInputService>(), screen.Services.GetService(typeof(IInputService)));

                // Removing the scoped instance leaves no registration at all, so the next lookup
                // throws rather than returning null.
                game.RemoveService<IScoreService>();
                var missing = Assert.Throws<GameServiceNotFoundException>(() => game.GetService<IScoreService>());
                Assert.Contains(typeof(IScoreService).FullName, missing.Message);
                var promoted = new ScoreService();
                // The true flag registers straight into the game's own container.
                game.AddService<IScoreService>(promoted, true);
                Assert.Same(promoted, game.Services.GetService(typeof(IScoreService)));

                // A value that does not implement the service type is refused, and the message
                // names both types.
                var error = Assert.Throws<ArgumentException>(() => screen.Services.AddService(typeof(IScoreService), "text"));
                Assert.Contains(typeof(string).FullName, error.Message);
                Assert.Contains(typeof(IScoreService).FullName, error.Message);
            });
        }

        [Fact]
        public void Z2_ScreenTransitionExitsEntersAndKeepsThePreviousScreenRunning()
        {
            GameStateComponent gameState = null;
            StepScreen title = null, play = null;
            CountingComponent playPart = null;
            Texture2D titleArt = null;
            Run(3, game =>
            {
                gameState = new GameStateComponent(game);
                title = new StepScreen(game, "Title");
                play = new StepScreen(game, "Play");
                playPart = new CountingComponent(game);
                play.Components.Add(playPart);
                gameState.Screens.Add(title);
                gameState.Screens.Add(play);
                game.Components.Add(gameState);
            }, (game, frame) =>
            {
                if (frame == 1)
                {
                    // Queues the change on frame 1, so play is entered from title and title is
                    // exited during the run.
                    title.Next = play;
                    // Loaded through title's own content manager, so it is tied to that screen's
                    // lifetime.
                    titleArt = title.Content.Load<Texture2D>("Title");
                }
            });

            Assert.Same(play, gameState.CurrentScreen);
            Assert.Same(title, gameState.PreviousScreen);
            Assert.True(title.Exited);
            Assert.Same(title, play.EnteredFrom);
            // Title: frame 1 as current, frame 3 as previous; play and its component: frames 2 and 3.
            Assert.Equal(2, title.Updates);
            Assert.Equal(2, play.Updates);
            Assert.Equal(2, playPart.Updates);
            // The game's end disposes the screens, and with them what they loaded.
            Assert.True(titleArt.IsDisposed);
        }

        [Fact]
        public void Z3_KeyIsPressedOnceThenReleased()
        {
            TextReader input = Console.In;
            int pressedFrame = 0, releasedFrame = 0, downFrames = 0;
            try
            {
                // One typed character puts A down for a single frame; 30 frames leave room for the
                // press and release to be seen.
                Console.SetIn(new StringReader("a"));
                Run(30, game => { }, (game, frame) =>
                {
                    var inputService = game.GetService<IInputService>();
                    if (inputService.IsKeyDown(Keys.A))
                        downFrames++;
                    if (inputService.IsKeyPressed(Keys.A))
                        pressedFrame = frame;
                    if (inputService.IsKeyReleased(Keys.A))
                        releasedFrame = frame;
                    Assert.False(inputService.IsGamePadConnected(0));
                    Assert.False(inputService.IsGamePadButtonPressed(0, Buttons.A));
                });
            }
            finally
            {
                // Restored in finally so other tests in the collection read the real input, even
                // after a failed assertion.
                Console.SetIn(input);
            }

            // The press edge must fall on some frame, and the release edge on the very next one.
            Assert.NotEqual(0, pressedFrame);
            Assert.Equal(pressedFrame + 1, releasedFrame);
            Assert.Equal(1, downFrames);
        }

        [Fact]
        public void Z5_DockedAndAnchoredControlsFollowTheirParentAndTextIsDrawn()
        {
            TextWriter output = Console.Out;
            var drawn = new StringWriter();
            Control panel = null, docked = null, anchored = null, stretched = null;
            // The private field is read to check that changing the text reuses the existing render
            // target instead of making a new one.
            var renderTarget = typeof(Control).GetField("renderTarget", BindingFlags.NonPublic | BindingFlags.Instance);
            object target = null;
            try
            {
                Console.SetOut(drawn);
                Run(3, game =>
                {
                    var ui = new UIComponent(game);
                    panel = new Control(game, "Panel");
                    panel.Size = new Size(200, 100);
                    panel.Text = "Hello";
                    docked = new Control(game, "Docked");
                    docked.Size = new Size(20, 10);
                    docked.Dock = DockStyle.Right;
                    anchored = new Control(game, "Anchored");
                    anchored.Size = new Size(30, 20);
                    anchored.Anchor = AnchorStyle.Right | AnchorStyle.Bottom;
                    stretched = new Control(game, "Stretched");
                    stretched.Size = new Size(50, 10);
                    stretched.Anchor = AnchorStyle.Left | AnchorStyle.Right | AnchorStyle.Top;
                    panel.Controls.Add(docked);
                    panel.Controls.Add(anchored);
                    panel.Controls.Add(stretched);
                    ui.Controls.Add(panel);
                    game.Components.Add(ui);
                }, (game, frame) =>
                {
                    if (frame == 1)
                        panel.Size = new Size(300, 150);
                    else if (frame == 2)
                    {
                        // A new text redraws the panel into the render target of its size that it already has.
                        target = renderTarget.GetValue(panel);
                        panel.Text = "Bye";
                        // A point converted to the screen lands where Scale draws it, and converts back.
                        var screenSpace = game.GetService<IScreenSpaceService>();
                        var point = new Vector2(100, 50);
                        screenSpace.Vector2ToScreen(ref point, out Vector2 onScreen);
                        Vector3 drawn3 = Vector3.Transform(new Vector3(point, 0), screenSpace.Scale);
                        Assert.Equal(new Vector2(drawn3.X, drawn3.Y), onScreen);
                        screenSpace.ScreenToVector2(ref onScreen, out Vector2 back);
                        Assert.True((point - back).Length() < 1e-3f);
                    }
                    else
                    {
                        // A replacement user interface takes the place of a disposed one.
                        var ui = game.GetService<IUIService>();
                        // The old component is taken out and disposed before the replacement is
                        // added, and the service lookup then follows the new one.
                        game.Components.Remove((IGameComponent)ui);
                        ((UIComponent)ui).Dispose();
                        var replacement = new UIComponent(game);
                        game.Components.Add(replacement);
                        Assert.Same(replacement, game.GetService<IUIService>());
                    }
                });
            }
            finally
            {
                Console.SetOut(output);
            }

            // Docked right with width 20 in a 300 by 150 panel: x = 300 − 20 = 280, full height
            // 150.
            Assert.Equal(new Rectangle(280, 0, 20, 150), docked.Bounds);
            // Anchored right and bottom, it keeps its distances to those edges, so it moves by the
            // growth: from (0, 0) to (100, 50).
            Assert.Equal(new Rectangle(100, 50, 30, 20), anchored.Bounds);
            // Anchored left and right, it stretches with the panel: width 50 + 100 = 150.
            Assert.Equal(new Rectangle(0, 0, 150, 10), stretched.Bounds);
            // SendToBack moves anchored to the front of the list and BringToFront moves docked to
            // the end, giving anchored, stretched, docked.
            anchored.SendToBack();
            docked.BringToFront();
            Assert.Equal(new[] { anchored, stretched, docked }, panel.Controls);
            // Reordering siblings leaves the layout unchanged.
            Assert.Equal(new Rectangle(100, 50, 30, 20), anchored.Bounds);
            // MiddleCenter inside the client bounds (8, 8, 284, 134) of a five by one text.
            Assert.Contains("(147.5, 74.5) Hello", drawn.ToString());
            Assert.Contains("Bye", drawn.ToString());
            Assert.Same(target, renderTarget.GetValue(panel));
        }
    }
}
