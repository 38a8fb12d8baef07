/*
 * Runs a render pass through the effect loaded from "Effect/HDR/AddRGB", which takes two input
 * textures. The second texture is assigned beforehand through OtherTexture. The first is passed to
 * Render together with the target. Render binds the source texture and its size, redirects drawing
 * to the target, clears it to black, draws through the base class's Render() and then restores the
 * back buffer. Effect parameters keep their last value, so OtherTexture has to be assigned before
 * the first Render.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    //------------------------------------------------------------------- 
    // TAddRGBPass 
    //------------------------------------------------------------------- 
    public class TAddRGBPass : TRenderPass
    {
        /// <summary>
        /// Indices into mEffectParameters, which must follow the order of the array built in the
        /// constructor. SourceTextureSize therefore maps to the effect's "SourceDimensions", and
        /// OtherTextureSize maps to "TargetDimensions".
        /// </summary>
        private enum TParam : int
        {
            SourceTexture = 0,
            OtherTexture  = 1,
            SourceTextureSize = 2,
            OtherTextureSize  = 3
        }

        /// <summary>
        /// Parameter handles are looked up once by name in the constructor, so Render and
        /// OtherTexture do no string lookups per call.
        /// </summary>
        private EffectParameter[] mEffectParameters = null;
        //------------------------------------------------------------------- 
        // constructor
        //------------------------------------------------------------------- 
        public TAddRGBPass(TRenderManager renderManager) : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect/HDR/AddRGB");

            mEffectParameters = new EffectParameter[]
            {
               mEffect.Parameters["SourceTexture1"],
               mEffect.Parameters["SourceTexture2"],
               mEffect.Parameters["SourceDimensions"],
               mEffect.Parameters["TargetDimensions"]
            };
        }
        
        //------------------------------------------------------------------- 
        // Protected method
        //------------------------------------------------------------------- 
        protected override void BindEffectParameters()
        {
            
        }
        
        //------------------------------------------------------------------- 
        // Public methods
        //------------------------------------------------------------------- 
        public override void Render(Texture2D srcTexture, RenderTarget2D renderTarget)
        {
            mEffectParameters[(int)TParam.SourceTexture].SetValue(srcTexture);
            // The size is passed as floats, so a 1280x720 source gives (1280, 720).
            mEffectParameters[(int)TParam.SourceTextureSize].SetValue(new Vector2(srcTexture.Width, srcTexture.Height));

            // Drawing goes to slot 0 of renderTarget until it is set back to null below, which
            // returns drawing to the back buffer and lets renderTarget be read as a texture
            // afterwards.
            mGraphicsDevice.SetRenderTarget(0, renderTarget);
            
            // Clearing to black first means pixels the draw does not touch end up black rather
            // than holding the target's previous contents.
            mGraphicsDevice.Clear(Color.Black);

            Render();
            
            mGraphicsDevice.SetRenderTarget(0, null);
        }
        
        //-------------------------------------------------------------------
        // Properties
        //-------------------------------------------------------------------
        public Texture2D OtherTexture
        {
            get
            { 
                return mEffectParameters[(int)TParam.OtherTexture].GetValueTexture2D();
            }
            set
            { 
                mEffectParameters[(int)TParam.OtherTexture].SetValue(value);
                // The size is read from value, so assigning null throws a NullReferenceException
                // here, after the texture parameter has already been set.
                mEffectParameters[(int)TParam.OtherTextureSize].SetValue(new Vector2(value.Width, value.Height));
            }
        }
	}
}
