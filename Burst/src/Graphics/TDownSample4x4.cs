using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
	/// <summary>
	/// A simple down-sampling pass. Shrinking an image to give it a blurred look.
	/// </summary>
    public class TDownSample4x4 : TRenderPass
    {
		/// <summary>
		/// Indices into the effect parameter array.
		/// </summary>
		private enum TParam
		{
			TargetDimension = 0,
			SourceDimension,
			SourceTexture
		}

		/// <summary>
		/// The effect parameters used to store the input to the effect.
		/// </summary>
		EffectParameter[] mEffectParameters;

		/// <summary>
		/// The target dimensions of the render target.
		/// </summary>
		Vector2 mTargetDimensions = new Vector2();

		/// <summary>
		/// The source dimensions.
		/// </summary>
		Vector2 mSourceDimensions = new Vector2();

		/// <summary>
		/// Constructs the render pass that can be used to down sample
		/// the source texture.
		/// </summary>
		/// <param name="renderManager">The render manager that manages this pass.</param>
        public TDownSample4x4(TRenderManager renderManager)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect/HDR/DownSample4x4");

			mEffectParameters = new EffectParameter[]
			{
				mEffect.Parameters["TargetDimensions"] ,
				mEffect.Parameters["SourceDimensions"] ,
				mEffect.Parameters["SourceTexture"] ,
			};
        }

		/// <summary>
		/// Set the source texture of the pass, also sets the source dimensions.
		/// </summary>
		/// <param name="value">The source texture.</param>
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
			mEffectParameters[(int)TParam.SourceDimension].SetValue(
				mSourceDimensions);
		}

		/// <summary>
		/// Bind effect states and create temporary parameters.
		/// <note>This will not call the effect's <code>Begin</code> and <code>End</code> methods.</note>
		/// </summary>
		protected override void BindEffectParameters()
		{
		}

		/// <summary>
		/// Down sample the source texture.
		/// </summary>
		/// <param name="srcTexture">The source texture.</param>
		/// <param name="renderTarget">The destination texture.</param>
        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
			SetSourceTexture(srcTexture);

			GetTargetDimensions( renderTarget, out mTargetDimensions );
			
			mEffectParameters[(int)TParam.TargetDimension].SetValue( 
				mTargetDimensions );

            mGraphicsDevice.SetRenderTarget(0, renderTarget);
            mGraphicsDevice.Clear(Color.Black);
            Render();
            mGraphicsDevice.SetRenderTarget(0, null);
        }
    }
}
