using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
	/// <summary>
	/// Performs a Gaussian blur on the supplied source texture writing the result 
	///	to the passed render target.
	/// 
	///	Performs a two-pass Gaussian blur using 15 samples.
	/// </summary>
    public class TGaussianBlurPass : TRenderPass
    {
		private Vector2[] mSampleOffsetsH = new Vector2[15];
		private float[]   mSampleWeightsH = new float[15];
	
		private Vector2[] mSampleOffsetsV = new Vector2[15];
		private float[]   mSampleWeightsV = new float[15];

		/// <summary>
		/// Constructs the render pass that can be used to add a Gaussian blur.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
        public TGaussianBlurPass( TRenderManager renderManager ) 
			: base( renderManager )
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//GaussianBlurPass");

            float tu = 1.0f / 512.0f;
            SetBlurParameters( tu, 0.0f, ref mSampleOffsetsH, ref mSampleWeightsH );
            SetBlurParameters( 0.0f, tu, ref mSampleOffsetsV, ref mSampleWeightsV );
        }

		/// <summary>
		/// Constructs the render pass that can be used to add a Gaussian blur.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
        public TGaussianBlurPass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget) 
            : base( renderManager, srcTexture, renderTarget )
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//GaussianBlurPass");

            float tu = 1.0f / 512.0f;
            SetBlurParameters( tu, 0.0f, ref mSampleOffsetsH, ref mSampleWeightsH );
            SetBlurParameters( 0.0f, tu, ref mSampleOffsetsV, ref mSampleWeightsV );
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
		/// Render a full screen quad using the active effect.
		/// </summary>
		/// <note>Source and target textures must be set before calling this Render method.</note>
        public override void Render()
        {
            BindEffectParameters();

            // Pass 1: Horizontal
            mEffect.Parameters["sampleWeights"].SetValue(mSampleWeightsH);
            mEffect.Parameters["sampleOffsets"].SetValue(mSampleOffsetsH);

			mEffect.Begin();
			
			EffectPass pass = mEffect.CurrentTechnique.Passes[0];
            pass.Begin();
			mRenderManager.DrawQuadNoEffect(-Vector2.One, Vector2.One);	

            // Pass 2: Vertical
            mEffect.Parameters["sampleWeights"].SetValue(mSampleWeightsV);
            mEffect.Parameters["sampleOffsets"].SetValue(mSampleOffsetsV);
			mEffect.CommitChanges();
            mRenderManager.DrawQuadNoEffect(-Vector2.One, Vector2.One);

            pass.End();
            mEffect.End();
        }

        /// <summary>
        /// Computes the sample offset and weight to create the glow effect.
        /// </summary>
        /// <param name="width">The width of the render target texture.</param>
        /// <param name="height">The height of the render target texture.</param>
        public void SetBlurParameters(int width, int height)
        {
            float tu = 1.0f / width;
            float tv = 1.0f / height;

            SetBlurParameters( tu, 0.0f, ref mSampleOffsetsH, ref mSampleWeightsH );
            SetBlurParameters( 0.0f, tv, ref mSampleOffsetsV, ref mSampleWeightsV );
        }

        /// <summary>
        /// Compute sample offsets and weights that create a glowing effect.
        /// </summary>
        private void SetBlurParameters( float dx, float dy, ref Vector2[] vSampleOffsets, ref float[] fSampleWeights)
        {
            fSampleWeights[0] = ComputeGaussian(0);
			vSampleOffsets[0] = new Vector2(0.0f);

            float totalWeight = fSampleWeights[0];
            for (int i = 0; i < 7; i ++ )
            {
                float weight = ComputeGaussian(i + 1);
                
                fSampleWeights[i * 2 + 1] = weight;
                fSampleWeights[i * 2 + 2] = weight;

                totalWeight += weight * 2;

                float scale = (i * 2 + 1.5f);

                Vector2 delta  = new Vector2( dx, dy ) * scale;

                vSampleOffsets[i * 2 + 1] = delta;
                vSampleOffsets[i * 2 + 2] = -delta;
            }

            for ( int i = 0; i < fSampleWeights.Length; i++ )
            {
                fSampleWeights[i] /= totalWeight; 
            }
        }

        /// <summary>
        /// Compute the Gaussian for n.
        /// </summary>
        /// <param name="n">Computes the Gaussian for n.</param>
        /// <returns>The Gaussian for n.</returns>
        private float ComputeGaussian( float n )
        {
            float theta = 2.0f;

            return (float) ( ( 1.0 / Math.Sqrt( 2 * Math.PI * theta ) ) *  
				Math.Exp( -( n * n ) / ( 2 * theta * theta ) ) );
        }
    }
}
