using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Burst.Graphics
{
	/// <summary>
	/// Performs a simple fake bloom pass by taking the heavily blurred texture and
	/// sampling and multiplying it with the original texture.
	/// </summary>
	public class TFakeBloomPass : TRenderPass
	{
		/// <summary>
		/// Holds the heavily blured scene, sampled 8 times  
		/// </summary>
        protected Texture2D mSrcTexture2;

		/// <summary>
		/// Constructs the render pass that can be used to create a fake bloom effect.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
        public TFakeBloomPass(TRenderManager renderManager ) 
			: base( renderManager )
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//FakeBloomPass");
        }

		/// <summary>
		/// Constructs the render pass that can be used to add fake bloom effect.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
        public TFakeBloomPass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget) 
            : base( renderManager, srcTexture, renderTarget )
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//FakeBloomPass");
        }

		/// <summary>
		/// Bind effect states and create temporary parameters.
		/// <note>This will not call the effect's <code>Begin</code> and <code>End</code> methods.</note>
		/// </summary>
        protected override void BindEffectParameters()
        {
            base.BindEffectParameters();

			mEffect.Parameters["srcTexture2"].SetValue(
				mSrcTexture2 );
        }

		/// <summary>
		/// Gets or sets the The heavily blured scene, sampled 8 times.
		/// </summary>
        public Texture2D SrcTexture2
        {
			get { return mSrcTexture2; }
			set { mSrcTexture2 = value; }
        }
    }
}
