/*
 * Point-sprite particle system that keeps live particles packed at the front of mParticles, below
 * mAvailableStartIndex, and mirrors their vertex data into mBaseParticles for drawing. AddParticle
 * fills the next free slot, Update advances each particle and removes finished ones by moving the
 * last live particle into the gap, and Draw submits the packed vertex array as a point list. Draw
 * saves the device's blend, depth and point sprite states, sets its own, and restores them
 * afterwards. Draw reads mBaseParticles, which Update refreshes, so Update runs between adding
 * particles and drawing them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    public class TPointParticleSystem : TParticleSystem
    {
        /// <summary>
        /// Vertex data handed to the device, refreshed from mParticles at the end of each Update.
        /// </summary>
        private TPointParticleBase[] mBaseParticles;
        /// <summary>
        /// Simulation state; only the first mAvailableStartIndex entries are live.
        /// </summary>
        private TPointParticle[] mParticles;

        
        /// <summary>
        /// Both constructors build the vertex declaration, size the arrays to mMaxParticle, and
        /// clone the loaded effect, so parameters set here do not change the effect instance the
        /// ContentManager caches for other callers.
        /// </summary>
        public TPointParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager) : base(graphicsDevice, contentManager)
        {
            mVertexDeclaration = new VertexDeclaration(mGraphicsDevice, TPointParticleBase.VertexElements);
            mBaseParticles = new TPointParticleBase[mMaxParticle];
            mParticles = new TPointParticle[mMaxParticle];
            mEffect = mContentManager.Load<Effect>("Effect//ScaledParticle").Clone(mGraphicsDevice);

            mEffect.Parameters["particleTexture"].SetValue(mTexture);
        }


        /// <summary>
        /// Same setup as the other constructor, with a caller-chosen capacity passed to the base.
        /// </summary>
        public TPointParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager, int maxParticle)
            : base(graphicsDevice, contentManager, maxParticle)
        {
            mVertexDeclaration = new VertexDeclaration(mGraphicsDevice, TPointParticleBase.VertexElements);
            mBaseParticles = new TPointParticleBase[mMaxParticle];
            mParticles = new TPointParticle[mMaxParticle];
            mEffect = mContentManager.Load<Effect>("Effect//ScaledParticle").Clone(mGraphicsDevice);

            mEffect.Parameters["particleTexture"].SetValue(mTexture);
        }


        /// <summary>
        /// A removal moves the last live particle into slot i and leaves i unchanged, so the moved
        /// particle is updated in the same pass. With live A, B, C and B finished at i = 1, C moves
        /// to slot 1, the count drops to 2, and C is then updated at i = 1.
        /// </summary>
        public override void Update(float dt)
        {
            for (int i = 0; i < mAvailableStartIndex; )
            {
                if(mParticles[i].Update(dt) == false)
                {
                    mParticles[i] = mParticles[mAvailableStartIndex - 1];
                    // Zeroes the lifetime of the vacated last slot while shrinking the live range.
                    mParticles[--mAvailableStartIndex].mCurrentLifeTime = 0.0f;

                    --mCurrentParticle;
                }
                else
                {
                    ++i;
                }
            }

            // Runs after culling, with the live counters already reduced.
            base.Update(dt);


            // Covers only the live range; Draw submits exactly these mAvailableStartIndex entries.
            for (int i = 0; i < mAvailableStartIndex; ++i)
            {
                mBaseParticles[i].Copy(ref mParticles[i].mParticleBase);
            }
        }


        /// <summary>
        /// When HasAvailableParticle reports no room, the particle is dropped without error.
        /// Otherwise the slot at mAvailableStartIndex gets the position as a Vector4 with w = 0 and
        /// a current lifetime starting at the full lifeTime, and both counters grow.
        /// </summary>
        public override void AddParticle(TParticleEmitter emitter, ref Vector3 position, ref Vector4 color, float size, ref Vector3 velocity, ref Vector3 acceleration, float lifeTime)
        {
            if (!HasAvailableParticle())
                return;

            mParticles[mAvailableStartIndex].mParticleBase.mPosition = new Vector4(position, 0);
            mParticles[mAvailableStartIndex].mParticleBase.mColor = color;
            mParticles[mAvailableStartIndex].mParticleBase.mSize = size;

            mParticles[mAvailableStartIndex].mVelocity = velocity;
            mParticles[mAvailableStartIndex].mAcceleration = acceleration;
            mParticles[mAvailableStartIndex].mLifeTime = lifeTime;
            mParticles[mAvailableStartIndex].mCurrentLifeTime = lifeTime;
            // This overload takes no spin, so angular speed is set to 0 to overwrite any value
            // left by the slot's previous occupant.
            mParticles[mAvailableStartIndex].mAngularSpeed = 0.0f;
            mParticles[mAvailableStartIndex].mEmitter = emitter;

            ++mCurrentParticle;
            ++mAvailableStartIndex;

        }


        /// <summary>
        /// Same as the other AddParticle, but with a caller-given angular speed.
        /// </summary>
        public override void AddParticle(TParticleEmitter emitter, ref Vector3 position, ref Vector4 color, float size, float angularSpeed, ref Vector3 velocity, ref Vector3 acceleration, float lifeTime)
        {
            if (!HasAvailableParticle())
                return;

            mParticles[mAvailableStartIndex].mParticleBase.mPosition = new Vector4(position, 0);
            mParticles[mAvailableStartIndex].mParticleBase.mColor = color;
            mParticles[mAvailableStartIndex].mParticleBase.mSize = size;

            mParticles[mAvailableStartIndex].mVelocity = velocity;
            mParticles[mAvailableStartIndex].mAcceleration = acceleration;
            mParticles[mAvailableStartIndex].mLifeTime = lifeTime;
            mParticles[mAvailableStartIndex].mCurrentLifeTime = lifeTime;
            mParticles[mAvailableStartIndex].mAngularSpeed = angularSpeed;
            mParticles[mAvailableStartIndex].mEmitter = emitter;

            ++mCurrentParticle;
            ++mAvailableStartIndex;

        }


        /// <summary>
        /// After the base reset, both arrays are replaced with new ones of mMaxParticle entries,
        /// dropping all particle data.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            mBaseParticles = new TPointParticleBase[mMaxParticle];
            mParticles = new TPointParticle[mMaxParticle];
        }


        /// <summary>
        /// With nothing live, returns before touching device state.
        /// </summary>
        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            if (mAvailableStartIndex == 0)
                return;

            RenderState renderState = mGraphicsDevice.RenderState;

            // Originals are captured first so they can be put back after drawing.
            bool originalPointSpriteEnable = renderState.PointSpriteEnable;
            bool originalAlphaBlendEnable = renderState.AlphaBlendEnable;
            BlendFunction originalAlphaBlendOperation = renderState.AlphaBlendOperation;
            Blend originalSourceBlend = renderState.SourceBlend;
            Blend originalDestinationBlend = renderState.DestinationBlend;
            bool originalDepthBufferWriteEnable = renderState.DepthBufferWriteEnable;
            bool originalDepthBufferEnable = renderState.DepthBufferEnable;

            // Each state is written only when it differs from the wanted value.
            if (renderState.PointSpriteEnable != true)
                renderState.PointSpriteEnable = true;
            if (renderState.AlphaBlendEnable != true)
                renderState.AlphaBlendEnable = true;
            if (renderState.AlphaBlendOperation != mBlendFunction)
                renderState.AlphaBlendOperation = mBlendFunction;
            if (renderState.SourceBlend != mSourceBlend)
                renderState.SourceBlend = mSourceBlend;
            if (renderState.DestinationBlend != mDestinationBlend)
                renderState.DestinationBlend = mDestinationBlend;
            if (originalDepthBufferEnable != mIsDepthBufferEnabled)
                renderState.DepthBufferEnable = mIsDepthBufferEnabled;
            // Depth testing follows mIsDepthBufferEnabled, but depth writes are off for the whole
            // draw.
            if (originalDepthBufferWriteEnable)
                renderState.DepthBufferWriteEnable = false;

            renderState.PointSpriteEnable = true;
            // PointSizeMax is not among the saved states and stays at 256 after this call.
            renderState.PointSizeMax = 256.0f;

            mGraphicsDevice.VertexDeclaration = mVertexDeclaration;
            mEffect.Parameters["Projection"].SetValue(projection);
            // Receives the larger viewport side, for example 1280 for a 1280x720 viewport.
            mEffect.Parameters["ViewportHeight"].SetValue(Math.Max(mGraphicsDevice.Viewport.Width, mGraphicsDevice.Viewport.Height));
            // Only view and projection are combined, so particle positions are taken as
            // world-space positions.
            mEffect.Parameters["WorldViewProj"].SetValue(view * projection);

            mEffect.Begin();
            for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; ++i)
            {
                mEffect.CurrentTechnique.Passes[i].Begin();

                // One point per live particle, read straight from mBaseParticles.
                mGraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, mBaseParticles, 0, mAvailableStartIndex);

                mEffect.CurrentTechnique.Passes[i].End();
            }
            mEffect.End();

            if (mGraphicsDevice.RenderState.PointSpriteEnable != originalPointSpriteEnable)
                mGraphicsDevice.RenderState.PointSpriteEnable = originalPointSpriteEnable;

            if (mGraphicsDevice.RenderState.AlphaBlendEnable != originalAlphaBlendEnable)
                mGraphicsDevice.RenderState.AlphaBlendEnable = originalAlphaBlendEnable;

            if (mGraphicsDevice.RenderState.AlphaBlendOperation != originalAlphaBlendOperation)
                mGraphicsDevice.RenderState.AlphaBlendOperation = originalAlphaBlendOperation;

            if (mGraphicsDevice.RenderState.SourceBlend != originalSourceBlend)
                mGraphicsDevice.RenderState.SourceBlend = originalSourceBlend;

            if (mGraphicsDevice.RenderState.DestinationBlend != originalDestinationBlend)
                mGraphicsDevice.RenderState.DestinationBlend = originalDestinationBlend;

            // Restored only when it was changed, using the same test as when it was set.
            if (originalDepthBufferEnable != mIsDepthBufferEnabled)
                mGraphicsDevice.RenderState.DepthBufferEnable = originalDepthBufferEnable;

            if (mGraphicsDevice.RenderState.DepthBufferWriteEnable != originalDepthBufferWriteEnable)
                mGraphicsDevice.RenderState.DepthBufferWriteEnable = originalDepthBufferWriteEnable;
            // After the restores, point sprites are switched off whatever their original value
            // was.
            mGraphicsDevice.RenderState.PointSpriteEnable = false;
        }
    }
}
