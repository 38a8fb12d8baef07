/*
 * Defines the per-vertex data of a point particle: position, color, point size and a data vector.
 * VertexElements describes this memory layout to the device. Equality and hashing are built on the
 * combined hash of all four fields.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Burst.Graphics
{
    //-------------------------------------------------------
    // TPointParticleBase
    //-------------------------------------------------------
    public struct TPointParticleBase
    {
        public Vector4 mPosition;
        public Vector4 mColor;

        public float mSize;

        public Vector4 mData;
        
        /// <summary>
        /// The byte offsets follow the field order: two 16-byte Vector4s at 0 and 16, the 4-byte
        /// size at 32 and the data vector at 36, for a stride of 52. Reordering the fields requires
        /// new offsets.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Color, 0),

            new VertexElement(0, 32, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.PointSize, 0),
            
            new VertexElement(0, 36, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };
        
        public TPointParticleBase(Vector4 position, Vector4 color, float size)
        {
            this.mPosition = position;
            this.mColor    = color;
            this.mSize     = size;

            // The data vector starts at zero because the constructor takes no value for it.
            this.mData     = Vector4.Zero;
        }
        
        public static bool operator !=(TPointParticleBase left, TPointParticleBase right)
        {
            // Equality is decided by GetHashCode alone, not by comparing the fields one by one.
            return left.GetHashCode() != right.GetHashCode();
        }

        public static bool operator ==(TPointParticleBase left, TPointParticleBase right)
        {
            return left.GetHashCode() == right.GetHashCode();
        }
        
        public override bool Equals(object obj)
        {
            // obj is cast directly, so a null obj or an object of another type throws instead of
            // returning false.
            return this == (TPointParticleBase)obj;
        }

        public override int GetHashCode()
        {
            // The four field hashes are combined with bitwise OR.
            return mPosition.GetHashCode() | mColor.GetHashCode() | mData.GetHashCode() | mSize.GetHashCode();
        }
        
        public override string ToString()
        {
            // Only the position is shown, and color, size and data are omitted.
            return mPosition.ToString();
        }

        /// <summary>
        /// The source is taken by ref so the 52-byte struct is not copied as an argument. All four
        /// fields are then copied into this instance.
        /// </summary>
        public void Copy(ref TPointParticleBase particle)
        {
            mPosition = particle.mPosition;
            mColor    = particle.mColor;
            mSize     = particle.mSize;
            mData     = particle.mData;
        }

    }
}
