// Stand-in for XNA Framework 3.x: the graphics enumerations the project uses.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Most of these enums declare only some of XNA's members, so values that XNA has but that are
    /// not listed here cannot be named.
    /// </summary>
    public enum Blend { Zero = 1, One = 2, SourceColor = 3, SourceAlpha = 5, InverseSourceAlpha = 6 }

    public enum BlendFunction { Add = 1, Max = 5 }

    public enum CompareFunction { Greater = 5, Always = 8 }

    public enum CullMode { None = 1, CullCounterClockwiseFace = 3 }

    public enum PrimitiveType { PointList = 1, LineList = 2, TriangleList = 4 }

    public enum SurfaceFormat { Color = 1, Single = 25, HalfSingle = 28, HalfVector2 = 29, HalfVector4 = 30 }

    public enum DepthFormat { Depth24 = 51, Depth24Stencil8 = 48, Depth24Stencil8Single = 50 }

    public enum MultiSampleType { None = 0 }

    public enum RenderTargetUsage { DiscardContents = 0, PreserveContents = 1 }

    public enum BufferUsage { None = 0 }

    public enum TextureAddressMode { Wrap = 1 }

    public enum TextureUsage { None = 0, Linear = 0x40000000 }

    public enum QueryUsages { None = 0 }

    public enum ResourceType { RenderTarget = 8 }

    public enum DeviceType { Hardware = 1 }

    public enum VertexElementFormat { Single = 0, Vector2 = 1, Vector3 = 2, Vector4 = 3, Color = 4 }

    public enum VertexElementMethod { Default = 0 }

    public enum VertexElementUsage { Position = 0, Normal = 3, PointSize = 4, TextureCoordinate = 5, Color = 10 }

    public enum IndexElementSize { SixteenBits = 0, ThirtyTwoBits = 1 }

    public enum SpriteBlendMode { AlphaBlend = 1 }

    public enum SpriteSortMode { Deferred = 0, Immediate = 1 }

    public enum SaveStateMode { None = 0, SaveState = 1 }

    [Flags]
    public enum SpriteEffects { None = 0 }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }
}
