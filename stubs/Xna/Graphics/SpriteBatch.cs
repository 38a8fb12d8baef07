// Stand-in for XNA Framework 3.x: the sprite batch, which draws no pixels and hands the strings it draws to the device, and the sprite font.
using System;
using System.Globalization;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        public SpriteBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        public void Begin()
        {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
        }

        public void End()
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
        }

        /// <summary>The device writes the text and its position to standard output when the frame is presented.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            GraphicsDevice.AddText(string.Format(CultureInfo.InvariantCulture, "({0}, {1}) {2}", position.X, position.Y, text));
        }
    }

    /// <summary>A font without glyphs: every character is one unit wide and every line one unit high.</summary>
    public class SpriteFont
    {
        internal SpriteFont()
        {
            LineSpacing = 1;
        }

        public int LineSpacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int width = 0;
            foreach (string line in lines)
                width = Math.Max(width, line.Length);
            return new Vector2(width, lines.Length * LineSpacing);
        }
    }
}
