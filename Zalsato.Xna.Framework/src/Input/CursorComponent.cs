/*
 * Draws a texture as an on-screen pointer and moves it each frame from the left thumbstick, the
 * d-pad or the W, A, S and D keys, keeping it inside the graphics viewport. Initialize fetches the
 * input service and places the pointer at the viewport centre. Update turns input into a
 * direction, normalizes it if longer than one, scales it by Speed in pixels per second and clamps
 * the result. Setting TextureName loads the texture, and the texture's centre becomes the draw
 * origin, so Position marks the middle of the sprite. LoadContent creates the sprite batch that Draw uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Zalsato.Xna.Framework.Input
{
    public class CursorComponent : DrawableGameComponent
    {
        public CursorComponent(Game game)
            : base(game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
        }

        #region Fields...

        private IInputService inputService;
        private Viewpoint.IViewpointService viewpointService;
        private int controllerIndex;
        private Vector2 position;
        private string textureName;
        private SpriteBatch spriteBatch;
        private Texture2D texture;
        private Vector2 origin;
        /// <summary>
        /// Pixels per second. At 200 and 60 frames per second the pointer moves about 3.3 pixels
        /// each frame.
        /// </summary>
        private float speed = 200.0f;

        #endregion

        #region Properties...

        public Vector2 Position
        {
            get { return position; }
        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public string TextureName
        {
            get { return textureName; }
            set
            {
                // The texture is loaded only when the name actually changes, so assigning the same
                // name again does nothing.
                if (textureName != value)
                {
                    textureName = value;
                    texture = Game.GetContent().Load<Texture2D>(textureName);
                    // Halving the size with a shift gives the centre. A 64x32 texture gets the
                    // origin (32,16).
                    origin = new Vector2(texture.Width >> 1, texture.Height >> 1);
                }
            }
        }

        #endregion

        #region Methods...

        public override void Initialize()
        {
            inputService = Game.GetService<IInputService>();
            viewpointService = Game.GetService<Viewpoint.IViewpointService>();

            base.Initialize();

            Viewport vp = GraphicsDevice.Viewport;

            // For a viewport at (0,0) that is 800x600, the pointer starts at (400,300).
            position.X = vp.X + (vp.Width >> 1);
            position.Y = vp.Y + (vp.Height >> 1);
        }

        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 direction = inputService.GetGamePadLeftThumbStick(controllerIndex);
            // Thumbstick Y is positive when pushed up, but screen Y grows downward, so the sign is
            // flipped.
            direction.Y *= -1.0f;

            // The d-pad and keys override the stick on that axis with full deflection. Down is
            // checked after up, so holding both moves down, and right likewise wins over left.
            if (inputService.IsGamePadButtonDown(controllerIndex, Buttons.DPadUp) ||
                inputService.IsKeyDown(Keys.W))
            {
                direction.Y = -1.0f;
            }

            if (inputService.IsGamePadButtonDown(controllerIndex, Buttons.DPadDown) ||
                inputService.IsKeyDown(Keys.S))
            {
                direction.Y = 1.0f;
            }

            if (inputService.IsGamePadButtonDown(controllerIndex, Buttons.DPadLeft) ||
                inputService.IsKeyDown(Keys.A))
            {
                direction.X = -1.0f;
            }

            if (inputService.IsGamePadButtonDown(controllerIndex, Buttons.DPadRight) ||
                inputService.IsKeyDown(Keys.D))
            {
                direction.X = 1.0f;
            }

            // Only a direction longer than one is normalized. A diagonal (1,-1) becomes about
            // (0.707,-0.707), so diagonal speed matches straight speed, and a small stick tilt
            // keeps its slower speed.
            if (direction.X * direction.X + direction.Y * direction.Y > 1.0f)
            {
                direction.Normalize();
            }

            position += direction * speed * elapsed;

            Viewport viewport = GraphicsDevice.Viewport;
            // The clamp includes the right and bottom edges. With a width of 800, X may reach 800.
            position.X = MathHelper.Clamp(position.X, viewport.X, viewport.X + viewport.Width);
            position.Y = MathHelper.Clamp(position.Y, viewport.Y, viewport.Y + viewport.Height);

            base.Update(gameTime);
        }

        #endregion

        #region Methods...

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // The null check covers UnloadContent running before LoadContent has created the
            // batch.
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
            }

            base.UnloadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            // SaveStateMode.SaveState restores the device state after End, so drawing the cursor
            // leaves other rendering settings untouched.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
            spriteBatch.Draw(texture, position, null, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion
    }
}
