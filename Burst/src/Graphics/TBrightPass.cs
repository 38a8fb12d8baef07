/*
 * Extracts the bright parts of an image for the glow effect: the constructor caches six effect
 * parameters in an array indexed by a private enum, and properties bind the luminance texture,
 * exposure and threshold. Render binds the source texture and its size, works out the target size,
 * clears the target to black, draws with the base pass, then unbinds the target. The getters read
 * values back from the effect, so the effect is the only store of these settings.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Burst.Graphics
{
    /// <summary>
    /// BrightPassPost
    /// </summary>
    public class TBrightPass : TRenderPass
    {
        /// <summary>
        /// Private memebers
        /// </summary>
        private EffectParameter[] mEffectParameters;
        /// <summary>
        /// Refilled by GetTargetDimensions on every Render.
        /// </summary>
        private Vector2 mTargetDimensions;
        private Vector2 mSourceDimensions;

        /// <summary>
        /// For HDR Rendering
        /// Rescale the input image from [0.0, 1.0] to [-inf, inf]
        /// using the log-average luminance and a key value.
        /// Extract a Bright-Pass from the input image
        /// </summary>
        public TBrightPass(TRenderManager renderManager)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect/HDR/BrightPass");

            // The array order must match TParam, because every access casts the enum to an index.
            mEffectParameters = new EffectParameter[6] { 
                 mEffect.Parameters["TargetDimensions"],
                 mEffect.Parameters["SourceDimensions"],
                 mEffect.Parameters["SourceTexture"],
                 mEffect.Parameters["LuminanceTexture"],
                 mEffect.Parameters["Exposure"],
                 mEffect.Parameters["Threshold"]                   
            };
        }

        /// <summary>
        /// Set source texture
        /// </summary>
        private void SetSourceTexture(Texture2D value)
        {
            mEffectParameters[(int)TParam.SourceTexture].SetValue(value);

            // A null source gives 1×1 dimensions, so the shader never receives a zero size.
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

        /// <summary>
        /// Empty BindEffectParameters
        /// </summary>
        protected override void BindEffectParameters()
        {

        }

        /// <summary>
        /// Render
        /// </summary>
        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {

            // Source texture and size are bound before the target is set and cleared.
            SetSourceTexture(srcTexture);

            GetTargetDimensions(renderTarget, out mTargetDimensions);

            // Set Parameters
            mEffectParameters[(int)TParam.TargetDimension].SetValue(mTargetDimensions);

            // Begin pass
            mGraphicsDevice.SetRenderTarget(0, renderTarget);
            // Clearing to black leaves any pixel the pass does not write dark.
            mGraphicsDevice.Clear(Color.Black);
            // The parameterless base Render draws with mEffect into the current target.
            Render();

            // Removing Render Target
            mGraphicsDevice.SetRenderTarget(0, null);
        }
 
        /// <summary>
        /// Texture for Luminance
        /// </summary>
        public Texture2D LuminanceTexture
        {
            get
            {
                // Reads back from the effect parameter, since no field holds it.
                return mEffectParameters[(int)TParam.LuminanceTexture].GetValueTexture2D();
            }
            set
            {
                mEffectParameters[(int)TParam.LuminanceTexture].SetValue(value);
            }
        }

        /// <summary>
        /// Exposure
        /// </summary>
        public float Exposure
        {
            get
            {
                return mEffectParameters[(int)TParam.Exposure].GetValueSingle();
            }
            set
            {
                mEffectParameters[(int)TParam.Exposure].SetValue(value);
            }
        }

        /// <summary>
        /// Threshold
        /// </summary>
        public float Threshold
        {
            get
            {
                return mEffectParameters[(int)TParam.Threshold].GetValueSingle();
            }
            set
            {
                mEffectParameters[(int)TParam.Threshold].SetValue(value);
            }
        }
  

        #region Properties
        /// <summary>
        /// Effect Parameter index
        /// </summary>
        private enum TParam
        {
            /// <summary>
            /// Values index mEffectParameters, so their order must match the array built in the
            /// constructor.
            /// </summary>
            TargetDimension,
            SourceDimension,
            SourceTexture,
            LuminanceTexture,
            Exposure,
            Threshold
        }
        #endregion
    }
}
