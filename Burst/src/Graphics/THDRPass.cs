using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
	/// <summary>
	/// Performs the HDR effects which involves displaying bright areas with intense 
	/// light and also showing detail within an image containing very dark and light areas.
	/// </summary>
    public sealed class THDRPass : TRenderPass, IDisposable
    {
		/// <summary>
		/// Measures the luminance of the rendered HDR image.
		/// </summary>
        private TLuminanceChainPass mLuminancePass;

		/// <summary>
		/// Smaller the size of the image for faster Gaussian blurring.
		/// </summary>
		private TDownSample4x4 mDownSample4x4;

		/// <summary>
		/// Performs the blurring to simulate the blooming of bright lights in an HDR
		/// rendered image.
		/// </summary>
        private TGaussianBlur9x9 mGaussianBlurPass;

		/// <summary>
		/// Performs the tone mapping.
		/// </summary>
		private TToneMapping mToneMapping;

		/// <summary>
		/// Extracts the bright parts of the scene.
		/// </summary>
		private TBrightPass mBrightPass;

		/// <summary>
		/// Combine the tone mapping with the blurring to simulate HDR.
		/// </summary>
		private TAddRGBPass mAddRGBPass;

		/// <summary>
		/// The render target for storing the luminance in the scene.
		/// </summary>
		private RenderTarget2D mLuminanceTarget;

		/// <summary>
		/// The render target holding last frame's luminance, which the adaptation reads.
		/// </summary>
		private RenderTarget2D mLastLuminanceTarget;

		/// <summary>
		/// The render target for storing the glow of the bright parts in the scene.
		/// </summary>
		private RenderTarget2D mGlowTarget;

		/// <summary>
		/// The render target of the glow's size that the horizontal blur writes to.
		/// </summary>
		private RenderTarget2D mBlurTarget;

		/// <summary>
		/// The render target for adding RGB of the FP16 and scene buffer together.
		/// </summary>
        private RenderTarget2D mAddRGBTarget;

        /// <summary>
        /// Constructs the render pass that can be used to create a High Dynamic
        /// Range rendered image effect.
        /// </summary>
        /// <param name="renderManager">The render manager that manages this pass.</param>
        /// <param name="width">The width of the rendered image.</param>
        /// <param name="height">The height of the rendered image.</param>
        public THDRPass( TRenderManager renderManager, int width, int height ) 
			: base( renderManager )
        {
            // Create render target for storing luminance
            mLuminanceTarget = new RenderTarget2D(mGraphicsDevice, 1, 1, 1,
                    SurfaceFormat.HalfVector2, RenderTargetUsage.DiscardContents);
            mLastLuminanceTarget = new RenderTarget2D(mGraphicsDevice, 1, 1, 1,
                    SurfaceFormat.HalfVector2, RenderTargetUsage.DiscardContents);

            mLuminancePass = new TLuminanceChainPass(renderManager, 
				width, height);			
			
			mDownSample4x4 = new TDownSample4x4( renderManager );
			mGaussianBlurPass = new TGaussianBlur9x9( renderManager );
            mToneMapping = new TToneMapping( renderManager );
			mBrightPass = new TBrightPass( renderManager );
            mAddRGBPass = new TAddRGBPass( renderManager );
         }

		/// <summary>
		/// Bind effect states and create temporary parameters.
		/// <note>This will not call the effect's <code>Begin</code> and <code>End</code> methods.</note>
		/// </summary>
        protected override void BindEffectParameters()
        {
            base.BindEffectParameters();
        }

		/// <summary>
		/// Perform the HDR lighting and bloom effects.
		/// </summary>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
			// Update render targets
			EnsureRenderTargets( srcTexture );
            
			mGraphicsDevice.DepthStencilBuffer = mRenderManager.OriginalDepthStencilBuffer;
			
			// Perform luminance measurement pass, into the target that last frame's luminance is not in
			RenderTarget2D lastLuminanceTarget = mLuminanceTarget;
			mLuminanceTarget = mLastLuminanceTarget;
			mLastLuminanceTarget = lastLuminanceTarget;
            mLuminancePass.Render(srcTexture, mLuminanceTarget);

			Texture2D luminance = mLuminanceTarget.GetTexture();
            
			mBrightPass.LuminanceTexture = luminance;
			mToneMapping.LuminanceTexture = luminance;
			
			// Restore the original depth/stencil buffer
			mGraphicsDevice.DepthStencilBuffer = mRenderManager.DepthStencilBuffer;

			// Extract bright parts from the resulting image
			mBrightPass.Render( srcTexture, mAddRGBTarget);
			
			// Down-sample the bright parts into the glow texture
			mDownSample4x4.Render(mAddRGBTarget.GetTexture(), mGlowTarget);

			// Glow blurring
			mGaussianBlurPass.Horizontal = true;
			mGaussianBlurPass.Render(mGlowTarget.GetTexture(), mBlurTarget);
			mGaussianBlurPass.Horizontal = false;
			mGaussianBlurPass.Render(mBlurTarget.GetTexture(), mGlowTarget);

			mToneMapping.Render(srcTexture, mAddRGBTarget );
			// Add both surfaces together ie. adding RGB of the FP16 and scene buffer together
			mAddRGBPass.OtherTexture = mGlowTarget.GetTexture();
			mAddRGBPass.Render( mAddRGBTarget.GetTexture(), renderTarget );
        }

		/// <summary>
		/// Ensure that the bloom and the buffer used in the add pass are of the size
		/// of the scene texture.
		/// </summary>
		/// <param name="sourceTexture">The source texture, whose size the destination render targets
		/// are based on</param>
		private void EnsureRenderTargets( Texture2D sourceTexture )
		{
			PresentationParameters pp = mRenderManager.GraphicsDevice.PresentationParameters;
			
			int glowSizeFactor = 4; 
			
			// Create if non-existant or if resolution changed
			if ( mGlowTarget == null )
			{
				mGlowTarget = new RenderTarget2D( mGraphicsDevice, 
					sourceTexture.Width / glowSizeFactor, 
					sourceTexture.Height / glowSizeFactor, 1, 
					SurfaceFormat.HalfVector4, pp.MultiSampleType, 
					pp.MultiSampleQuality);
				mBlurTarget = new RenderTarget2D( mGraphicsDevice, 
					mGlowTarget.Width, mGlowTarget.Height, 1, 
					SurfaceFormat.HalfVector4, pp.MultiSampleType, 
					pp.MultiSampleQuality);
			}
			else if ( (mGlowTarget.Width != (sourceTexture.Width / glowSizeFactor)) ||
				(mGlowTarget.Height != (sourceTexture.Height / glowSizeFactor)) )
			{		
				mGlowTarget.Dispose();
				mGlowTarget = null;
				mBlurTarget.Dispose();
				// Recreate render target
				mGlowTarget = new RenderTarget2D( mGraphicsDevice, 
					sourceTexture.Width / glowSizeFactor, 
					sourceTexture.Height / glowSizeFactor, 1, 
					SurfaceFormat.HalfVector4, pp.MultiSampleType, 
					pp.MultiSampleQuality);
				mBlurTarget = new RenderTarget2D( mGraphicsDevice, 
					mGlowTarget.Width, mGlowTarget.Height, 1, 
					SurfaceFormat.HalfVector4, pp.MultiSampleType, 
					pp.MultiSampleQuality);
			}

			// Create if non-existant or if resolution changed
			if ( mAddRGBTarget == null )
			{				
				// create render target for combining buffers
				mAddRGBTarget = new RenderTarget2D( mGraphicsDevice, 
					sourceTexture.Width, 
					sourceTexture.Height, 1, 
					SurfaceFormat.HalfVector4, pp.MultiSampleType, 
					pp.MultiSampleQuality);
			}
			else if ( mAddRGBTarget.Width != sourceTexture.Width  ||
				mAddRGBTarget.Height != sourceTexture.Height )
			{
				mAddRGBTarget.Dispose();
				mAddRGBTarget = null;
				// recreate render target
				mAddRGBTarget = new RenderTarget2D( mGraphicsDevice, 
					sourceTexture.Width, 
					sourceTexture.Height, 1, 
					SurfaceFormat.HalfVector4, pp.MultiSampleType, 
					pp.MultiSampleQuality);
			}
		}

		/// <summary>
		/// Dispose the HDRPass and its resources.
		/// </summary>
		public void Dispose()
		{
			// The targets of the add and the glow are made by the first Render
			if ( mAddRGBTarget != null )
			{
				mAddRGBTarget.Dispose();
				mGlowTarget.Dispose();
				mBlurTarget.Dispose();
			}
			mLuminanceTarget.Dispose();
			mLastLuminanceTarget.Dispose();

			mLuminancePass.Dispose();
			mLuminancePass = null;
		}
		
		/// <summary>
		/// Gets or sets the exposure value to use during tone mapping.
		/// </summary>
		public float Exposure
		{
			get { return mToneMapping.Exposure; }
			set
			{
				mBrightPass.Exposure = value;
				mToneMapping.Exposure = value;
			}
		}

		/// <summary>
		/// Gets or sets the brightness threshold to use when determining which
		/// parts of the scene should get bloomed.
		/// </summary>
		public float BrightnessThreshold
		{
			get { return mBrightPass.Threshold; }
			set { mBrightPass.Threshold = value; }
		}

		/// <summary>
		/// Gets the render pass that performs Gaussian blurring.
		/// </summary>
		public TGaussianBlur9x9 GaussianBlur
		{
			get { return mGaussianBlurPass; }
		}

		/// <summary>
		/// The render target for storing the luminance in the scene.
		/// </summary>
		public RenderTarget2D LuminanceTarget
		{
			get { return mLuminanceTarget; }
		}

		/// <summary>
		/// The render target for storing the glow of the bright parts in the scene.
		/// </summary>
		public RenderTarget2D GlowTarget
		{
			get { return mGlowTarget; }
		}
    }
}
