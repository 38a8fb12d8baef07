/*
 * Grayscale post pass that only loads its effect and leaves parameter binding and drawing to the
 * base pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Burst.Graphics
{
    public class TGrayScalePass : TRenderPass
    {
        public TGrayScalePass(TRenderManager renderManager)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//GrayScalePass");
        }

        public TGrayScalePass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget)
            : base(renderManager, srcTexture, renderTarget)
        {
            // Both constructors load the same effect after the base constructor has run.
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//GrayScalePass");
        }

        protected override void BindEffectParameters()
        {
            // Adds nothing, so only the base bindings apply.
            base.BindEffectParameters();
        }
    }
}
