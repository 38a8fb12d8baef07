/*
 * Builds a multi-scale blur of a source texture. The source is halved into a four-level chain of
 * render targets, each level is drawn through the blur effect into a matching target, and the
 * blurred levels are then summed into the caller's render target through a 4x4 downsample pass
 * under additive blending. All intermediate targets are created once in the constructor for a
 * fixed source size.
 */
using System;
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Burst.Scene;
#endregion

namespace Burst.Graphics
{
    public class TGaussianBlur41x41 : TRenderPass, IDisposable
    {
        #region Private Fields
        private int mSrcWidth;
        private int mSrcHeight;
        /// <summary>
        /// Fixed number of halvings; matching entries of mBlurChain and mBlurTargets have the same
        /// size.
        /// </summary>
        private int mChainCount = 4;
        private RenderTarget2D[] mBlurChain;
        private RenderTarget2D[] mBlurTargets;
        private EffectParameter[] mEffectParameters;
        private Effect mDownScaleEffect;
        private EffectParameter mDownScaleSrcTextureParam;
        private TDownSample4x4 mDownSample4x4Pass;
        private TAddRGBPass mAddRGBPass;
        private RenderTarget2D mBlurResult;
        private bool mIsDisposed = false;
        #endregion

        #region Public Enum
        /// <summary>
        /// Values index mEffectParameters, so their order must match the array built in the
        /// constructor.
        /// </summary>
        public enum TParam
        {
            SourceTexture,
            SourceDimension
        }
        #endregion

        #region Construction and Destruction

        public TGaussianBlur41x41(TRenderManager renderManager, int srcWidth, int srcHeight, RenderTarget2D blurResult)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//GaussianBlur5x5");
            mEffectParameters = new EffectParameter[] { mEffect.Parameters["SourceTexture"], mEffect.Parameters["SourceDimension"] };
            mDownScaleEffect = mRenderManager.ContentManager.Load<Effect>("Effect//Texture2D");
            mDownScaleSrcTextureParam = mDownScaleEffect.Parameters["SourceTexture"];
            mSrcWidth = srcWidth;
            mSrcHeight = srcHeight;

            mBlurChain = new RenderTarget2D[mChainCount];
            mBlurTargets = new RenderTarget2D[mChainCount];
            for (int i = 0; i < mChainCount; ++i)
            {
                // Halving comes before creation, so level 0 is already half the source: 800x600
                // gives 400x300, 200x150, 100x75 and 50x37 with integer division. A source under
                // 16 pixels in a dimension would bring the last level down to zero in that
                // dimension.
                srcWidth /= 2;
                srcHeight /= 2;
                mBlurChain[i] = new RenderTarget2D(mRenderManager.GraphicsDevice, srcWidth, srcHeight, 1, SurfaceFormat.Color);
                mBlurTargets[i] = new RenderTarget2D(mRenderManager.GraphicsDevice, srcWidth, srcHeight, 1, SurfaceFormat.Color);
            }
            mDownSample4x4Pass = new TDownSample4x4(renderManager);
            mAddRGBPass = new TAddRGBPass(renderManager);
            mBlurResult = blurResult;
        }

        #endregion
        #region Private Methods

        protected override void BindEffectParameters()
        {
            
        }

        #endregion

        #region Public Methods
        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
            for (int i = 0; i < mChainCount; ++i)
            {
                mGraphicsDevice.SetRenderTarget(0, mBlurChain[i]);
                if (i == 0)
                {
                    mDownScaleSrcTextureParam.SetValue(srcTexture);
                }
                else
                {
                    // Each level after the first reads the previous level's texture, so levels
                    // must be drawn in order.
                    mDownScaleSrcTextureParam.SetValue(mBlurChain[i - 1].GetTexture());
                }
                mGraphicsDevice.Clear(Color.Black);
                Render(mDownScaleEffect);
                // Switching the target away lets XNA resolve its contents, so GetTexture on the
                // next level reads the finished image.
                mGraphicsDevice.SetRenderTarget(0, null);
            }
            
            for (int i = 0; i < mChainCount; ++i)
            {
                SetSourceTexture(mBlurChain[i].GetTexture());
                mGraphicsDevice.SetRenderTarget(0, mBlurTargets[i]);
                Render();
            }

            mGraphicsDevice.RenderState.AlphaBlendEnable = true;
            mGraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            // With Add, SourceColor and One, each draw adds src*src onto what is already there: a
            // source value of 0.5 adds 0.25, so faint blur contributes less than bright parts.
            mGraphicsDevice.RenderState.SourceBlend = Blend.SourceColor;
            mGraphicsDevice.RenderState.DestinationBlend = Blend.One;
            mGraphicsDevice.SetRenderTarget(0, renderTarget);
            // All four blurred levels are drawn into renderTarget in turn and summed by the blend
            // state above.
            for (int i = 0; i < mChainCount; ++i)
            {
                mDownSample4x4Pass.Render(mBlurTargets[i].GetTexture(), renderTarget);
            }
            mGraphicsDevice.SetRenderTarget(0, null);
            
        }

        private void SetSourceTexture(Texture2D value)
        {
            mEffectParameters[(int)TParam.SourceTexture].SetValue(value);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                // Both arrays are released only on the disposing path; the flag makes a second
                // Dispose call do nothing.
                if (disposing)
                {
                    
                    for (int i = 0; i < mChainCount; ++i)
                    {
                        mBlurChain[i].Dispose();
                        mBlurChain[i] = null;
                        mBlurTargets[i].Dispose();
                    } 
                    mBlurChain = null;
                    mIsDisposed = true;
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion 
         
        #endregion

    }
}
