/*
 * A render pass that runs a tone-mapping effect from a source texture into a render target, with a
 * luminance texture and an exposure value supplied as effect parameters. The three parameters are
 * looked up once in the constructor and are read or written directly through the properties, so
 * BindEffectParameters has nothing left to do.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    public class TToneMapping : TRenderPass
    {
        enum TParam {SourceTexture, LuminanceTexture, Exposure};


        EffectParameter [] mEffectParameters;


        Vector2 mTargetDimensions;
        
        Vector2 mSourceDimensions;
        
        public TToneMapping(TRenderManager renderManager) : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect/HDR/ToneMapping");

			// The array order must match the TParam enum, since each access indexes the array by
			// the enum's value.
			mEffectParameters = new EffectParameter [3]
				{ mEffect.Parameters["SourceTexture"],
				  mEffect.Parameters["LuminanceTexture"],
				  mEffect.Parameters["Exposure"] };
		}

	    protected override void BindEffectParameters() {}
		


		/// <summary>
		/// Binds the target to slot 0 and clears it to black before the shared Render() call.
		/// Afterwards it sets slot 0 back to null, so later drawing goes to the back buffer.
		/// </summary>
		public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget) 
		{
			SetSourceTexture(srcTexture);
			GetTargetDimensions(renderTarget, out mTargetDimensions);

			mGraphicsDevice.SetRenderTarget(0, renderTarget);
			mGraphicsDevice.Clear(Color.Black);

			Render();

			mGraphicsDevice.SetRenderTarget(0, null);
		}


        void SetSourceTexture(Texture2D value)
        {
            mEffectParameters[(int)TParam.SourceTexture].SetValue(value);

            // A null source sets the dimensions to 1 by 1 rather than zero.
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
        }

        public Texture2D LuminanceTexture
        {
            get { return mEffectParameters[(int)TParam.LuminanceTexture].GetValueTexture2D(); }
            set { mEffectParameters[(int)TParam.LuminanceTexture].SetValue(value); }
        }

        public float Exposure
        {
            get { return mEffectParameters[(int)TParam.Exposure].GetValueSingle(); }
            set { mEffectParameters[(int)TParam.Exposure].SetValue(value); }
        }
         
    }
}
