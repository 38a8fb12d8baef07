/*
 * Shows on screen how many garbage collections have happened since Initialize. The component holds
 * only a weak reference to a throwaway object. Once that object is gone, Update counts a
 * collection, rebuilds the text and arms the reference with a new object. It checks once per
 * Update, so several collections between two updates count as one. FontAssetName must be set
 * before LoadContent runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace Zalsato.Xna.Framework.Diagnostics
{
	public class GCComponent : DrawableGameComponent
	{

		private WeakReference weakReference;
		private int gcCount;
		private string gcCountText = "";

		private SpriteBatch spriteBatch;
		private SpriteFont spriteFont;

		public GCComponent(Game game) :
			base(game)
		{

			if (game == null)
			{
				throw new ArgumentNullException("game");
			}

			this.Color = Color.White;

		}

		public Vector2 Position { get; set; }

		public Color Color { get; set; }

		public string FontAssetName { get; set; }

		protected override void LoadContent()
		{

			this.spriteBatch = new SpriteBatch(GraphicsDevice);
			this.spriteFont = this.Game.GetContent().Load<SpriteFont>(this.FontAssetName);

			base.LoadContent();

		}

		protected override void UnloadContent()
		{

			if (this.spriteBatch != null)
			{
				this.spriteBatch.Dispose();
			}

			base.UnloadContent();

		}

		public override void Initialize()
		{

			// Maximum orders make the counter update and draw after the other components, so its
			// text is drawn over everything else.
			this.UpdateOrder = int.MaxValue;
			this.DrawOrder = int.MaxValue;
			base.Initialize();

			this.weakReference = new WeakReference(new object());

		}

		public override void Update(GameTime gameTime)
		{

			if (!this.weakReference.IsAlive)
			{

				this.gcCount++;
				// The string is rebuilt only when the count changes, so an unchanged count costs
				// no new string per frame.
				this.gcCountText = this.gcCount.ToString();
				this.weakReference.Target = new object();

			}

			base.Update(gameTime);

		}

		public override void Draw(GameTime gameTime)
		{

			// SaveState restores the device state at End, so the overlay leaves later rendering
			// settings as they were.
			this.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
			this.spriteBatch.DrawString(this.spriteFont, this.gcCountText, this.Position, this.Color);
			this.spriteBatch.End();

			base.Draw(gameTime);

		}

	}
}
