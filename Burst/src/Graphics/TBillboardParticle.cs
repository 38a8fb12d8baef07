/*
 * Simulates and renders camera-facing particle quads. TBillboardParticle holds per-particle motion
 * state and steps it each frame. TBillboardParticleSystem keeps live particles packed at the front
 * of mParticles and removes dead ones by swapping in the last live one. It then expands each
 * survivor into six copies of its TBillboardParticleBase vertex, one per corner of two triangles.
 * Draw sends that array straight to the device with the Billboard effect and blending set for
 * transparency. The inherited counters mAvailableStartIndex and mCurrentParticle change together
 * in AddParticle, Update and Reset.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    using VE = VertexElement;

    /// <summary>
    /// One billboard vertex, also the drawable state each TBillboardParticle carries.
    /// mTexCoordAndSize packs the corner texture coordinate in X,Y and the width and height in Z,W.
    /// </summary>
    public struct TBillboardParticleBase
    {
        #region Declare variables
        public Vector3 mPosition;
        public Vector4 mColor;
        public Vector4 mTexCoordAndSize;
        /// <summary>
        /// Position before the latest Update step. AddParticle starts it equal to the spawn
        /// position.
        /// </summary>
        public Vector3 mLastPosition;
        public Vector4 mNormalAndRotation;
        public float mTextureIndex;
        #endregion

        #region Constructor and Destructor
        public TBillboardParticleBase(Vector3 position, Vector4 color, Vector3 velocity)
        {
            this.mPosition = position;
            this.mColor = color;
            this.mTexCoordAndSize = new Vector4(0, 0, 1, 1);
            this.mLastPosition = velocity;
            this.mNormalAndRotation = Vector4.Zero;
            this.mTextureIndex = 0;
        }
        #endregion

        #region Overload operator
        public static bool operator !=(TBillboardParticleBase left, TBillboardParticleBase right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compares every field, including mTextureIndex, with exact float equality.
        /// </summary>
        public static bool operator ==(TBillboardParticleBase left, TBillboardParticleBase right)
        {
            return left.mPosition == right.mPosition && left.mColor == right.mColor &&
                   left.mTexCoordAndSize == right.mTexCoordAndSize && left.mLastPosition == right.mLastPosition &&
                   left.mNormalAndRotation == right.mNormalAndRotation && left.mTextureIndex == right.mTextureIndex;
        }
        #endregion

        public override bool Equals(object obj)
        {
            return this == (TBillboardParticleBase)obj;
        }

        /// <summary>
        /// XORs the hashes of the vector fields. Leaving mTextureIndex out still gives equal values
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return this.mPosition.GetHashCode() ^ this.mColor.GetHashCode() ^
                   this.mTexCoordAndSize.GetHashCode() ^ this.mLastPosition.GetHashCode() ^
                   this.mNormalAndRotation.GetHashCode();
        }

        public override string ToString()
        {
            return this.mPosition.ToString();
        }

        /// <summary>
        /// Field-by-field copy from a ref source. The system's Update uses it to fill each of the
        /// six vertex slots without passing the struct by value.
        /// </summary>
        public void Copy(ref TBillboardParticleBase particle)
        {
            this.mPosition = particle.mPosition;
            this.mColor = particle.mColor;
            this.mTexCoordAndSize = particle.mTexCoordAndSize;
            this.mLastPosition = particle.mLastPosition;
            this.mNormalAndRotation = particle.mNormalAndRotation;
            this.mTextureIndex = particle.mTextureIndex;
        }

        /// <summary>
        /// Offsets follow the field sizes in declaration order: position 0–11, color 12–27,
        /// mTexCoordAndSize 28–43, mLastPosition 44–55, mNormalAndRotation 56–71 and mTextureIndex
        /// 72–75, giving a 76-byte vertex. Reordering or resizing a field needs the matching offset
        /// and usage index changed here.
        /// </summary>
        public static readonly VertexElement[] VertexElements = {
            new VE(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VE(0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VE(0, 28, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VE(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VE(0, 56, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 2),
            new VE(0,72, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 3)
        };
    }

    public struct TBillboardParticle
    {
        #region Declare variables
        public TParticleEmitter mEmitter;
        public TBillboardParticleBase mParticleBase;
        public Vector3 mVelocity;
        public Vector3 mAcceleration;
        /// <summary>
        /// mLifeTime is the full span given at spawn. mCurrentLifeTime counts down from it, and
        /// reaching 0 or below marks the particle dead.
        /// </summary>
        public float mLifeTime;
        public float mCurrentLifeTime;
        #endregion

        private TBillboardParticle(TParticleEmitter emitter, TBillboardParticleBase particleBase, Vector3 velocity,
                                   Vector3 acceleration, float lifeTime)
        {
            this.mEmitter = emitter;
            this.mParticleBase = particleBase;
            this.mVelocity = velocity;
            this.mAcceleration = acceleration;
            this.mLifeTime = lifeTime;
            this.mCurrentLifeTime = lifeTime;
        }

        /// <summary>
        /// Returns false once the remaining life drops to 0 or below, before any movement.
        /// Otherwise velocity is advanced first and the new velocity moves the position. With
        /// acceleration (0,-10,0), zero velocity and dt 0.1, velocity becomes (0,-1,0) and Y drops
        /// by 0.1.
        /// </summary>
        public bool Update(float dt)
        {
            this.mCurrentLifeTime -= dt;
            if (this.mCurrentLifeTime <= 0)
            {
                return false;
            }

            // Saved before moving so the vertex carries both the previous and the current
            // position.
            this.mParticleBase.mLastPosition.X = this.mParticleBase.mPosition.X;
            this.mParticleBase.mLastPosition.Y = this.mParticleBase.mPosition.Y;
            this.mParticleBase.mLastPosition.Z = this.mParticleBase.mPosition.Z;

            this.mVelocity.X += this.mAcceleration.X * dt;
            this.mVelocity.Y += this.mAcceleration.Y * dt;
            this.mVelocity.Z += this.mAcceleration.Z * dt;

            this.mParticleBase.mPosition.X += this.mVelocity.X * dt;
            this.mParticleBase.mPosition.Y += this.mVelocity.Y * dt;
            this.mParticleBase.mPosition.Z += this.mVelocity.Z * dt;

            // While the emitter fades out, alpha falls and both size components grow linearly with
            // time. For example, FadeOutFactor 2 takes alpha from 1 to 0 in half a second.
            if (this.mEmitter != null && this.mEmitter.IsFadeOut)
            {
                this.mParticleBase.mColor.W -= dt * this.mEmitter.FadeOutFactor;
                this.mParticleBase.mTexCoordAndSize.Z += dt * this.mEmitter.FadeOutExpandFactor;
                this.mParticleBase.mTexCoordAndSize.W += dt * this.mEmitter.FadeOutExpandFactor;
            }
            return true;
        }
    }


    /// <summary>
    /// A fixed-capacity billboard system. mParticles[0..mAvailableStartIndex) are alive, and
    /// mBaseParticles holds six vertices per particle, so it is sized mMaxParticle * 6.
    /// </summary>
    public class TBillboardParticleSystem : TParticleSystem
    {
        #region Declare variables
        private TBillboardParticleBase[] mBaseParticles;
        private TBillboardParticle[] mParticles;

        /// <summary>
        /// Corner texture coordinates for a particle's six vertices. They form the triangles
        /// (0,0),(0,1),(1,0) and (0,1),(1,0),(1,1), which together cover the unit square.
        /// </summary>
        public static Vector2[] sBillboardTexcoords =
        {
            new Vector2(0, 0), new Vector2(0, 1), new Vector2(1,0),
            new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1)
        };

        /// <summary>
        /// Their setters also push these values to the effect's IsTrailMode and TrailLength
        /// parameters.
        /// </summary>
        private bool mIsTrailMode = false;
        private float mTrailLength = 1.0f;
        #endregion

        #region Constructor and Desctructor
        /// <summary>
        /// The base constructor runs first and sets mMaxParticle, which sizes both arrays here. The
        /// loaded effect is cloned, so parameters written by this system do not touch the instance
        /// ContentManager caches for other users. Setting IsTrailMode through its property pushes
        /// the initial false to the effect.
        /// </summary>
        public TBillboardParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager) //base first
        {
            this.mVertexDeclaration = new VertexDeclaration(this.mGraphicsDevice, TBillboardParticleBase.VertexElements);
            this.mBaseParticles = new TBillboardParticleBase[this.mMaxParticle * 6];
            this.mParticles = new TBillboardParticle[this.mMaxParticle];

            //Load effect
            this.mEffect = this.mContentManager.Load<Effect>("Effect//Billboard").Clone(this.mGraphicsDevice);
            this.mEffect.Parameters["Texture"].SetValue(this.mTexture);
            this.IsTrailMode = false;
        }

        /// <summary>
        /// Same setup as the other constructor, with the capacity taken from maxParticle.
        /// </summary>
        public TBillboardParticleSystem(GraphicsDevice graphicsDevice, ContentManager contentManager, int maxParticle)
            : base(graphicsDevice, contentManager, maxParticle)
        {
            this.mVertexDeclaration = new VertexDeclaration(this.mGraphicsDevice, TBillboardParticleBase.VertexElements);
            this.mBaseParticles = new TBillboardParticleBase[this.mMaxParticle * 6];
            this.mParticles = new TBillboardParticle[this.mMaxParticle];

            //Load effect
            this.mEffect = this.mContentManager.Load<Effect>("Effect//Billboard").Clone(this.mGraphicsDevice);
            this.mEffect.Parameters["Texture"].SetValue(this.mTexture);
            this.IsTrailMode = false;
        }
        #endregion

        /// <summary>
        /// Runs in three steps: step and compact the particles, update the emitters, then rebuild
        /// the vertex array for every particle alive after the emitters ran.
        /// </summary>
        public override void Update(float dt)
        {
            //update particle
            int i = 0;
            while (i < this.mAvailableStartIndex)
            {
                if (this.mParticles[i].Update(dt))
                {
                    ++i;
                }
                else
                {
                    // Swap-remove: the last live particle fills the dead slot and i is not
                    // advanced, so the moved particle is stepped in this same pass. With live
                    // slots A,B,C and B dead, C moves into slot 1, the count drops to 2 and C is
                    // updated next. The vacated last slot has its life zeroed.
                    this.mParticles[i] = this.mParticles[this.mAvailableStartIndex - 1];
                    this.mParticles[--this.mAvailableStartIndex].mCurrentLifeTime = 0;
                    --this.mCurrentParticle;
                }
            }

            //Update emitter
            foreach (TParticleEmitter particleEmitter in this.mEmitters)
            {
                particleEmitter.Update(dt);
            }

            //当纹理的纹理坐标会变化时特别，必须每帧更新
            for (int particleIndex = 0; particleIndex < this.mAvailableStartIndex; ++particleIndex)
            {
                // Each particle becomes six vertices that differ only in the corner coordinate
                // written to X,Y. Z,W keep the particle's size.
                for (int j = 0; j < 6; ++j)
                {
                    int id = (particleIndex * 6) + j;
                    this.mBaseParticles[id].Copy(ref mParticles[particleIndex].mParticleBase);
                    this.mBaseParticles[id].mTexCoordAndSize.X = sBillboardTexcoords[j].X;
                    this.mBaseParticles[id].mTexCoordAndSize.Y = sBillboardTexcoords[j].Y;
                }
            }
        }

        /// <summary>
        /// Issues one DrawUserPrimitives call per effect pass as a triangle list with two triangles
        /// per particle. For example, 10 live particles give 60 vertices and 20 triangles.
        /// </summary>
        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            // Returns before touching device state when nothing is alive.
            if (this.mAvailableStartIndex == 0)
            {
                return;
            }

            this.mGraphicsDevice.VertexDeclaration = this.mVertexDeclaration;
            //Setup Effect parameter
            this.mEffect.Parameters["View"].SetValue(view);
            this.mEffect.Parameters["Projection"].SetValue(projection);
            this.mEffect.Parameters["LightDirection"].SetValue(TRenderManager.sSunDirection);
            this.mEffect.Parameters["LightColor"].SetValue(TRenderManager.sSunColor.ToVector3());

            // Depth is tested but not written, so overlapping translucent billboards don't hide
            // each other, and culling is off so both windings show. The states changed here are
            // set back afterwards: alpha blending off, depth writes on and counter-clockwise
            // culling.
            this.mGraphicsDevice.RenderState.AlphaBlendEnable = true;
            this.mGraphicsDevice.RenderState.SourceBlend = this.mSourceBlend;
            this.mGraphicsDevice.RenderState.DestinationBlend = this.mDestinationBlend;
            this.mGraphicsDevice.RenderState.AlphaTestEnable = false;
            this.mGraphicsDevice.RenderState.DepthBufferEnable = true;
            this.mGraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            this.mGraphicsDevice.RenderState.CullMode = CullMode.None;
            {
                this.mEffect.Begin(SaveStateMode.SaveState);
                for (int i = 0; i < this.mEffect.CurrentTechnique.Passes.Count; ++i)
                {
                    this.mEffect.CurrentTechnique.Passes[i].Begin();
                    {
                        this.mGraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                                this.mBaseParticles, 0, this.mAvailableStartIndex * 2);
                    }
                    this.mEffect.CurrentTechnique.Passes[i].End();
                }
                this.mEffect.End();
            }
            this.mGraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.mGraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            this.mGraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        //Add particle
        public override void AddParticle(TParticleEmitter emitter, ref Vector3 position, ref Vector4 color,
                                         float size, ref Vector3 velocity, ref Vector3 acceleration, float lifeTime)
        {
            // Writes into the first free slot, then advances both counters; when the system is
            // full the particle is dropped. mTextureIndex is left as the slot holds it, which lets
            // the textureIndex overload set it beforehand.
            if (!this.HasAvailableParticle())
            {
                return;
            }
            this.mParticles[this.mAvailableStartIndex].mParticleBase.mPosition = position;
            this.mParticles[this.mAvailableStartIndex].mParticleBase.mColor = color;
            this.mParticles[this.mAvailableStartIndex].mParticleBase.mLastPosition = position; //可能不准确
            this.mParticles[this.mAvailableStartIndex].mParticleBase.mTexCoordAndSize.Z = size;
            this.mParticles[this.mAvailableStartIndex].mParticleBase.mTexCoordAndSize.W = size;

            this.mParticles[this.mAvailableStartIndex].mVelocity = velocity;
            this.mParticles[this.mAvailableStartIndex].mAcceleration = acceleration;
            this.mParticles[this.mAvailableStartIndex].mLifeTime = lifeTime;
            this.mParticles[this.mAvailableStartIndex].mCurrentLifeTime = lifeTime;
            this.mParticles[this.mAvailableStartIndex].mEmitter = emitter;
            ++this.mCurrentParticle;
            ++this.mAvailableStartIndex;
        }

        public override void AddParticle(TParticleEmitter emitter, ref Vector3 position, ref Vector4 color,
                                         float size, float angularSpeed, ref Vector3 velocity, ref Vector3 acceleration,
                                         float lifeTime)
        {
            this.AddParticle(emitter, ref position, ref color, size, ref velocity, ref acceleration, lifeTime);
        }

        public override void AddParticle(TParticleEmitter emitter, ref Vector3 position, ref Vector4 color,
                                         float size, float angularSpeed, ref Vector3 velocity, ref Vector3 acceleration,
                                         float lifeTime,
                                         int textureIndex)
        {
            // The capacity check comes first so the texture index is never written past the end of
            // mParticles. It then sets the index in the slot that the forwarded call is about to
            // fill.
            if (!this.HasAvailableParticle()) return;
            this.mParticles[this.mAvailableStartIndex].mParticleBase.mTextureIndex = textureIndex;
            this.AddParticle(emitter, ref position, ref color, size, ref velocity, ref acceleration, lifeTime);
        }


        /// <summary>
        /// Reallocates both arrays at the same capacity and zeroes the counters, discarding every
        /// particle at once.
        /// </summary>
        public override void Reset() //Warning: this function not release the used particle yet
        {
            this.mBaseParticles = new TBillboardParticleBase[mMaxParticle * 6];
            this.mParticles = new TBillboardParticle[mMaxParticle];
            this.mCurrentParticle = 0;
            this.mAvailableStartIndex = 0;
        }

        #region Properties
        public Texture2D BillboardTexture
        {
            get
            {
                return this.mTexture;
            }

            set
            {
                // Draw never binds mTexture itself, so the value must reach the effect's Texture
                // parameter here.
                this.mTexture = value;
                this.mEffect.Parameters["Texture"].SetValue(mTexture);
            }
        }

        #region billboard property(temporary)
        public bool IsTrailMode
        {
            get
            {
                return this.mIsTrailMode;
            }

            set
            {
                this.mIsTrailMode = value;
                this.mEffect.Parameters["IsTrailMode"].SetValue(mIsTrailMode);
            }
        }

        public float TrailLength
        {
            get
            {
                return this.mTrailLength;
            }

            set
            {
                this.mTrailLength = value;
                this.mEffect.Parameters["TrailLength"].SetValue(mTrailLength);
            }
        }
        #endregion

        #endregion
    }
}
