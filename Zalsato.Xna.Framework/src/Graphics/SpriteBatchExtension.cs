/*
 * Draws text laid out inside a rectangle. The text is split into lines at line breaks and, with
 * TextFormatFlags.WordBreak, between words wherever a line would grow wider than the rectangle.
 * The lines are then placed by the flags' horizontal (left, center, right) and vertical (top,
 * center, bottom) alignment.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Graphics
{
    /// <summary>
    /// Provides extension methods for the SpriteBatch type.
    /// </summary>
    public static class SpriteBatchExtension
    {
        public static void DrawText(this SpriteBatch spriteBatch, string text, SpriteFont font, Rectangle bounds, Color color, TextFormatFlags flags)
        {
            var lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                if ((flags & TextFormatFlags.WordBreak) == TextFormatFlags.Default)
                {
                    lines.Add(paragraph);
                    continue;
                }
                // A word wider than the bounds keeps a line of its own.
                string line = null;
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line == null ? word : line + " " + word;
                    if (line != null && font.MeasureString(candidate).X > bounds.Width)
                    {
                        lines.Add(line);
                        candidate = word;
                    }
                    line = candidate;
                }
                lines.Add(line);
            }

            var sizes = new Vector2[lines.Count];
            float height = 0f;
            for (int i = 0; i < lines.Count; i++)
            {
                sizes[i] = font.MeasureString(lines[i]);
                height += sizes[i].Y;
            }

            // Left and Top are 0, so they are the cases where neither other bit is set.
            float y = bounds.Y;
            if ((flags & TextFormatFlags.VerticalCenter) != TextFormatFlags.Default)
                y += (bounds.Height - height) / 2f;
            else if ((flags & TextFormatFlags.Bottom) != TextFormatFlags.Default)
                y += bounds.Height - height;

            for (int i = 0; i < lines.Count; i++)
            {
                float x = bounds.X;
                if ((flags & TextFormatFlags.HorizontalCenter) != TextFormatFlags.Default)
                    x += (bounds.Width - sizes[i].X) / 2f;
                else if ((flags & TextFormatFlags.Right) != TextFormatFlags.Default)
                    x += bounds.Width - sizes[i].X;
                spriteBatch.DrawString(font, lines[i], new Vector2(x, y), color);
                y += sizes[i].Y;
            }
        }
    }
}
