/*
 * Covers the program's menu interface and physics. The menu tests run a TMenuGame for a single
 * frame with console output captured, because the drawn text shows up there as positions and
 * strings. They then read that text, or reuse the menu's GUIManager to build button groups and
 * layouts and move focus among them. The physics tests build TPhysicsWorld instances directly, add
 * boxes made by CreateBox with mass 0 for static bodies, step them, and check resting heights, the
 * fixed-step remainder and ray hits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Burst.Game;
using Burst.GUI;
using Burst.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.Burst
{
    /// <summary>
    /// Sharing the collection with BurstCoreTests keeps these games from running alongside the ones
    /// there.
    /// </summary>
    [Collection("Burst game")]
    public class BurstGuiPhysicsTests
    {
        // A game's menu: its layout is built on enter and drawn as the interface.
        private class TMenuState : TGameState
        {
            /// <summary>
            /// Layout is set only in OnEnter, so it stays null until the state has been entered.
            /// </summary>
            public TGUILayout Layout;

            public override void OnEnter(TGameStateManager gameStateManager)
            {
                base.OnEnter(gameStateManager);
                Layout = new TGUILayout(GUIManager);
                TButtonGroup group = new TButtonGroup(GUIManager);
                group.AddButton(new TButton(GUIManager, "Button", new Rectangle(100, 50, 80, 32), 0, "Play"));
                TButton quit = new TButton(GUIManager, "Image", new Rectangle(100, 100, 80, 32), 1, "Quit");
                // Quit is left-aligned while Play keeps the default alignment, which gives the two
                // different text positions the asserts look for.
                quit.TextAlignMode = TextAlignMode.Left;
                group.AddButton(quit);
                Layout.AddButtonGroup(group);
                // With the outline effect, the asserts find copies of the title at (8, 10) and
                // (10, 12), around its position of (10, 10).
                Layout.AddText("Title", new Vector2(10, 10), Color.White, TGUILayout.TTextEffect.BlackOutline);
            }

            public override void DrawInterface(float dt)
            {
                // Layout.Draw runs inside the GUI manager's sprite batch Begin and End.
                GUIManager.SpriteBatch.Begin();
                Layout.Draw(dt);
                GUIManager.SpriteBatch.End();
            }
        }

        private class TMenuGame : TBaseGame
        {
            private TMenuState mMenu;

            public TMenuGame(TMenuState menu)
                : base("Menu")
            {
                mMenu = menu;
            }

            protected override void Initialize()
            {
                base.Initialize();
                GameStateManager.SetActiveGameState(mMenu);
            }

            protected override void Draw(GameTime gameTime)
            {
                base.Draw(gameTime);
                // Exiting after the first Draw makes Run return after one frame, with the menu
                // entered and drawn once.
                Exit();
            }
        }

        // Runs the menu for one frame and gives what it drew as text.
        private static string RunMenu(TMenuState menu)
        {
            // The game's drawing is written to standard output, so this swaps in a StringWriter
            // and restores the real writer in the finally block even if Run throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The using block disposes the game before the captured text is returned.
                using (TMenuGame game = new TMenuGame(menu))
                {
                    game.Run();
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void B11_MenuDrawsButtonTextsAlignedAndOutlinedTitle()
        {
            string text = RunMenu(new TMenuState());

            // The font placeholder measures one unit a character: "Play" is 4 x 1, centred on (140, 66).
            Assert.Contains("(138, 65.5) Play", text);
            // Quit's rectangle starts at x = 100, and its left-aligned text starts at 105.
            // Vertically it is centred like Play: 100 + 16 - 0.5 gives 116.5.
            Assert.Contains("(105, 116.5) Quit", text);
            Assert.Contains("(8, 10) Title", text);
            Assert.Contains("(10, 12) Title", text);
        }

        private static TButtonGroup CreateGroup(TGUIManager guiManager, int x, params int[] ys)
        {
            TButtonGroup group = new TButtonGroup(guiManager);
            foreach (int y in ys)
            {
                // Each button is 80 by 32 at the shared x, added in the order of the given y
                // values, so its index in the group follows that order.
                group.AddButton(new TButton(guiManager, "Button", new Rectangle(x, y, 80, 32)));
            }
            return group;
        }

        [Fact]
        public void B11_GroupWrapsWhenCircularElseRaisesReachBound()
        {
            TMenuState menu = new TMenuState();
            // The menu is run first so that menu.GUIManager comes from a game that has been set up
            // and has drawn.
            RunMenu(menu);
            TButtonGroup group = CreateGroup(menu.GUIManager, 0, 0, 50, 100);
            List<TDirection> reached = new List<TDirection>();
            group.ReachBoundEvent = direction => reached.Add(direction);

            group.Focus();
            // The group is circular by default, so moving back from the first button wraps to the
            // last, index 2.
            group.FocusPrevious();
            Assert.Equal(2, group.CurrentFocusIndex);

            group.IsCircular = false;
            // With wrapping off, moving past the last button leaves focus at 2 and reports Down.
            // Later, moving before the first button in a horizontal group reports Left, which
            // gives the expected order.
            group.FocusNext();
            Assert.Equal(2, group.CurrentFocusIndex);
            group.ButtonDirection = TButtonDirection.Horizontal;
            group.Focus();
            group.FocusPrevious();

            Assert.Equal(new[] { TDirection.Down, TDirection.Left }, reached);
        }

        [Fact]
        public void B11_LayoutMovesFocusToTheNearestButtonOfTheNextGroup()
        {
            TMenuState menu = new TMenuState();
            RunMenu(menu);
            TGUILayout layout = new TGUILayout(menu.GUIManager);
            TButtonGroup left = CreateGroup(menu.GUIManager, 0, 0, 50, 100);
            TButtonGroup right = CreateGroup(menu.GUIManager, 200, 100, 150, 200);
            layout.AddButtonGroup(left);
            layout.AddButtonGroup(right);

            layout.FocusButton(0, 2);
            // left's index 2 sits at y = 100, and right's button at y = 100 is its index 0, the
            // nearest one in the next group.
            layout.FocusMoveRight();

            Assert.Same(right.GetButton(0), layout.CurrentFocusButton);
            Assert.True(right.GetButton(0).IsFocused);
            Assert.False(left.GetButton(2).IsFocused);
        }

        [Fact]
        public void B11_FocusPassesOverUnfocusableGroupsAndRestartsInARefilledGroup()
        {
            TMenuState menu = new TMenuState();
            RunMenu(menu);
            TGUILayout layout = new TGUILayout(menu.GUIManager);
            TButtonGroup left = CreateGroup(menu.GUIManager, 0, 0, 50, 100);
            layout.AddButtonGroup(left);
            for (int i = 0; i < 2; ++i)
            {
                // The locked groups sit at x = 200 and x = 400, one button each, and neither may
                // take focus.
                TButtonGroup locked = CreateGroup(menu.GUIManager, 200 + 200 * i, 0);
                locked.CanFocus = false;
                layout.AddButtonGroup(locked);
            }

            // Moving on from the first group finds no group that may take focus.
            layout.FocusButton(0, 0);
            layout.FocusNextGroup();
            Assert.Same(left.GetButton(0), layout.CurrentFocusButton);

            // A group cleared while its last button had focus starts again from its first button.
            left.Focus(2);
            left.RemoveAllButtons();
            left.AddButton(new TButton(menu.GUIManager, "Button", new Rectangle(0, 0, 80, 32)));
            // After the refill the group has only index 0, so the old focus index 2 no longer
            // exists.
            left.FocusPrevious();
            Assert.Same(left.GetButton(0), left.FocusButton);
        }

        [Fact]
        public void B11_AddButtonsGivesItsButtonsTheAskedSkin()
        {
            TMenuState menu = new TMenuState();
            RunMenu(menu);
            TButtonGroup group = new TButtonGroup(menu.GUIManager);
            group.AddButtons(new Rectangle(0, 0, 80, 32), 10, "Button", 2, new[] { "Play", "Quit" }, TButtonDirection.Vertical);

            // The private mSkinID is read by reflection. The second button must carry the asked
            // skin value 2.
            FieldInfo skinID = typeof(TButton).GetField("mSkinID", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(2, skinID.GetValue(group.GetButton(1)));
        }

        private static TBody CreateBox(Vector3 position, Vector3 extent, float mass)
        {
            TBody body = new TBody(position, Matrix.Identity, mass);
            // The shape's extent is used as a half size: the asserts put a 0.5 extent box's centre
            // 0.5 above a top surface.
            body.AddShape(new TShape(extent));
            return body;
        }

        [Fact]
        public void B12_FallingBodyComesToRestOnStaticBody()
        {
            TPhysicsWorld world = new TPhysicsWorld();
            TBody ground = CreateBox(new Vector3(0, -1, 0), new Vector3(10, 1, 10), 0f);
            TBody box = CreateBox(new Vector3(0, 3, 0), new Vector3(0.5f), 1f);
            world.AddStaticBody(ground);
            world.AddDynamicBody(box);

            for (int i = 0; i < 30; ++i)
            {
                world.Simulate(TPhysicsWorld.sTimeStep);
            }

            // The ground spans y = -2 to 0, so a box with half height 0.5 rests with its centre at
            // 0.5 and its velocity zero.
            Assert.Equal(0.5f, box.Position.Y, 3);
            Assert.Equal(Vector3.Zero, box.Velocity);
        }

        [Fact]
        public void B12_FixedStepSimulationKeepsTheRemainderForTheNextFrame()
        {
            TPhysicsWorld stepped = new TPhysicsWorld();
            TPhysicsWorld halves = new TPhysicsWorld();
            TBody once = CreateBox(Vector3.Zero, new Vector3(0.5f), 1f);
            TBody twice = CreateBox(Vector3.Zero, new Vector3(0.5f), 1f);
            stepped.AddDynamicBody(once);
            halves.AddDynamicBody(twice);

            stepped.Simulate(TPhysicsWorld.sTimeStep);
            // Half a step is too little for a fixed step, so the body stays at y = 0. The second
            // half completes exactly one step, matching a single Simulate call.
            halves.SimulateFixedTimeStep(TPhysicsWorld.sTimeStep / 2);
            Assert.Equal(0f, twice.Position.Y);
            halves.SimulateFixedTimeStep(TPhysicsWorld.sTimeStep / 2);
            Assert.Equal(once.Position, twice.Position);
        }

        [Fact]
        public void B12_FallingBodyRestsOnAChildBodyOfAStaticBody()
        {
            TPhysicsWorld world = new TPhysicsWorld();
            TBody dock = CreateBox(Vector3.Zero, new Vector3(20), 0f);
            TBody pier = CreateBox(new Vector3(10, -1, 0), new Vector3(2, 1, 2), 0f);
            TBody box = CreateBox(new Vector3(10, 3, 0), new Vector3(0.5f), 1f);
            // The dock sits at the origin, so the pier's position reads the same in dock or world
            // space, and its top is at y = -1 + 1 = 0.
            dock.AddBody(pier);
            world.AddStaticBody(dock);
            world.AddDynamicBody(box);

            for (int i = 0; i < 30; ++i)
            {
                world.Simulate(TPhysicsWorld.sTimeStep);
            }

            Assert.Equal(0.5f, box.Position.Y, 3);
        }

        [Fact]
        public void B12_RayHitsTheShapeOfAStaticBody()
        {
            TPhysicsWorld world = new TPhysicsWorld();
            TBody ground = CreateBox(new Vector3(0, -1, 0), new Vector3(10, 1, 10), 0f);
            world.AddStaticBody(ground);
            float? t = null;

            Ray down = new Ray { Position = new Vector3(0, 5, 0), Direction = -Vector3.UnitY };
            Assert.True(ground.Shapes[0].IsCollideWithRay(ref down, ref t));
            // The ray starts at y = 5 and the ground's top is at y = 0, so the hit distance is 5.
            Assert.Equal(5f, t.Value, 3);

            Ray aside = new Ray { Position = new Vector3(20, 5, 0), Direction = -Vector3.UnitY };
            // At x = 20 the ray passes outside the ground's extent of 10 on each side of x = 0, so
            // it misses.
            Assert.False(ground.Shapes[0].IsCollideWithRay(ref aside, ref t));
        }
    }
}
