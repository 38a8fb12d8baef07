/*
 * Depth-based fog pass that binds the scene and depth textures along with camera data, so the
 * shader can map depth back to positions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Burst.Scene;
namespace Burst.Graphics
{
    public class TFogPass : TRenderPass
    {
        public TFogPass(TRenderManager renderManager)
            : base(renderManager)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//FogPass");
        }

        public TFogPass(TRenderManager renderManager, Texture2D srcTexture, RenderTarget2D renderTarget)
            : base(renderManager, srcTexture, renderTarget)
        {
            mEffect = mRenderManager.ContentManager.Load<Effect>("Effect//FogPass");
        }

        protected override void BindEffectParameters()
        {
            mEffect.Parameters["SceneTexture"].SetValue(mRenderManager.SceneTexture);
            mEffect.Parameters["DepthTexture"].SetValue(mRenderManager.DepthTexture);

            TCamera c = mRenderManager.ActiveCamera;
            // XNA uses row vectors, so View times Projection maps world to clip space and its
            // inverse maps clip space back to world.
            Matrix invViewProjection = c.View * c.Projection;
            // Inverting in place uses the ref overload and so avoids a second matrix.
            Matrix.Invert(ref invViewProjection, out invViewProjection);

            mEffect.Parameters["InvViewProjection"].SetValue(invViewProjection);
            mEffect.Parameters["CameraCorners"].SetValue(new Vector4(c.Left, c.Right, c.Top, c.Bottom));
            // Near and far planes go in X and Y; Z and W are fixed at 0.5.
            mEffect.Parameters["CameraInfo"].SetValue(new Vector4(c.Near, c.Far, 0.5f, 0.5f));
        }

    }
}
