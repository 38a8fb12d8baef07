/*
 * Draws a dome model around the camera with an effect that colours it from a ramp texture. The
 * model, effect and parameter handles are loaded once in the constructor. Each Draw recentres the
 * dome on the camera and scales it to Radius, and the Radius and RampTexture setters write
 * straight into the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace Burst.Graphics
{
    public class TSkyDome
    {
        #region Fields

        GraphicsDevice mGraphicsDevice;
        ContentManager mContentManager;

        Model mModel;
        Effect mEffect;

        EffectParameter mWorldParameter;
        EffectParameter mRampTextureParameter;
        EffectParameter mRadiusParameter;

        Matrix mWorld;

        /// <summary>
        /// Draw treats this as the mesh's own size and scales it by mRadius / mBaseRadius, which is
        /// 10 with the defaults.
        /// </summary>
        readonly float mBaseRadius = 100.0f;
        float mRadius = 1000.0f;

        #endregion

        #region Constructors

        public TSkyDome(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            mGraphicsDevice = graphicsDevice;
            mContentManager = contentManager;

            mModel = mContentManager.Load<Model>("SkyDome/SkyDome");

            mEffect = mContentManager.Load<Effect>("Effect/SkyDome_RampColor");

            mWorldParameter = mEffect.Parameters["World"];
            mRampTextureParameter = mEffect.Parameters["ColorRampTexture"];
            mRadiusParameter = mEffect.Parameters["Radius"];
            mRadiusParameter.SetValue(mRadius);
        }

        #endregion

        #region Methods

        public void Draw(Vector3 cameraPosition)
        {
            Matrix.CreateTranslation(ref cameraPosition, out mWorld);

            // XNA multiplies row vectors, so the scale applies before the translation and the
            // camera position is not scaled. With Radius 1000, the dome is ten times larger and
            // stays centred on the camera.
            mWorldParameter.SetValue(Matrix.CreateScale(mRadius / mBaseRadius) * mWorld);

            TMaterial.DrawEffect(mGraphicsDevice, mModel, mEffect);
        }


        #endregion

        #region Properties

        public float Radius
        {
            get { return mRadius; }
            set 
            { 
                mRadius = value;
                mRadiusParameter.SetValue(mRadius);
            }
        }

        // Color ramp texture에는 아래의 컬러들이 하늘의 고도에 따라 순서대로 배치되어야 합니다.

        // sunrise / sunset / twilight colors
        // daytime colors
        // night colors
        public Texture2D RampTexture
        {
            set { mRampTextureParameter.SetValue(value); }
        }
        #endregion
    }
}
