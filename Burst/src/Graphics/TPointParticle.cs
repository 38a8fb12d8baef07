/*
 * Simulates one point particle, wrapping the vertex data in mParticleBase with velocity,
 * acceleration, lifetime and angular speed. Update ages the particle and returns false once it has
 * expired. Otherwise it integrates motion, applies the emitter's fade-out and expansion, and
 * advances rotation.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Burst.Graphics
{
    //--------------------------------------------------------------
    // TPointParticle
    //--------------------------------------------------------------
    public struct TPointParticle
    {
        public TParticleEmitter   mEmitter;
        public TPointParticleBase mParticleBase;
        public Vector3            mVelocity; 
        public Vector3            mAcceleration;
        public float              mLifeTime; 
        public float              mCurrentLifeTime; 
        public float              mAngularSpeed;

        /// <summary>
        /// The constructor is private, so code outside this struct gets instances through the
        /// default constructor and assigns the public fields itself. mAngularSpeed starts at 0.
        /// </summary>
        private TPointParticle(TParticleEmitter emitter, TPointParticleBase particleBase, Vector3 velocity, Vector3 acceleration, float lifeTime)
        {
            this.mEmitter         = emitter;
            this.mParticleBase    = particleBase;
            this.mVelocity        = velocity;
            this.mAcceleration    = acceleration;
            this.mLifeTime        = lifeTime;
            this.mCurrentLifeTime = lifeTime;
            this.mAngularSpeed    = 0;
        }
        
        public bool Update(float dt)
        {
            // The particle expires before it moves. For example, with 0.05 remaining and dt 0.1
            // the remaining life becomes -0.05 and Update returns false.
            mCurrentLifeTime -= dt;
            
            if(mCurrentLifeTime <= 0)
            {
                return false;
            }
            // set velocity accordeing to acceleration
            mVelocity += mAcceleration * dt;

            // update the position
            mParticleBase.mPosition.X += mVelocity.X * dt;
            mParticleBase.mPosition.Y += mVelocity.Y * dt;
            mParticleBase.mPosition.Z += mVelocity.Z * dt;
           
            if(mEmitter != null && mEmitter.IsFadeOut)
            {
                // Alpha is capped by the remaining lifetime, so it fades to 0 over the last
                // second. With 0.4 remaining, alpha is at most 0.4.
                mParticleBase.mColor.W = Math.Min(mCurrentLifeTime, mParticleBase.mColor.W - dt * mEmitter.FadeOutFactor);

                mParticleBase.mSize += dt * mEmitter.FadeOutExpandFactor;
            }

            if(mEmitter != null && mEmitter.HasRotation)
            {
                // Position W holds the rotation angle, which grows by mAngularSpeed * dt on each
                // update.
                mParticleBase.mPosition.W += mAngularSpeed * dt;
            }

            return true;
        }
    }
}
