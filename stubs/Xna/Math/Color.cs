// Stand-in for XNA Framework 3.x: Color, a packed 32-bit colour (R in the low byte, then G, B, A).
using System;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>, IPackedVector
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b)
            : this(r, g, b, 255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            // XNA 3.x packs Color the other way round, with B in the low byte and R in the third,
            // matching the ARGB layout of SurfaceFormat.Color. Here R is the low byte and B the
            // third, so the packed value and GetHashCode differ from XNA. R, G, B, A and Equals
            // give the same results.
            packedValue = (uint)(r | (g << 8) | (b << 16) | (a << 24));
        }

        public Color(Vector3 vector)
            : this(new Vector4(vector, 1f))
        {
        }

        public Color(Vector4 vector)
        {
            packedValue = 0;
            PackFromVector4(vector);
        }

        public Color(Color rgb, float a)
            : this(rgb.R, rgb.G, rgb.B, ToByte(a))
        {
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(MathHelper.Clamp(value, 0f, 1f) * 255f);
        }

        public byte R { get { return (byte)packedValue; } }
        public byte G { get { return (byte)(packedValue >> 8); } }
        public byte B { get { return (byte)(packedValue >> 16); } }
        public byte A { get { return (byte)(packedValue >> 24); } }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public void PackFromVector4(Vector4 vector)
        {
            packedValue = new Color(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W)).packedValue;
        }

        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0); } }
        public static Color BurlyWood { get { return new Color(222, 184, 135); } }

        public bool Equals(Color other)
        {
            return packedValue == other.packedValue;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return packedValue.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }
    }
}
