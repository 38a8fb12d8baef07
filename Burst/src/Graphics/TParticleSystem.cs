/*
 * Serves as an abstract base for particle systems. It holds the graphics device, content manager,
 * blend settings, depth flag, effect, texture and a list of emitters. Update passes the time step
 * to every attached emitter. The AddParticle overloads and Draw are empty here and are meant to be
 * overridden. mMaxParticle and mCurrentParticle track capacity and are zeroed by Reset, which also
 * runs whenever MaxParticle is assigned. The DiffuseTexture and TextureCount setters write
 * straight into mEffect, so an effect must be assigned before either setter is used.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
namespace Burst.Graphics
{
    //------------------------------------------------------------------------------
    // TParticleSystem
    //------------------------------------------------------------------------------
    public abstract class TParticleSystem : IDisposable
    {
        protected GraphicsDevice            mGraphicsDevice = null;
        protected ContentManager            mContentManager = null;

        /// <summary>
        /// The default blend is Max with SourceAlpha and One. These values are only stored and
        /// exposed through properties, and nothing in this class applies them to the device.
        /// </summary>
        protected BlendFunction             mBlendFunction      = BlendFunction.Max;
        protected Blend                     mSourceBlend        = Blend.SourceAlpha;
        protected Blend                     mDestinationBlend   = Blend.One;
        

        /// <summary>
        /// Dispose(true) calls Dispose on this field without a null check, so the declaration must
        /// be assigned before the system is disposed.
        /// </summary>
        protected VertexDeclaration         mVertexDeclaration = null;
        
        protected bool                      mIsDepthBufferEnabled = false;
                
        protected Effect                    mEffect = null;

        protected Texture2D                 mTexture = null;

        /// <summary>
        /// This field changes only through TextureCount, which also pushes the new value into the
        /// effect.
        /// </summary>
        private Point                       mTextureCount = Point.Zero;
        
        protected List<TParticleEmitter> mEmitters       = new List<TParticleEmitter>();
        
        /// <summary>
        /// The capacity is 10000 unless the three-argument constructor passes another value.
        /// </summary>
        protected int mMaxParticle       = 10000;
        /// <summary>
        /// Within this class only Reset changes these two counters, and it sets both to 0.
        /// </summary>
        protected int mAvailableStartIndex = 0;
        protected int mCurrentParticle     = 0;

        private bool  mIsDisposed = false;
        //--------------------------------------------------------------------------
        // Constructor
        //--------------------------------------------------------------------------
        protected TParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager)
        {
            this.mGraphicsDevice = graphicsDevice;
            this.mContentManager = contentManager;
        }

        /// <summary>
        /// maxParticle is stored unchecked. With 0, HasAvailableParticle returns false from the
        /// start. A negative value makes GetNumberOfAvailableParticles negative.
        /// </summary>
        protected TParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager, int maxParticle)
        {
            this.mGraphicsDevice = graphicsDevice;
            this.mContentManager = contentManager;
            this.mMaxParticle = maxParticle;
        }
        //--------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------
        public virtual void Update(float dt)
        {
            // Emitters are updated in the order they were added. An override that skips
            // base.Update stops the emitters from being updated.
            for(int i = 0; i < mEmitters.Count; ++i)
            {
                mEmitters[i].Update(dt);
            }
        }

        //--------------------------------------------------------------------------
        // Dispose
        //--------------------------------------------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose(true) is ignored. A call with disposing false does nothing and
            // leaves mIsDisposed false.
            if(!mIsDisposed)
            {    
                if(disposing)
                {
                    mVertexDeclaration.Dispose();
                
                    mIsDisposed = true;
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);

            // The finalizer is suppressed after cleanup so the object is not queued for
            // finalization.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Does nothing here. The matrices are passed by ref to avoid copying two 64-byte structs
        /// on each call.
        /// </summary>
        public virtual void Draw(ref Matrix view, ref Matrix projection)
        {

        }
        //-----------------------------------------------------------------------------
        // AddParticle
        //-----------------------------------------------------------------------------
        public virtual void AddParticle(TParticleEmitter emitter, ref Vector3 position, ref Vector4 color, float size, ref Vector3 velocity, ref Vector3 acceleration, float lifeTime)
        {

        }

        /// <summary>
        /// Same as the overload above, with an added angular speed.
        /// </summary>
        public virtual void AddParticle(TParticleEmitter emitter, 
                                                ref Vector3 position, 
                                                ref Vector4 color, 
                                                float size,                                       
                                                float angularSpeed,
                                                ref Vector3 velocity, 
                                                ref Vector3 acceleration, 
                                                float lifeTime)
        {

        }

        /// <summary>
        /// Same as the overload above, with an added integer texture index.
        /// </summary>
        public virtual void AddParticle(TParticleEmitter emitter, 
                                                ref Vector3 position, 
                                                ref Vector4 color, 
                                                float size,                                                  
                                                float angularSpeed,
                                                ref Vector3 velocity, 
                                                ref Vector3 acceleration, 
                                                float lifeTime,
                                                int   textureIndex)
        {

        }
     
        /// <summary>
        /// Zeroes only the counters. Emitters, effect and texture are untouched.
        /// </summary>
        public virtual void Reset()
        {
            mCurrentParticle = 0;
            mAvailableStartIndex = 0;
        }

        //-----------------------------------------------------------------------------
        // AddEmitter
        //-----------------------------------------------------------------------------
        public void AddEmitter(TParticleEmitter emitter)
        {
            // Attaching sets the emitter's back-reference to this system. Adding the same emitter
            // twice puts it in the list twice, so it is updated twice per Update.
            mEmitters.Add(emitter);           
            emitter.ParticleSystem = this;
        }
        //-----------------------------------------------------------------------------
        // RemoveEmitter
        //-----------------------------------------------------------------------------
        public void RemoveEmitter(TParticleEmitter emitter)
        {
            // The back-reference is cleared even if the emitter was not in the list. List.Remove
            // takes out only the first occurrence.
            emitter.ParticleSystem = null;
            mEmitters.Remove(emitter);
        }
        
        //-----------------------------------------------------------------------------
        // HasAvailableParticle
        //-----------------------------------------------------------------------------
        public bool HasAvailableParticle()
        {
            // The test is inequality rather than less-than, so it also returns true when
            // mCurrentParticle is above mMaxParticle.
            if(mCurrentParticle != mMaxParticle)
            {
                return true;
            }
            return false;
        }

        //-----------------------------------------------------------------------------
        // GetNumberOfAvailableParticles
        //-----------------------------------------------------------------------------
        public int GetNumberOfAvailableParticles()
        {
            // With the default cap of 10000 and 2500 particles counted, this returns 7500.
            return mMaxParticle - mCurrentParticle;
        }
        //-----------------------------------------------------------------------------
        // MaxParticle
        //-----------------------------------------------------------------------------
        public int MaxParticle
        {
            get
            {
                return mMaxParticle;
                
            }
            set
            {
                // Changing the cap also calls Reset, so both counters go back to 0 whatever the
                // previous count was.
                mMaxParticle = value;
                Reset();
            }
        }
        
        //-----------------------------------------------------------------------------
        // CurrentParticle
        //-----------------------------------------------------------------------------
        public int CurrentParticle
        {
            get
            {
                return mCurrentParticle;
            }
        }
        
        //-----------------------------------------------------------------------------
        // AlphaBlendFunction
        //-----------------------------------------------------------------------------
        public BlendFunction AlphaBlendFunction
        {
            get
            {
                return mBlendFunction;
            }
            set
            {
                mBlendFunction = value;
            }
        }

        //-----------------------------------------------------------------------------
        // SourceBlend
        //-----------------------------------------------------------------------------
        public Blend SrcBlend
        {
            get
            {
                return mSourceBlend;
            }
            set
            {
                mSourceBlend = value;
            }
        }

        //-----------------------------------------------------------------------------
        // DestinationBlend
        //-----------------------------------------------------------------------------
        public Blend DestBlend
        {
            get
            {
                return mDestinationBlend;
            }
            set
            {
                mDestinationBlend = value;
            }
        }
        //-----------------------------------------------------------------------------
        // IsDepthBufferEnabled
        //-----------------------------------------------------------------------------
        public bool IsDepthBufferEnabled
        {
            get
            {
                return mIsDepthBufferEnabled;
            }
            set
            {
                mIsDepthBufferEnabled = value;
            }
        }

        //-----------------------------------------------------------------------------
        // CurrentEffect
        //-----------------------------------------------------------------------------
        public Effect CurrentEffect
        {
            get
            {
                return mEffect;
            }
            set
            {
                // Assigning a new effect does not re-send DiffuseTexture or TextureCount to it, so
                // those must be set again afterwards.
                mEffect = value;
            }
        }
        //-----------------------------------------------------------------------------
        // Texture
        //-----------------------------------------------------------------------------
        public Texture2D DiffuseTexture
        {
            get 
            { 
                return mTexture; 
            }
            set 
            { 
                mTexture = value;
                // This throws a NullReferenceException if mEffect is still null or if the effect
                // has no "particleTexture" parameter.
                mEffect.Parameters["particleTexture"].SetValue(mTexture);
            }
        }

        //-----------------------------------------------------------------------------
        // TextureCount 
        //-----------------------------------------------------------------------------
        public Point TextureCount
        {
            get
            {
                return mTextureCount;
            }
            set
            {
                mTextureCount = value;
                // Sent as floats, so Point(4, 2) becomes (4, 2) in the effect's "TextureCount"
                // parameter. The same null cases as DiffuseTexture apply.
                mEffect.Parameters["TextureCount"].SetValue(new Vector2(mTextureCount.X, mTextureCount.Y));
            }
        }
    }
}
