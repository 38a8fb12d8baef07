/*
 * Draws a GUI background from a skin texture that the GUI manager looks up by skin index. It draws
 * the region as a tile, as a nine-part frame when nine source rectangles are given, or as one
 * source rectangle stretched to the destination.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.GUI
{
	public class TBackgroundImage
	{
		#region Variables

		public Rectangle[] mSrcRects;
		public Rectangle mDestRect;
		public int mSkinID;
		/// <summary>
		/// No constructor sets this to true, so callers must assign it after construction to choose
		/// the tiled path.
		/// </summary>
		public bool mIsTile;
		public Color mColor;

		#endregion

		#region Constructor
		public TBackgroundImage(Rectangle srcRect, Rectangle destRect)
		{
			mSrcRects = new Rectangle[] {srcRect};
			mDestRect = destRect;
			mSkinID = 0;
			mIsTile = false;
			mColor = Color.White;
		}
		public TBackgroundImage(Rectangle srcRect, Rectangle destRect, Color color)
		{
			mSrcRects = new Rectangle[] {srcRect};
			mDestRect = destRect;
			mSkinID = 0;
			mIsTile = false;
			mColor = color;
		}
		public TBackgroundImage(Rectangle srcRect, Rectangle destRect, int skinID)
		{
			mSrcRects = new Rectangle[] { srcRect };
			mDestRect = destRect;
			mSkinID = skinID;
			mIsTile = false;
			mColor = Color.White;
		}
		public TBackgroundImage(Rectangle[] srcRects, Rectangle destRect, int skinID)
		{
			mSrcRects = srcRects;
			mDestRect = destRect;
			mSkinID = skinID;
			mIsTile = false;
			mColor = Color.White;
		}
		#endregion

		#region Draw Functions

		public void Draw(SpriteBatch batch, TGUIManager guiManager)
		{
			if (mIsTile)
			{
				// In tile mode the destination rectangle is also the source rectangle and
				// mSrcRects is ignored, so the region is drawn at its own position without
				// scaling.
				batch.Draw(guiManager.GetSkin(mSkinID),
						   new Vector2(mDestRect.X, mDestRect.Y),
						   mDestRect,
						   mColor);
				return;
			}

			Texture2D skinTexture = guiManager.GetSkin(mSkinID);

			// Nine Part Image
			if (mSrcRects.Length == 9)
				TGUIManager.DrawNinePartsImage(batch, skinTexture, mSrcRects, ref mDestRect);
			else // One part image.
				batch.Draw(skinTexture, mDestRect, mSrcRects[0], mColor);
		}
		#endregion
	}
}
