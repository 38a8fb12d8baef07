/*
 * Renders one pass of a 9-tap Gaussian blur from a source texture into a render target, along X or
 * Y as chosen by Horizontal. Tap offsets and weights come from Helper.Gaussian.Fill on the CPU.
 * They are uploaded only when mDirtyWeights is set, so repeated renders reuse them. The Mean,
 * StandardDeviation and Amplitude setters set that flag whenever their value changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    public class TGaussianBlur9x9 : TRenderPass
    {
        /// <summary>
        /// Indices into mEffectParameters, so their order must match the array built in the
        /// constructor.
        /// </summary>
        private enum TParam { SourceTexture, Offsets, Weights, ShaderIndex }
        #region Declare variables
        EffectParameter[] mEffectParameters;
        private float mMean;
        private float mStandardDeviation = 2.0f;
        private float mAmplitude = 2.0f;
        private bool mHorizontal = true;
        Vector2 mTargetDimensions = new Vector2();
        bool mDirtyWeights = true;
        float[] mWeights = new float[9];
        float[] mOffsets = new float[9];
        #endregion

        public TGaussianBlur9x9(TRenderManager renderManager) : base(renderManager)
        {
            //Load effect
            this.mEffect = this.mRenderManager.ContentManager.Load<Effect>("Effect/HDR/GaussianBlur9x9");
            this.mEffectParameters = new EffectParameter[4] { 
                this.mEffect.Parameters["SourceTexture"], this.mEffect.Parameters["Offsets"], 
                this.mEffect.Parameters["Weights"], this.mEffect.Parameters["ShaderIndex"] };
        }

        protected override void BindEffectParameters()
        {
            ; //no other parameters need yet
        }

        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
            this.mEffectParameters[(int)TParam.SourceTexture].SetValue(srcTexture);
            // The offset step is one texel of the target, e.g. 1/512 for a 512-pixel-wide target
            // in horizontal mode. Target size and step are read only on recalculation. A later
            // target of another size, or a change to Horizontal alone, keeps the existing offsets
            // until a Gaussian parameter changes.
            if (this.mDirtyWeights)
            {
                GetTargetDimensions(renderTarget, out this.mTargetDimensions);
                //计算高斯权值和偏移量
                //注意这里只计算一次采样偏移量和权值，2个pass可重用
                if (mHorizontal)
                {
                    Helper.Gaussian.Fill(ref this.mOffsets, 1.0f / this.mTargetDimensions.X, ref this.mWeights,
                                        this.mMean, this.mStandardDeviation, this.mAmplitude);
                }
                else
                {
                    Helper.Gaussian.Fill(ref this.mOffsets, 1.0f / this.mTargetDimensions.Y, ref this.mWeights,
                                         this.mMean, this.mStandardDeviation, this.mAmplitude);
                }
                this.mEffectParameters[(int)TParam.Weights].SetValue(this.mWeights);
                this.mEffectParameters[(int)TParam.Offsets].SetValue(this.mOffsets);
                this.mDirtyWeights = false;
            }
            // The target is cleared to black before drawing. Afterwards render target 0 is set
            // back to the back buffer so later drawing does not land in this target.
            this.mGraphicsDevice.SetRenderTarget(0, renderTarget);
            this.mGraphicsDevice.Clear(Color.Black);
            this.Render();

            this.mGraphicsDevice.SetRenderTarget(0, null);
        }

        public bool Horizontal
        {
            get
            {
                return this.mHorizontal;
            }

            set
            {
                this.mHorizontal = value;
                this.mEffectParameters[(int)TParam.ShaderIndex].SetValue(this.mHorizontal ? 0 : 1);
            }
        }

        public float StandardDeviation
        {
            get
            {
                return this.mStandardDeviation;
            }

            set
            {
                // Compared before assigning, so setting the same value keeps the cached weights;
                // Amplitude and Mean follow the same rule.
                if (this.mStandardDeviation != value)
                {
                    this.mDirtyWeights = true;
                }
                this.mStandardDeviation = value;
            }
        }

        public float Amplitude
        {
            get
            {
                return this.mAmplitude;
            }

            set
            {
                if (this.mAmplitude != value)
                {
                    this.mDirtyWeights = true;
                }
                this.mAmplitude = value;
            }
        }

        public float Mean
        {
            get
            {
                return this.mMean;
            }

            set
            {
                if (this.mMean != value)
                {
                    this.mDirtyWeights = true;
                }
                this.mMean = value;
            }
        }
    }
}
