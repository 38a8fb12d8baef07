/*
 * Measures frames per second and draws the result as text at Position in Color. Update counts its
 * own calls and adds up elapsed game time. Once more than one second has built up, it turns the
 * count into a rate, caches the string in fpsText and resets both counters. Draw only renders that
 * cached text. LoadContent must run before Draw, and FontAssetName must be set by then.
 */
namespace Zalsato.Xna.Framework.Diagnostics
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Zalsato.Xna.Framework;

    public class FrameRateComponent : DrawableGameComponent
    {
        /// <summary>
        /// Game time gathered since the last rate was computed; it is compared with basisTime and
        /// reset to zero once it passes it.
        /// </summary>
        private TimeSpan basisElapsed;
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        private TimeSpan basisTime = TimeSpan.FromSeconds(1.0);

        private string fpsText = ""; // need only one empty string, not n empty strings
        private float fps;
        private int frameCount;

        public FrameRateComponent(Game game) : base(game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            Color = Color.White;
        }

        public Vector2 Position { get; set; }

        public Color Color { get; set; }

        public string FontAssetName { get; set; }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Game.GetContent().Load<SpriteFont>(FontAssetName);

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (spriteBatch != null)
            {
                spriteBatch.Dispose();
            }

            base.UnloadContent();
        }       

        public override void Initialize()
        {
            // The highest order makes this component update and draw after the others, so the text
            // is drawn on top.
            base.UpdateOrder = int.MaxValue;
            base.DrawOrder = int.MaxValue;

            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            ++frameCount;
            basisElapsed += gameTime.ElapsedGameTime;            

            if (basisElapsed > basisTime)
            {
                // Example: 61 updates over 1.016 seconds give about 60.0 frames per second.
                fps = frameCount/(float) basisElapsed.TotalSeconds;
                fpsText = fps.ToString();
                basisElapsed = TimeSpan.Zero;
                frameCount = 0;                                
            }

            base.Update(gameTime);
        }        

        public override void Draw(GameTime gameTime)
        {            
            // SaveStateMode.SaveState restores the device render states at End, so the sprite
            // batch does not change later drawing.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);

            spriteBatch.DrawString(spriteFont, fpsText, Position, Color);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
