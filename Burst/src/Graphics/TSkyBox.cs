/*
 * Draws a sky box model around the active camera using a cube-map effect. Construction loads the
 * effect and model and attaches the effect to every mesh part. Draw fills in the transforms,
 * textures and eye position for that shared effect and then draws the meshes. The setters swap the
 * cube texture, distance or effect between frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Burst.Game;

namespace Burst.Graphics
{
    public class TSkyBox
    {
        private Model mModel;
        private Effect mEffect;
        private TextureCube mCubeTexture;

        private TBaseGame mGame;
        private Vector3 mDistance;

        private Texture2D mTexture;

        public TSkyBox(TBaseGame baseGame)
        {
            mGame = baseGame;
            mDistance = new Vector3(1000f);
            Init();
        }
        public TSkyBox(TBaseGame baseGame, string textureFileID)
        {
            mGame = baseGame;
            mCubeTexture = mGame.ContentManager.Load<TextureCube>(textureFileID);
            mDistance = new Vector3(1000f);
            Init();
        }
        public TSkyBox(TBaseGame baseGame, string textureFileID, float distance)
        {
            mGame = baseGame;
            mCubeTexture = mGame.ContentManager.Load<TextureCube>(textureFileID);
            mDistance = new Vector3(distance);
            Init();
        }

        private void Init()
        {
            // Every mesh part gets mEffect, so the parameters Draw writes on mEffect are the ones
            // used when the meshes draw.
            mEffect = mGame.ContentManager.Load<Effect>("Effect/Skybox_Effect");
            mModel = mGame.ContentManager.Load<Model>("SkyBox/SkyBox");

            for (int i = 0; i < mModel.Meshes.Count; i++)
                for (int j = 0; j < mModel.Meshes[i].MeshParts.Count; j++)
                    mModel.Meshes[i].MeshParts[j].Effect = mEffect;
        }

        public void Draw(ref Matrix view, ref Matrix projection)
        {
            Vector3 position = mGame.ActiveCamera.Position;

            // Scale first, then translate to the camera, so the box stays centered on the eye and
            // never comes closer; a distance of 1000 multiplies the model's local coordinates by
            // 1000 on each axis.
            Matrix world = Matrix.CreateScale(mDistance) * Matrix.CreateTranslation(position);

            mEffect.Parameters["World"].SetValue(world);
            mEffect.Parameters["View"].SetValue(view);
            mEffect.Parameters["Projection"].SetValue(projection);

            // Each texture is bound only when set; otherwise the effect keeps whatever value it
            // held before.
            if (mCubeTexture != null)
            {
                mEffect.Parameters["surfaceTexture"].SetValue(mCubeTexture);
            }
            if (mTexture != null)
            {
                mEffect.Parameters["ColorRampTexture"].SetValue(mTexture);
            }

            mEffect.Parameters["EyePosition"].SetValue(position);

            // Every mesh is drawn once for each pass in the current technique.
            for (int j = 0; j < mEffect.CurrentTechnique.Passes.Count; j++)
                for (int i = 0; i < mModel.Meshes.Count; i++)
                    mModel.Meshes[i].Draw();
        }

        public void SetCubeTexture(string textureFileID)
        {
            mCubeTexture = mGame.ContentManager.Load<TextureCube>(textureFileID);
        }

        public void SetDistance(float distance)
        {
            mDistance = new Vector3(distance);
        }

        /// <summary>
        /// Rebinds every mesh part, since Draw writes parameters only to mEffect; a replacement
        /// effect must expose the same parameter names that Draw sets.
        /// </summary>
        public void SetEffect(Effect effect)
        {
            mEffect = effect;
            for (int i = 0; i < mModel.Meshes.Count; i++)
                for (int j = 0; j < mModel.Meshes[i].MeshParts.Count; j++)
                    mModel.Meshes[i].MeshParts[j].Effect = mEffect;
        }

        public TextureCube CubeTexture
        {
            get { return mCubeTexture; }
            set { mCubeTexture = value; }
        }
        public Texture2D Texture
        {
            get { return mTexture; }
            set { mTexture = value; }
        }
        public Effect Effect
        {
            get { return mEffect; }
        }
    }
}
