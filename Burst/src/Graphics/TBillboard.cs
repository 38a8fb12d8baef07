/*
 * Holds the state of one sprite: position, previous position, size, colour, a normal with rotation
 * in W, spin rates and texture index. It can copy that state into a vertex record.
 */
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    public class TBillboard
    {
        /// <summary>
        /// Set once at construction; ResetValues leaves it unchanged.
        /// </summary>
        public int mIndex;
        public Vector3 mPosition;
        public Vector3 mLastPosition;
        public Vector2 mSize;
        public Vector4 mColor;

        /// <summary>
        /// W holds the rotation angle, which the billboard system advances from the spin rates.
        /// </summary>
        public Vector4 mNormalAndRotation;
        public float mAngularVelocity;
        public float mAngularAcceleration;
        
        public float mTextureIndex;
        
        public bool mIsActive = true;
        


        public TBillboard(int index, Vector3 position, Vector4 color, Vector2 size)
        {
            mIndex = index;
            mPosition = position;
            mColor = color;
            mSize = size;
            mLastPosition = position;
            mNormalAndRotation = Vector4.Zero;
        }

        public TBillboard(int index, Vector3 position, Vector4 normal, Vector4 color, Vector2 size)
        {
            mIndex = index;
            mPosition = position;
            mColor = color;
            mSize = size;
            mLastPosition = position;
            mNormalAndRotation = normal;
        }


        /// <summary>
        /// Normal, spin, active flag and index are left untouched, so a caller reusing a billboard
        /// must set them itself.
        /// </summary>
        public void ResetValues(ref Vector3 position, ref Vector4 color, ref Vector2 size, float textureIndex)
        {
            mPosition = position;
            mColor = color;
            mSize = size;
            mLastPosition = position;
            mTextureIndex = textureIndex;
        }

        /// <summary>
        /// Size goes into Z and W of mTexCoordAndSize; X and Y are left as they were for the caller
        /// to fill with the corner coordinate.
        /// </summary>
        public void CopyTo(ref TBillboardParticleBase particle)
        {
            particle.mPosition = mPosition;
            particle.mLastPosition = mLastPosition;
            particle.mColor = mColor;
            particle.mTexCoordAndSize.Z = mSize.X;
            particle.mTexCoordAndSize.W = mSize.Y;
            particle.mNormalAndRotation = mNormalAndRotation;
            particle.mTextureIndex = mTextureIndex;
        }
    }
}
