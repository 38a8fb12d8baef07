using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;

namespace Burst.Graphics
{
    /// <summary>
    /// Manages creation of luminance chain render targets, rendering scene
    /// luminance into the chain, and calculating a luminance rolling average
    /// </summary>
    public sealed class TLuminanceChainPass : TRenderPass, IDisposable
    {
        #region Declaration Section


        /// <summary>
        /// Effect parameters for this pass
        /// </summary>
        public enum TParam : int
        {
            TargetDimension,
            SourceDimension,
            SourceTexture,
            ShaderIndex,
            LastLuminanceTexture,
            DeltaTime
        }

        private RenderTarget2D[] mLuminanceChain;

        /// <summary>
        /// Effect and parameters
        /// </summary>
        private EffectParameter[] mEffectParameters;

        // Cached effect parameters
        private Vector2 mTargetDimensions;
        private Vector2 mSourceDimensions;
        
        /// <summary>
        /// Last frame's luminance
        /// </summary>
        private Texture2D mLastLuminance;


        #endregion

        #region Constructor Section


        public TLuminanceChainPass(TRenderManager renderManager,int width, int height)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect/HDR/Luminance");

           
            // Cache the effect parameters
            mEffectParameters = new EffectParameter[]
            {
                mEffect.Parameters["TargetDimensions"],
                mEffect.Parameters["SourceDimensions"],
                mEffect.Parameters["SourceTexture"],
                mEffect.Parameters["ShaderIndex"],
                mEffect.Parameters["LastLuminanceTexture"],
                mEffect.Parameters["DeltaTime"],
                
            };


            //
            // Build the luminance chain
            // Starts with a 1x1 target, and uses a 1/3 step up to 1/4 of the image
            //

            // First find the size that's 1/4 the width and the height of the original
            int chainLength = 1;
            int minDimension = (int)MathHelper.Min(width / 4, height / 4);
            int currentSize = 1;

            // Then start at 1 and multiply by three until we hit the
            // minimum dimensionality
            while (currentSize < minDimension)
            {
                chainLength++;
                currentSize *= 3;
            }

            // Then step back we stepped one past in the loop by decrementing
            chainLength--;
            currentSize /= 3;

            // Finally, we'll build the chain of render textures
            mLuminanceChain = new RenderTarget2D[chainLength];
            for (int i = 0; i < chainLength; i++)
            {
                mLuminanceChain[i] = new RenderTarget2D(mRenderManager.GraphicsDevice,
                    currentSize,
                    currentSize,
                    1,
                    SurfaceFormat.Single);

                currentSize /= 3;
                
            }
            
        }


        #endregion

        #region Methods Section

        protected override void BindEffectParameters()
        {
      
        }

        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
            mEffect.CurrentTechnique = mEffect.Techniques["Luminance"];
            GetTargetDimensions(renderTarget, out mTargetDimensions);
            mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);
            SetShaderIndex(0);
            // Target the first luminance chain texture
            mGraphicsDevice.SetRenderTarget(0, mLuminanceChain[0]);
            GetTargetDimensions(mLuminanceChain[0], out mTargetDimensions);
            mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);
            SetSourceTexture(srcTexture);
            mGraphicsDevice.Clear(Color.Black);
            Render();
            mGraphicsDevice.SetRenderTarget(0, null);
            //
            // Sample log values down
            //
            SetShaderIndex(1);
            for (int i = 1; i < mLuminanceChain.Length; i++)
            {
                GetTargetDimensions(mLuminanceChain[i], out mTargetDimensions);
                mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

                mGraphicsDevice.SetRenderTarget(0, mLuminanceChain[i]);
                SetSourceTexture(mLuminanceChain[i - 1].GetTexture());
                mGraphicsDevice.Clear(Color.Black);
                Render();

                mGraphicsDevice.SetRenderTarget(0, null);
            }

            //
            // Finally, sample out of the log texture into the 1x1,
            // and adapt the luminance
            //
            if (mLastLuminance == null)
            {
                mGraphicsDevice.SetRenderTarget(0, renderTarget);
                GetTargetDimensions(renderTarget, out mTargetDimensions);
                mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);
                SetSourceTexture(mLuminanceChain[mLuminanceChain.Length - 1].GetTexture());
                mGraphicsDevice.Clear(Color.Black);
                Render();
                mGraphicsDevice.SetRenderTarget(0, null);
            }
            else
            {
                mGraphicsDevice.SetRenderTarget(0, renderTarget);
                GetTargetDimensions(renderTarget, out mTargetDimensions);
                mEffect.CurrentTechnique = mEffect.Techniques["AdaptLuminance"];
                mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);
                SetSourceTexture(mLuminanceChain[mLuminanceChain.Length - 1].GetTexture());
                // Grab the last luminance
                mEffectParameters[(int)TParam.LastLuminanceTexture].SetValue(mLastLuminance);
                mGraphicsDevice.Clear(Color.Black);
                Render();
                mGraphicsDevice.SetRenderTarget(0, null);
            }

            mLastLuminance = renderTarget.GetTexture();
        }

        private void SetSourceTexture(Texture2D value)
        {
            mEffectParameters[(int)TParam.SourceTexture].SetValue(value);
            if (value == null)
            {
                mSourceDimensions.X = 1;
                mSourceDimensions.Y = 1;
            }
            else
            {
                mSourceDimensions.X = value.Width;
                mSourceDimensions.Y = value.Height;
            }
            mEffectParameters[(int)TParam.SourceDimension].SetValue(mSourceDimensions);
        }

        #region IDisposable Members

        public void Dispose()
        {
            for (int i = 0; i < mLuminanceChain.Length; ++i )
            {
                mLuminanceChain[i].Dispose();
                mLuminanceChain[i] = null;
            }
            mLuminanceChain = null;
        }

        private void SetShaderIndex(int index)
        {
            mEffectParameters[(int)TParam.ShaderIndex].SetValue(index);
        }
        #endregion
        #endregion
    }
}
