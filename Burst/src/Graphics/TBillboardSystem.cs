/*
 * Keeps a bounded pool of sprites in a live list plus a stack of removed ones for reuse, spins
 * active sprites in Update, and in Draw copies every active sprite into six vertices before
 * drawing them as two triangles each. The capacity fixes both the pool limit and the vertex array
 * size, so the vertex copy can never run past the array. The align mode, texture, trail mode and
 * trail length properties write straight into the cloned effect. Draw rebuilds all vertices from
 * current sprite state on every call, so changes made by Update or by callers show up on the next
 * draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Burst.Graphics
{
    /// <summary>
    /// A custom billboard system.
    /// </summary>
    public class TBillboardSystem : TParticleSystem
    {
        // Keep all the billboards in a list and free list!
        private List<TBillboard> mBillboards = new List<TBillboard>();
        /// <summary>
        /// Removed billboards are pushed here and popped by AddBillboard before any new one is
        /// allocated, so a reused billboard keeps the vertex index it got when created.
        /// </summary>
        private Stack<TBillboard> mFreeBillboards = new Stack<TBillboard>();

        private TAlignMode mAlignMode;


        /// <summary>
        /// Vertex array rebuilt on every Draw with six entries per billboard (two triangles);
        /// SetCapacity sizes it, so capacity 50 gives 300 vertices.
        /// </summary>
        private TBillboardParticleBase[] mBaseBillboards;
        private float mTrailLength = 1.0f;

        private bool mIsTrailMode;
        private float mAccumulatedTime;
        /// <summary>
        /// Set by UpdateBillboards to the number of billboards packed into mBaseBillboards; Draw
        /// uses it for the primitive count and to skip drawing when zero.
        /// </summary>
        private int mActiveBillboardCount;

        // Cashed value for all the technique names
        public static readonly string[] sTechniqueNames = { "Billboard",
                                                            "NormalAlignedBillboard"};

        /// <summary>
        /// Constructor for billboard system
        /// </summary>
        public TBillboardSystem(GraphicsDevice graphicsDevice, ContentManager contentManager)
            : base(graphicsDevice, contentManager)
        {
            SetCapacity(50);

            // The declaration comes from the same vertex layout that fills mBaseBillboards, so the
            // device reads the packed fields correctly.
            mVertexDeclaration = new VertexDeclaration(mGraphicsDevice, TBillboardParticleBase.VertexElements);

            // Cloning gives this system its own effect instance, so the texture, technique and
            // trail settings set here do not change the shared asset that ContentManager returns
            // to other loaders.
            mEffect = mContentManager.Load<Effect>("Effect//Billboard").Clone(mGraphicsDevice);
            // Going through the property also writes the flag into the effect, so the shader
            // starts from a known value.
            IsTrailMode = false;
        }

        /// <summary>
        /// Constructor for Billboard system
        /// </summary>
        public TBillboardSystem(GraphicsDevice graphicsDevice, ContentManager contentManager, int capacity)
            : base(graphicsDevice, contentManager)
        {
            SetCapacity(capacity);

            mVertexDeclaration = new VertexDeclaration(mGraphicsDevice, TBillboardParticleBase.VertexElements);

            mEffect = mContentManager.Load<Effect>("Effect//Billboard").Clone(mGraphicsDevice);
            IsTrailMode = false;
        }

        /// <summary>
        /// Override Update method
        /// </summary>
        public override void Update(float dt)
        {
            // Reset to zero by UpdateBillboards, so it holds the time since the last Draw.
            mAccumulatedTime += dt;

            for(int i = 0;i<mBillboards.Count;i++)
            {
                if(mBillboards[i].mIsActive)
                {
                    // Only spinning billboards do work; the W component of mNormalAndRotation
                    // holds the rotation angle.
                    if (mBillboards[i].mAngularVelocity != 0.0f ||
                        mBillboards[i].mAngularAcceleration != 0.0f)
                    {
                        // Update angular velocity first
                        mBillboards[i].mAngularVelocity += mBillboards[i].mAngularAcceleration * dt;
                        // Update angular given the angular velocity
                        mBillboards[i].mNormalAndRotation.W += mBillboards[i].mAngularVelocity * dt;
                    }
                }
            }
        }

        /// <summary>
        /// Override Draw method
        /// </summary>
        public override void Draw(ref Matrix view, ref Matrix projection)
        {

            // Vertices are packed before the count check, so a system with no active billboards
            // returns without touching render state.
            UpdateBillboards();

            if (mActiveBillboardCount < 1)
                return;

            mGraphicsDevice.VertexDeclaration = mVertexDeclaration;

            mEffect.Parameters["View"].SetValue(view);
            mEffect.Parameters["Projection"].SetValue(projection);
            mEffect.Parameters["LightDirection"].SetValue(TRenderManager.sSunDirection);
            mEffect.Parameters["LightColor"].SetValue( TRenderManager.sSunColor.ToVector3());

            // Blends with the system's blend factors and tests depth without writing it, so
            // sprites are hidden by scene geometry but not by each other; culling is off so quads
            // show from either side.
            mGraphicsDevice.RenderState.AlphaBlendEnable = true;
            mGraphicsDevice.RenderState.SourceBlend = mSourceBlend;
            mGraphicsDevice.RenderState.DestinationBlend = mDestinationBlend;
            mGraphicsDevice.RenderState.AlphaTestEnable = false;
            mGraphicsDevice.RenderState.DepthBufferEnable = true;
            mGraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            mGraphicsDevice.RenderState.CullMode = CullMode.None;

            mEffect.Begin();

            for (int i = 0; i < mEffect.CurrentTechnique.Passes.Count; i++)
            {
                EffectPass pass = mEffect.CurrentTechnique.Passes[i];
                pass.Begin();
                // Each billboard is two triangles, so the primitive count is twice the active
                // count, read from the start of the packed array.
                mGraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList,
                                                    mBaseBillboards, 0,
                                                    mActiveBillboardCount * 2);

                pass.End();
            }
            mEffect.End();

            // Only blending, alpha test and culling are put back; culling returns to
            // counter-clockwise.
            mGraphicsDevice.RenderState.AlphaBlendEnable = false;
            mGraphicsDevice.RenderState.AlphaTestEnable = false;
            mGraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(ref Vector3 position, ref Vector2 size)
        {
            // The shorter overloads fill in a zero normal and rotation, white colour and texture
            // index 0, then call the full overload.
            Vector4 normalAndRotation = Vector4.Zero;
            Vector4 color = Vector4.One;
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(Vector3 position, Vector2 size)
        {
            Vector4 normalAndRotation = Vector4.Zero;
            Vector4 color = Vector4.One;
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(Vector3 position, Vector2 size, Vector4 color)
        {
            Vector4 normalAndRotation = Vector4.Zero;
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(ref Vector3 position, ref Vector2 size, ref Vector4 color, float textureIndex)
        {
            Vector4 normalAndRotation = Vector4.Zero;
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, textureIndex);
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(Vector3 position, Vector4 normalAndRotation, Vector2 size)
        {
            Vector4 color = Vector4.One;
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(Vector3 position, Vector4 normalAndRotation, Vector2 size, Vector4 color)
        {
            return AddBillboard(ref position, ref normalAndRotation, ref size, ref color, 0);
        }

        /// <summary>
        /// Adding a new billboard
        /// </summary>
        public TBillboard AddBillboard(ref Vector3 position, ref Vector4 normalAndRotation, ref Vector2 size, ref Vector4 color, float textureIndex)
        {
            // Make sure we doen't end up with over max
            if (mBillboards.Count >= mMaxParticle)
                return null;

            // The full overload returns null when the pool holds mMaxParticle billboards, so
            // callers must check the result.
            TBillboard billboard = null;
            if (mFreeBillboards.Count > 0)
            {
                // A recycled billboard gets new position, colour, size and texture index through
                // ResetValues, the given normal and rotation, no spin, and is switched back on.
                billboard = mFreeBillboards.Pop();
                billboard.ResetValues(ref position, ref color, ref size, textureIndex);
                billboard.mNormalAndRotation = normalAndRotation;
                billboard.mAngularVelocity = billboard.mAngularAcceleration = 0.0f;
                billboard.mIsActive = true;
            }
            else
            {
                // New billboards take the next value of mAvailableStartIndex, which only ever
                // grows.
                billboard = new TBillboard(mAvailableStartIndex++, position, normalAndRotation, color, size);
                billboard.mTextureIndex = textureIndex;
            }

            // List order sets vertex order in Draw.
            mBillboards.Add(billboard);

            mCurrentParticle++;

            return billboard;
        }
        /// <summary>
        /// Remove a billboard from the system
        /// </summary>
        public void RemoveBillboard(TBillboard billboard)
        {
            // The billboard is switched off and kept for reuse; List.Remove searches the list, so
            // removal time grows with the live count.
            billboard.mIsActive = false;
            mFreeBillboards.Push(billboard);
            mBillboards.Remove(billboard);

            mCurrentParticle--;
        }

        /// <summary>
        /// Get a billboard by specifing the index
        /// </summary>
        public TBillboard GetBillboard(int index)
        {
            // The index is a position in the live list, which shifts after any removal.
            if (index < mBillboards.Count)
            {
                return mBillboards[index];
            }
            return null;
        }

        /// <summary>
        /// Update the billboards
        /// </summary>
        private void UpdateBillboards()
        {
            mActiveBillboardCount = 0;

            for (int i = 0; i < mBillboards.Count; i++)
            {
                if (mBillboards[i].mIsActive)
                {
                    // All six vertices carry the same billboard data and differ only in their
                    // corner texture coordinate; size travels in Z and W of mTexCoordAndSize.
                    for (int j = 0; j < 6; j++ )
                    {
                        // Active billboards are packed with no gaps: the third active one (count
                        // 2) fills indices 12 to 17 whatever its list position.
                        int index = mActiveBillboardCount * 6 + j;
                        mBaseBillboards[index].mPosition = mBillboards[i].mPosition;
                        mBaseBillboards[index].mColor = mBillboards[i].mColor;
                        mBaseBillboards[index].mLastPosition = mBillboards[i].mLastPosition;
                        mBaseBillboards[index].mNormalAndRotation = mBillboards[i].mNormalAndRotation;
                        mBaseBillboards[index].mTexCoordAndSize.Z =mBillboards[i].mSize.X;
                        mBaseBillboards[index].mTexCoordAndSize.W = mBillboards[i].mSize.Y;
                        mBaseBillboards[index].mTexCoordAndSize.X = TBillboardParticleSystem.sBillboardTexcoords[j].X;
                        mBaseBillboards[index].mTexCoordAndSize.Y = TBillboardParticleSystem.sBillboardTexcoords[j].Y;
                        mBaseBillboards[index].mTextureIndex = mBillboards[i].mTextureIndex;
                    }
                    mActiveBillboardCount++;
                }
            }

            // Packing marks a new frame, so the accumulated time starts again from zero.
            mAccumulatedTime = 0.0f;
        }

        /// <summary>
        /// Set new capability
        /// </summary>
        private void SetCapacity(int capacity)
        {
            mMaxParticle = capacity;
            // Each billboard needs six vertices, so capacity 10 allocates 60.
            mBaseBillboards = new TBillboardParticleBase[mMaxParticle * 6];
        }

        /// <summary>
        /// The align mode
        /// </summary>
        public TAlignMode AlignMode
        {
            set
            {
                mAlignMode = value;
                // The enum's integer value indexes sTechniqueNames, so 0 selects Billboard and 1
                // NormalAlignedBillboard; any other value throws IndexOutOfRangeException.
                mEffect.CurrentTechnique = mEffect.Techniques[sTechniqueNames[(int)mAlignMode]];
            }
            get
            {
                return mAlignMode;
            }
        }

        /// <summary>
        /// Number of active billboards
        /// </summary>
        public int ActiveBillboardCount
        {
            get
            {
                // Billboards waiting on the free stack are not in the live list.
                return mBillboards.Count;
            }
        }

        /// <summary>
        /// The texture of the billboard
        /// </summary>
        public Texture2D BillboardTexture
        {
            set
            {
                mTexture = value;
                // The texture is sent to the effect at once, so it must be set before the first
                // Draw.
                mEffect.Parameters["Texture"].SetValue(mTexture);
            }
            get
            {
                return mTexture;
            }
        }

        /// <summary>
        /// Turnon/Off the trail mode
        /// </summary>
        public bool IsTrailMode
        {
            set
            {
                mIsTrailMode = value;
                // The shader reads this flag on every draw; the constructor sets it to false.
                mEffect.Parameters["IsTrailMode"].SetValue(mIsTrailMode);
            }

            get
            {
                return mIsTrailMode;
            }
        }

        /// <summary>
        /// The length of the trail in seconds if it is a trail system
        /// </summary>
        public float TrailLength
        {
            set
            {
                mTrailLength = value;
                // Trail length in seconds is passed straight to the shader.
                mEffect.Parameters["TrailLength"].SetValue(mTrailLength);
            }

            get
            {
                return mTrailLength;
            }
        }
    }
}
