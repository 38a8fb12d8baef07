/*
 * Spawns particles into an attached TParticleSystem. It emits either at its own position on a
 * timer or at one-shot points queued by callers. Update first flushes the queued points, then
 * counts down the optional timer armed by Enable, then runs the interval accumulator in Emit while
 * enabled. Every emission goes through EmitParticles, which chooses a shape from mEmitMode. Each
 * shape caps its batch at the system's free capacity and samples per-particle colour, life, size,
 * velocity, radius and spin between paired bounds. Nothing is emitted while ParticleSystem is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    public class TParticleEmitter
    {
        private TParticleSystem mParticleSystem;
        private Vector3 mPosition = Vector3.Zero;
        /// <summary>
        /// Time between timed bursts, in the same units as the dt passed to Update.
        /// </summary>
        private float mEmitInterval = 0.001f;
        private float mCurrentInterval;
        /// <summary>
        /// Particles per burst, reduced to the system's free capacity at emit time.
        /// </summary>
        private int mEmitCount = 10;
        /// <summary>
        /// Axis used by the ring, ring-spread and disk shapes, which build vectors perpendicular to
        /// it. The default Vector3.Backward is (0,0,1).
        /// </summary>
        private Vector3 mNormal = Vector3.Backward;
        private bool mIsFadeOut = false;
        private bool mHasRotation;
        private bool mUseTextureIndex;
        private int mMaxTextureIndex;
        /// <summary>
        /// The fade settings are only stored, copied and exposed here. AddParticle receives the
        /// emitter itself, so the particle system can read them.
        /// </summary>
        private float mFadeOutFactor = 0.2f;
        private float mFadeOutExpandFactor = 10;
        private bool mIsEnabled = true;
        private TEmitMode mEmitMode;

        /// <summary>
        /// When set, mEmitEnableTimer counts down in Update and switches emission off once it
        /// reaches zero.
        /// </summary>
        private bool mIsEmitTimeCounting;
        private float mEmitEnableTimer;

        private Color mStartColor = Color.Orange;
        private Color mEndColor = Color.Blue;

        /// <summary>
        /// Each numbered pair below gives the bounds for one per-particle random value. The value
        /// is chosen by GetFloat and then blended between the two bounds.
        /// </summary>
        private float mLife1 = 1.0f;
        private float mLife2 = 5.0f;

        private Vector3 mVelocity1 = Vector3.Left * 5;
        private Vector3 mVelocity2 = Vector3.Right * 5;

        private Vector3 mAcceleration = Vector3.Down;

        private float mSize1 = 0.1f;
        private float mSize2 = 1.0f;

        private float mRadius1 = 1.0f;
        private float mRadius2 = 3.0f;

        private float mAngularSpeed1 = 0.1f;
        private float mAngularSpeed2 = 1.1f;

        /// <summary>
        /// Points queued for a single burst each, flushed on the next Update that has a particle
        /// system.
        /// </summary>
        private List<Vector3> mEmitPositions = new List<Vector3>();

        /// <summary>
        /// Random生成種
        /// </summary>
        public static Random sRandom = new Random();

        public TParticleEmitter(Vector3 position)
        {
            mPosition = position;
        }

        /// <summary>
        /// Copies the settings and shares the same particle system. It does not copy the interval
        /// accumulator, the enable countdown or the queued points, so the copy starts with none
        /// pending.
        /// </summary>
        public TParticleEmitter(TParticleEmitter emitter)
        {
            this.mPosition = emitter.mPosition;
            this.mEmitInterval = emitter.mEmitInterval;
            this.mEmitCount = emitter.mEmitCount;
            this.mStartColor = emitter.mStartColor;
            this.mEndColor = emitter.mEndColor;
            this.mLife1 = emitter.mLife1;
            this.mLife2 = emitter.mLife2;
            this.mVelocity1 = emitter.mVelocity1;
            this.mVelocity2 = emitter.mVelocity2;
            this.mAcceleration = emitter.mAcceleration;
            this.mSize1 = emitter.mSize1;
            this.mSize2 = emitter.mSize2;
            this.mRadius1 = emitter.mRadius1;
            this.mRadius2 = emitter.mRadius2;
            this.mEmitMode = emitter.mEmitMode;
            this.mNormal = emitter.mNormal;
            this.mIsEnabled = emitter.mIsEnabled;
            this.mHasRotation = emitter.mHasRotation;
            this.mIsFadeOut = emitter.mIsFadeOut;
            this.mFadeOutFactor = emitter.mFadeOutFactor;
            this.mFadeOutExpandFactor = emitter.mFadeOutExpandFactor;
            this.mAngularSpeed1 = emitter.mAngularSpeed1;
            this.mAngularSpeed2 = emitter.mAngularSpeed2;
            this.mUseTextureIndex = emitter.mUseTextureIndex;
            this.mMaxTextureIndex = emitter.mMaxTextureIndex;
            this.mParticleSystem = emitter.mParticleSystem;
        }

        /// <summary>
        /// The emit mode, normal, radius, spin, rotation and texture settings keep their field
        /// defaults, and no particle system is attached.
        /// </summary>
        public TParticleEmitter(Vector3 position, float emitInterval, int emitCount,
                                Color startColor, Color endColor, float life1, float life2, Vector3 velocity1, Vector3 velocity2, Vector3 acceleration,
                                float size1, float size2)
        {
            mPosition = position;

            mEmitInterval = emitInterval;
            mEmitCount = emitCount;
            mStartColor = startColor;
            mEndColor = endColor;

            mLife1 = life1;
            mLife2 = life2;

            mVelocity1 = velocity1;
            mVelocity2 = velocity2;
            mAcceleration = acceleration;

            mSize1 = size1;
            mSize2 = size2;
        }

        /// <param name="dt">tick time</param>
        public void Update(float dt)
        {
            // Queued points fire even when the emitter is disabled. Without a system they stay
            // queued until one is attached.
            if (mEmitPositions.Count > 0 && mParticleSystem != null)
            {
                for (int i = 0; i < mEmitPositions.Count; i++)
                {
                    EmitParticles(mEmitPositions[i]);
                }

                // The list is cleared after the flush so that each queued point fires only once.
                mEmitPositions.Clear();
            }

            if (mIsEmitTimeCounting)
            {
                mEmitEnableTimer -= dt;
                // The timer is checked before Emit runs. With Enable(0.5) and dt 0.2, ticks one
                // and two emit (timer 0.3, then 0.1). On tick three the timer reaches -0.1, so the
                // emitter is disabled before it emits.
                if (mEmitEnableTimer <= 0.0f)
                {
                    mIsEnabled = false;
                    mIsEmitTimeCounting = false;
                }
            }

            if (mIsEnabled)
            {
                Emit(dt);
            }

        }

        /// <summary>
        /// Switches emission on and arms the countdown. Setting IsEnabled instead switches it on
        /// without any countdown.
        /// </summary>
        public void Enable(float time)
        {
            mIsEmitTimeCounting = true;
            mEmitEnableTimer = time;
            mIsEnabled = true;
        }

        public void AddEmitPoint(Vector3 position)
        {
            mEmitPositions.Add(position);
        }

        public void AddEmitPoint(ref Vector3 position)
        {
            mEmitPositions.Add(position);
        }

        private void Emit(float dt)
        {
            // The accumulator keeps growing while no system is attached, because the early return
            // skips the subtraction.
            mCurrentInterval += dt;
            if (mCurrentInterval < mEmitInterval || mParticleSystem == null)
            { return; }

            // Only one interval is subtracted, so there is at most one burst per tick. With
            // interval 0.001 and dt 0.016, the remainder grows by 0.015 each tick and a burst
            // fires on every tick.
            mCurrentInterval -= mEmitInterval;

            EmitParticles(ref mPosition);
        }

        private void EmitParticles(ref Vector3 position)
        {
            // A mode that matches none of these cases emits nothing.
            switch (mEmitMode)
            {
                case TEmitMode.PointMode:
                    EmitPoint(ref position);
                    break;
                case TEmitMode.SphereMode:
                    EmitSphere(ref position);
                    break;
                case TEmitMode.DiskMode:
                    EmitDisk(ref position);
                    break;
                case TEmitMode.RingMode:
                    EmitRing(ref position);
                    break;
                case TEmitMode.RingSpreadMode:
                    EmitRingSpread(ref position);
                    break;
            }
        }

        /// <summary>
        /// A List indexer returns a copy that cannot be passed by ref, so this overload takes the
        /// point by value and forwards a reference to its own parameter.
        /// </summary>
        private void EmitParticles(Vector3 position)
        {
            EmitParticles(ref position);
        }

        private void EmitPoint(ref Vector3 position)
        {
            // The cap is computed once before the loop. If the system is full, the loop runs zero
            // times.
            for (int i = 0, maxCreateCount = Math.Min(mEmitCount, mParticleSystem.GetNumberOfAvailableParticles()); i < maxCreateCount; i++)
            {
                Vector4 color = GetColor().ToVector4();
                Vector3 velocity = GetVelocity();

                EmitParticle(ref position, ref color, ref velocity, ref mAcceleration);
            }
        }

        private void EmitSphere(ref Vector3 position)
        {
            for (int i = 0, maxCreateCount = Math.Min(mEmitCount, mParticleSystem.GetNumberOfAvailableParticles()); i < maxCreateCount; i++)
            {
                int randomValue = 5;
                // Random.Next excludes its upper bound, so each axis is an integer from -5 to 4.
                // For example, (2,-5,4) with radius 2 gives velocity (4,-10,8). This shape ignores
                // the velocity bounds, and all particles start at the emit point.
                Vector3 radiusVelocity = new Vector3(sRandom.Next(-randomValue, randomValue), sRandom.Next(-randomValue, randomValue), sRandom.Next(-randomValue, randomValue));
                Vector4 color = GetColor().ToVector4();

                Vector3 velocity = radiusVelocity * GetRadius();

                EmitParticle(ref position, ref color, ref velocity, ref mAcceleration);
            }

        }

        /// <summary>
        /// リング方式で生成
        /// </summary>
        /// <param name="position"></param>
        private void EmitRing(ref Vector3 position)
        {
            for (int i = 0, maxCreateCount = Math.Min(mEmitCount, mParticleSystem.GetNumberOfAvailableParticles()); i < maxCreateCount; i++)
            {
                int randomValue = 2;

                Vector4 color = GetColor().ToVector4();

                // Jitters the axis by integers from -2 to 1 per axis, then crosses it with
                // mNormal. The result is perpendicular to the axis but not normalised. With axis
                // (0,0,1) and offsets (1,-2,0), the cross product is (2,1,0), and radius 1.5
                // places the particle at position plus (3,1.5,0).
                Vector3 normal = new Vector3(mNormal.X + sRandom.Next(-randomValue, randomValue), mNormal.Y + sRandom.Next(-randomValue, randomValue), mNormal.Z + sRandom.Next(-randomValue, randomValue));
                Vector3.Cross(ref mNormal, ref normal, out normal);

                float radius = GetRadius();
                // The offset is applied to a copy so that the caller's position stays the same for
                // every particle in the batch.
                Vector3 pos = position;
                pos.X += normal.X * radius;
                pos.Y += normal.Y * radius;
                pos.Z += normal.Z * radius;

                Vector3 velocity = GetVelocity();

                EmitParticle(ref pos, ref color, ref velocity, ref mAcceleration);
            }
        }

        /// <summary>
        /// リング方式の非対象版
        /// </summary>
        /// <param name="position"></param>
        private void EmitRingSpread(ref Vector3 position)
        {
            for (int i = 0, maxCreateCount = Math.Min(mEmitCount, mParticleSystem.GetNumberOfAvailableParticles()); i < maxCreateCount; i++)
            {
                int randomValue = 10;

                Vector4 color = GetColor().ToVector4();

                Vector3 normal = new Vector3(mNormal.X + sRandom.Next(-randomValue, randomValue), mNormal.Y + sRandom.Next(-randomValue, randomValue), mNormal.Z + sRandom.Next(-randomValue, randomValue));
                Vector3.Cross(ref mNormal, ref normal, out normal);
                // Normalising makes the sampled radius the exact speed of the perpendicular part.
                // The ring then forms from motion, because every particle starts at position and
                // moves outward with this velocity plus GetVelocity.
                normal.Normalize();
                float radius = GetRadius();
                normal.X *= radius;
                normal.Y *= radius;
                normal.Z *= radius;

                Vector3 velocity = GetVelocity();
                normal.X += velocity.X;
                normal.Y += velocity.Y;
                normal.Z += velocity.Z;

                EmitParticle(ref position, ref color, ref normal, ref mAcceleration);
            }
        }

        private void EmitDisk(ref Vector3 position)
        {
            for (int i = 0, maxCreateCount = Math.Min(mEmitCount, mParticleSystem.GetNumberOfAvailableParticles()); i < maxCreateCount; i++)
            {
                int randomValue = 10;

                Vector4 color = GetColor().ToVector4();

                // The integer jitter runs from -10 to 9 per axis. The cross product is scaled by
                // radius without normalising, so particles land at varying distances within the
                // plane through position that is perpendicular to mNormal.
                Vector3 normal = new Vector3(mNormal.X + sRandom.Next(-randomValue, randomValue), mNormal.Y + sRandom.Next(-randomValue, randomValue), mNormal.Z + sRandom.Next(-randomValue, randomValue));
                Vector3.Cross(ref mNormal, ref normal, out normal);

                float radius = GetRadius();
                normal.X *= radius;
                normal.Y *= radius;
                normal.Z *= radius;

                normal.X += position.X;
                normal.Y += position.Y;
                normal.Z += position.Z;

                Vector3 velocity = GetVelocity();

                EmitParticle(ref normal, ref color, ref velocity, ref mAcceleration);
            }
        }

        /// <summary>
        /// パーティクル生成
        /// </summary>
        /// <param name="position">位置</param>
        /// <param name="color">色</param>
        /// <param name="velocity">移動量</param>
        /// <param name="acceleration">加速度</param>
        private void EmitParticle(ref Vector3 position, ref Vector4 color, ref Vector3 velocity, ref Vector3 acceleration)
        {
            // The texture-index branch takes precedence over rotation. Next(1, max+1) picks from 1
            // to MaxTextureIndex inclusive, so 3 gives 1, 2 or 3. With a maximum of 0, Next(1,1)
            // returns 1.
            if (mUseTextureIndex)
            {
                mParticleSystem.AddParticle(this, ref position, ref color, GetSize(), GetAngularSpeed(),
                                            ref velocity, ref mAcceleration,
                                            GetLife(), (sRandom.Next(1, mMaxTextureIndex + 1)));
            }
            else if (!mHasRotation)
            {
                mParticleSystem.AddParticle(this, ref position, ref color, GetSize(),
                                            ref velocity, ref mAcceleration,
                                            GetLife());
            }
            else
            {
                mParticleSystem.AddParticle(this, ref position, ref color, GetSize(), GetAngularSpeed(),
                                            ref velocity, ref mAcceleration,
                                            GetLife());
            }
        }

        private float GetFloat()
        {
            // Returns a value from 0.01 to 1.00 in steps of 0.01, never 0. In the lerps, the
            // second bound can therefore be reached exactly but the first bound never can.
            return sRandom.Next(1, 101) * 0.01f;
        }

        /// <summary>
        /// 色取得
        /// </summary>
        /// <returns></returns>
        private Color GetColor()
        {
            // percent1 weights the start colour. With Orange and Blue and percent1 0.25, the
            // result is 25% orange and 75% blue. A pure start colour is possible, but a pure end
            // colour never is.
            float percent1 = GetFloat();
            float percent2 = 1 - percent1;

            Vector4 start = mStartColor.ToVector4();
            Vector4 end = mEndColor.ToVector4();
            Vector4 color = new Vector4(start.X * percent1 + end.X * percent2, start.Y * percent1 + end.Y * percent2,
                                        start.Z * percent1 + end.Z * percent2, start.W * percent1 + end.W * percent2);
            return new Color(color);
        }

        /// <summary>
        /// 寿命取得
        /// </summary>
        /// <returns></returns>
        private float GetLife()
        {
            float percent = GetFloat();
            // With the default bounds 1 and 5, a percent of 0.5 gives a life of 3.
            return MathHelper.Lerp(mLife1, mLife2, percent);
        }

        /// <summary>
        /// 速度取得
        /// </summary>
        /// <returns></returns>
        private Vector3 GetVelocity()
        {
            float percent1 = GetFloat();
            // percent1 weights mVelocity1. With the defaults Left*5 and Right*5, a percent of 0.5
            // gives zero velocity and a percent of 1 gives (-5,0,0).
            return (mVelocity1 * percent1) + (mVelocity2 * (1 - percent1));
        }

        private float GetSize()
        {
            float percent = GetFloat();
            return MathHelper.Lerp(mSize1, mSize2, percent);
        }

        private float GetRadius()
        {
            float percent = GetFloat();
            return MathHelper.Lerp(mRadius1, mRadius2, percent);
        }

        private float GetAngularSpeed()
        {
            float percent = GetFloat();
            return MathHelper.Lerp(mAngularSpeed1, mAngularSpeed2, percent);
        }
        #region プロパティ

        /// <summary>
        /// While this is null, both timed and queued emission are suspended.
        /// </summary>
        public TParticleSystem ParticleSystem
        {
            get { return mParticleSystem; }
            set { mParticleSystem = value; }
        }

        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public TEmitMode EmitMode
        {
            get { return mEmitMode; }
            set { mEmitMode = value; }
        }

        public bool IsFadeOut
        {
            get { return mIsFadeOut; }
            set { mIsFadeOut = value; }
        }

        public float FadeOutFactor
        {
            get { return mFadeOutFactor; }
            set { mFadeOutFactor = value; }
        }

        public float FadeOutExpandFactor
        {
            get { return mFadeOutExpandFactor; }
            set { mFadeOutExpandFactor = value; }
        }

        /// <summary>
        /// At most one burst fires per Update, so an interval shorter than dt does not add extra
        /// bursts.
        /// </summary>
        public float EmitInterval
        {
            get { return mEmitInterval; }
            set { mEmitInterval = value; }
        }

        public int EmitCount
        {
            get { return mEmitCount; }
            set { mEmitCount = value; }
        }

        public Color Color1
        {
            get { return mStartColor; }
            set { mStartColor = value; }
        }

        public Color Color2
        {
            get { return mEndColor; }
            set { mEndColor = value; }
        }

        public float Life1
        {
            get { return mLife1; }
            set { mLife1 = value; }
        }

        public float Life2
        {
            get { return mLife2; }
            set { mLife2 = value; }
        }

        public Vector3 Velocity1
        {
            get { return mVelocity1; }
            set { mVelocity1 = value; }
        }

        public Vector3 Velocity2
        {
            get { return mVelocity2; }
            set { mVelocity2 = value; }
        }

        public Vector3 Acceleration
        {
            get { return mAcceleration; }
            set { mAcceleration = value; }
        }

        public float Size1
        {
            get { return mSize1; }
            set { mSize1 = value; }
        }

        public float Size2
        {
            get { return mSize2; }
            set { mSize2 = value; }
        }

        /// <summary>
        /// Setting this to false during an Enable countdown leaves the countdown running until it
        /// expires.
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set { mIsEnabled = value; }
        }

        public float Radius1
        {
            get { return mRadius1; }
            set { mRadius1 = value; }
        }

        public float Radius2
        {
            get { return mRadius2; }
            set { mRadius2 = value; }
        }

        public Vector3 Normal
        {
            get { return mNormal; }
            set { mNormal = value; }
        }

        public bool HasRotation
        {
            get { return mHasRotation; }
            set { mHasRotation = value; }
        }

        public float AngularSpeed1
        {
            get { return mAngularSpeed1; }
            set { mAngularSpeed1 = value; }
        }

        public float AngularSpeed2
        {
            get { return mAngularSpeed2; }
            set { mAngularSpeed2 = value; }
        }

        /// <summary>
        /// Returns the live list, so adding to it has the same effect as AddEmitPoint.
        /// </summary>
        public List<Vector3> EmitPositions
        {
            get { return mEmitPositions; }
        }

        public bool UseTextureIndex
        {
            get { return mUseTextureIndex; }
            set { mUseTextureIndex = value; }
        }

        /// <summary>
        /// Read only when UseTextureIndex is true.
        /// </summary>
        public int MaxTextureIndex
        {
            get { return mMaxTextureIndex; }
            set { mMaxTextureIndex = value; }
        }
        #endregion
    }
}
