/*
 * Holds the shared SpriteBatch for GUI drawing, a cache of skin textures loaded on demand, and
 * named button rectangles read from a text file at construction. Skins come from the game's
 * content manager, and ClearLayout empties the cache so the next GetSkin loads them again. The
 * static helpers draw a stretched nine-part frame and outlined text into a batch the caller has
 * already begun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.Game;

namespace Burst.GUI
{
    public class TGUIManager : IDisposable
    {
        #region Private Fields

        private TBaseGame mBaseGame;
        private SpriteBatch mSpriteBatch;
        private Vector2 mTextOffset = Vector2.Zero;

        // skins are loaded on first use through the game's content
        private Dictionary<int, Texture2D> mSkins = new Dictionary<int, Texture2D>();

        // each line of the file: name, then one or three rectangles as x y width height
        private Dictionary<string, Rectangle[]> mButtonBounds = new Dictionary<string, Rectangle[]>();

        #endregion

        #region Construction

        public TGUIManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            mSpriteBatch = new SpriteBatch(baseGame.GraphicsDevice);

            // The file is read from the application folder during construction, so a missing file
            // makes the constructor throw.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content/GUI/ButtonBounds.txt");
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // A line whose first word starts with # is a comment.
                if (words[0].StartsWith("#"))
                {
                    continue;
                }
                // Each rectangle takes four numbers after the name: 13 words give 12 / 4 = 3
                // rectangles, and leftover words are ignored.
                Rectangle[] bounds = new Rectangle[(words.Length - 1) / 4];
                for (int i = 0; i < bounds.Length; ++i)
                {
                    bounds[i] = new Rectangle(int.Parse(words[i * 4 + 1]), int.Parse(words[i * 4 + 2]),
                        int.Parse(words[i * 4 + 3]), int.Parse(words[i * 4 + 4]));
                }
                // A repeated name replaces the earlier entry.
                mButtonBounds[words[0]] = bounds;
            }
        }

        /// <summary>
        /// Only the batch is disposed, because the skin textures belong to the content manager.
        /// </summary>
        public void Dispose()
        {
            mSpriteBatch.Dispose();
        }

        #endregion

        #region Public Methods

        public Texture2D GetSkin(int skinID)
        {
            Texture2D skin;
            if (!mSkins.TryGetValue(skinID, out skin))
            {
                // Skin ID 3 loads the asset GUI/Skin3, and later calls return the cached texture.
                skin = mBaseGame.ContentManager.Load<Texture2D>("GUI/Skin" + skinID);
                mSkins.Add(skinID, skin);
            }
            return skin;
        }

        public Rectangle[] GetButtonBounds(string boundName)
        {
            // An unknown name throws KeyNotFoundException.
            return mButtonBounds[boundName];
        }

        /// <summary>
        /// The skins belong to the game's content, which the reset unloads: load them again on next use.
        /// </summary>
        public void ClearLayout()
        {
            mSkins.Clear();
        }

        /// <summary>
        /// srcRects: top-left, top, top-right, left, middle, right, bottom-left, bottom, bottom-right.
        /// The corners keep their size, the borders and the middle stretch over dest.
        /// </summary>
        public static void DrawNinePartsImage(SpriteBatch spriteBatch, Texture2D texture, Rectangle[] srcRects, ref Rectangle dest)
        {
            // Column edges: for dest from 0 to 100 with 8-pixel corners, x is {0, 8, 92, 100},
            // which leaves 84 pixels to stretch. Column widths come from the two top corners and
            // row heights from the top-left and bottom-left corners.
            int[] x = { dest.Left, dest.Left + srcRects[0].Width, dest.Right - srcRects[2].Width, dest.Right };
            int[] y = { dest.Top, dest.Top + srcRects[0].Height, dest.Bottom - srcRects[6].Height, dest.Bottom };
            for (int i = 0; i < 9; ++i)
            {
                // Part i sits at column i % 3 and row i / 3, so i = 5 is column 2, row 1, the
                // right border.
                int col = i % 3;
                int row = i / 3;
                Rectangle part = new Rectangle(x[col], y[row], x[col + 1] - x[col], y[row + 1] - y[row]);
                spriteBatch.Draw(texture, part, srcRects[i], Color.White);
            }
        }

        public static void DrawStringWithOutline(SpriteBatch spriteBatch, SpriteFont font, string text,
            ref Vector2 position, Color color, float offset)
        {
            // The four black copies, shifted by offset in each direction, are drawn first so that
            // the coloured text drawn last sits on top of them.
            spriteBatch.DrawString(font, text, position + new Vector2(-offset, 0), Color.Black);
            spriteBatch.DrawString(font, text, position + new Vector2(offset, 0), Color.Black);
            spriteBatch.DrawString(font, text, position + new Vector2(0, -offset), Color.Black);
            spriteBatch.DrawString(font, text, position + new Vector2(0, offset), Color.Black);
            spriteBatch.DrawString(font, text, position, color);
        }

        #endregion

        #region Properties

        public SpriteBatch SpriteBatch
        {
            get { return mSpriteBatch; }
        }

        public SpriteFont Font
        {
            get { return mBaseGame.SpriteFont; }
        }

        public Vector2 TextOffset
        {
            get { return mTextOffset; }
        }

        #endregion
    }
}
