// Stand-in for XNA Framework 3.x: vertex and index buffers that keep their data, vertex declarations and the vertex formats the project uses.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Copies elements into and out of a resource's bytes, one element every stride bytes (0: packed).</summary>
    internal static class ResourceData
    {
        internal static void Write<T>(ref byte[] store, int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            if (stride == 0)
                stride = size;
            int end = offsetInBytes + (elementCount - 1) * stride + size;
            // Growing the store lets a write larger than the size given at construction succeed,
            // whereas XNA rejects data that does not fit. For example, a 16-byte buffer given five
            // floats gets end = 0 + 4·4 + 4 = 20 and is resized to 20 bytes.
            if (elementCount > 0 && end > store.Length)
                Array.Resize(ref store, end);
            for (int i = 0; i < elementCount; i++)
                MemoryMarshal.AsBytes(data.AsSpan(startIndex + i, 1)).CopyTo(store.AsSpan(offsetInBytes + i * stride));
        }

        internal static void Read<T>(byte[] store, int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            if (stride == 0)
                stride = size;
            for (int i = 0; i < elementCount; i++)
                store.AsSpan(offsetInBytes + i * stride, size).CopyTo(MemoryMarshal.AsBytes(data.AsSpan(startIndex + i, 1)));
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        private byte[] data;

        /// <summary>
        /// The usage argument is ignored here, so GetData also works on a WriteOnly buffer, which
        /// XNA refuses with NotSupportedException.
        /// </summary>
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice)
        {
            data = new byte[sizeInBytes];
        }

        public int SizeInBytes { get { return data.Length; } }

        public void SetData<T>(T[] data) where T : struct
        {
            ResourceData.Write(ref this.data, 0, data, 0, data.Length, 0);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            GetData(0, data, 0, Math.Min(data.Length, this.data.Length / Unsafe.SizeOf<T>()), 0);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            ResourceData.Read(this.data, offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private byte[] data;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
            : base(graphicsDevice)
        {
            data = new byte[sizeInBytes];
            IndexElementSize = elementSize;
        }

        public IndexElementSize IndexElementSize { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            ResourceData.Write(ref this.data, 0, data, 0, data.Length, 0);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            ResourceData.Read(this.data, offsetInBytes, data, startIndex, elementCount, 0);
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
            : this()
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Stream { get; set; }
        public short Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementMethod VertexElementMethod { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }
        public byte UsageIndex { get; set; }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
            : base(graphicsDevice)
        {
            this.elements = (VertexElement[])elements.Clone();
        }

        public VertexElement[] GetVertexElements()
        {
            return (VertexElement[])elements.Clone();
        }

        public int GetVertexStrideSize(int stream)
        {
            int stride = 0;
            foreach (VertexElement element in elements)
            {
                if (element.Stream != stream)
                    continue;
                int size = element.VertexElementFormat == VertexElementFormat.Color ? 4
                    : 4 * ((int)element.VertexElementFormat + 1);
                stride = Math.Max(stride, element.Offset + size);
            }
            return stride;
        }
    }

    /// <summary>
    /// Unlike XNA's struct, this has no Position or Color fields, so Unsafe.SizeOf gives 1 rather
    /// than the 16 bytes its elements describe.
    /// </summary>
    public struct VertexPositionColor
    {
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionColorTexture(Vector3 position, Color color, Vector2 textureCoordinate)
        {
            Position = position;
            Color = color;
            TextureCoordinate = textureCoordinate;
        }
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static int SizeInBytes { get { return 32; } }
    }
}
