using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
	/// <summary>
	/// Base class for full screen render passes that apply an effect to a source
	/// texture and write the result to a render target.
	/// </summary>
	public abstract class TRenderPass
	{
		/// <summary>
		/// The render manager that manages this pass.
		/// </summary>
		protected TRenderManager mRenderManager;

		/// <summary>
		/// The graphics device used for rendering.
		/// </summary>
		protected GraphicsDevice mGraphicsDevice;

		/// <summary>
		/// The effect used by this pass.
		/// </summary>
		protected Effect mEffect;

		/// <summary>
		/// The source texture.
		/// </summary>
		protected Texture2D mSrcTexture;

		/// <summary>
		/// The destination texture.
		/// </summary>
		protected RenderTarget2D mRenderTarget;

		/// <summary>
		/// Constructs an empty render pass.
		/// </summary>
		protected TRenderPass()
		{
		}

		/// <summary>
		/// Constructs the render pass.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
		protected TRenderPass( TRenderManager renderManager )
		{
			mRenderManager = renderManager;
			mGraphicsDevice = renderManager.GraphicsDevice;
		}

		/// <summary>
		/// Constructs the render pass with its source and destination textures.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
		protected TRenderPass( TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget )
		{
			mRenderManager = renderManager;
			mGraphicsDevice = renderManager.GraphicsDevice;
			mSrcTexture = srcTexture;
			mRenderTarget = renderTarget;
		}

		/// <summary>
		/// Sets the source and destination textures.
		/// </summary>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
		public void SetupTextures( Texture2D srcTexture, RenderTarget2D renderTarget )
		{
			mSrcTexture = srcTexture;
			mRenderTarget = renderTarget;
		}

		/// <summary>
		/// Render a full screen quad using the active effect.
		/// </summary>
		public virtual void Render()
		{
			Render( mEffect );
		}

		/// <summary>
		/// Render a full screen quad using the supplied effect.
		/// </summary>
		/// <param name="effect">The effect to render with.</param>
		public void Render( Effect effect )
		{
			Effect activeEffect = mEffect;
			mEffect = effect;
			BindEffectParameters();
			mEffect = activeEffect;

			effect.Begin();

			EffectPass pass = effect.CurrentTechnique.Passes[0];
			pass.Begin();
			mRenderManager.DrawQuadNoEffect( -Vector2.One, Vector2.One );
			pass.End();

			effect.End();
		}

		/// <summary>
		/// Render a full screen quad using the active effect and the given texture coordinates.
		/// </summary>
		/// <param name="leftBottomTexCoord">The left bottom texture coordinate.</param>
		/// <param name="topRightTexCoord">The top right texture coordinate.</param>
		protected void Render( Vector2 leftBottomTexCoord, Vector2 topRightTexCoord )
		{
			BindEffectParameters();

			mEffect.Begin();

			EffectPass pass = mEffect.CurrentTechnique.Passes[0];
			pass.Begin();
			mRenderManager.DrawQuadNoEffect( -Vector2.One, Vector2.One, leftBottomTexCoord, topRightTexCoord );
			pass.End();

			mEffect.End();
		}

		/// <summary>
		/// Render the source texture to the render target.
		/// </summary>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
		public virtual void Render( Texture2D srcTexture, RenderTarget2D renderTarget )
		{
		}

		/// <summary>
		/// Bind effect states and create temporary parameters.
		/// <note>This will not call the effect's <code>Begin</code> and <code>End</code> methods.</note>
		/// </summary>
		protected virtual void BindEffectParameters()
		{
			mEffect.Parameters["srcTexture"].SetValue( mSrcTexture );
		}

		/// <summary>
		/// Gets the dimensions of the render target, or of the back buffer if no target is given.
		/// </summary>
		/// <param name="target">The render target.</param>
		/// <param name="dimensions">The dimensions of the target.</param>
		protected void GetTargetDimensions( RenderTarget2D target, out Vector2 dimensions )
		{
			dimensions = Vector2.One;
			if ( target != null )
			{
				dimensions.X = target.Width;
				dimensions.Y = target.Height;
				return;
			}

			dimensions.X = mGraphicsDevice.PresentationParameters.BackBufferWidth;
			dimensions.Y = mGraphicsDevice.PresentationParameters.BackBufferHeight;
		}

		/// <summary>
		/// Gets or sets the render manager that manages this pass.
		/// </summary>
		public TRenderManager RenderManager
		{
			get { return mRenderManager; }
			set { mRenderManager = value; }
		}

		/// <summary>
		/// Gets the effect used by this pass.
		/// </summary>
		public Effect ActiveEffect
		{
			get { return mEffect; }
		}

		/// <summary>
		/// Gets or sets the source texture.
		/// </summary>
		public Texture2D SrcTexture
		{
			get { return mSrcTexture; }
			set { mSrcTexture = value; }
		}
	}
}
