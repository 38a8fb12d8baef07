/*
 * A short example host for the library: a Game with a GraphicsDeviceManager that adds the
 * library's components and services and runs until it is closed; Escape closes it.
 * ScreenSpaceService reads the graphics device, so it is made in Initialize, and the components
 * that register the services a GameScreen asks for are added before the GameStateComponent.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Zalsato.Xna.Framework.Audio;
using Zalsato.Xna.Framework.Diagnostics;
using Zalsato.Xna.Framework.GameState;
using Zalsato.Xna.Framework.Input;
using Zalsato.Xna.Framework.UI;
using Zalsato.Xna.Framework.Viewpoint;
using Zalsato.Xna.Framework.Viewpoint.Cameras;

namespace Zalsato.Xna.Framework.Example
{
    public class ExampleGame : Game
    {
        private GraphicsDeviceManager graphics;

        public ExampleGame()
        {
            this.graphics = new GraphicsDeviceManager(this);
            this.Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            new ScreenSpaceService(this);
            this.Components.Add(new InputComponent(this));
            this.Components.Add(new AudioComponent(this));

            var viewpoint = new ViewpointComponent(this);
            viewpoint.Cameras.Add(new StaticCamera(this, "Camera"));
            this.Components.Add(viewpoint);

            var ui = new UIComponent(this);
            var control = new Control(this, "Title");
            control.Size = new Size(400, 48);
            control.Text = "Zalsato example - press Escape to quit";
            ui.Controls.Add(control);
            this.Components.Add(ui);

            var gameState = new GameStateComponent(this);
            gameState.Screens.Add(new GameScreen(this, "Main"));
            this.Components.Add(gameState);

            this.Components.Add(new FrameRateComponent(this) { FontAssetName = "Fonts/Default", Position = new Vector2(0, 60) });
            this.Components.Add(new GCComponent(this) { FontAssetName = "Fonts/Default", Position = new Vector2(0, 80) });

            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            if (this.GetService<IInputService>().IsKeyPressed(Keys.Escape))
                this.Exit();
            base.Update(gameTime);
        }

        public static void Main()
        {
            using (var game = new ExampleGame())
            {
                game.Run();
            }
        }
    }
}
