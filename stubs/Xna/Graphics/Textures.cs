// Stand-in for XNA Framework 3.x: textures, render targets and the depth stencil buffer, which keep their sizes and formats and hold no pixels but those set.
namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        protected Texture(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }

    public class Texture2D : Texture
    {
        private byte[] data = new byte[0];

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            // This stub takes an array of any length and never checks it against Width and Height,
            // whereas XNA rejects data whose size does not match the texture.
            ResourceData.Write(ref this.data, 0, data, 0, data.Length, 0);
        }
    }

    public class TextureCube : Texture
    {
        public TextureCube(GraphicsDevice graphicsDevice, int size, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : base(graphicsDevice)
        {
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        protected RenderTarget(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public SurfaceFormat Format { get; private set; }
    }

    public class RenderTarget2D : RenderTarget
    {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, RenderTargetUsage.DiscardContents)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, MultiSampleType.None, 0, usage)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality, RenderTargetUsage.DiscardContents)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice, width, height, format)
        {
        }

        public Texture2D GetTexture()
        {
            // Nothing ever draws pixels, so the texture holds nothing drawn to this target, unlike
            // XNA's GetTexture.
            if (texture == null)
                texture = new Texture2D(GraphicsDevice, Width, Height, 1, TextureUsage.None, Format);
            return texture;
        }
    }

    public class DepthStencilBuffer : GraphicsResource
    {
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
            : this(graphicsDevice, width, height, format, MultiSampleType.None, 0)
        {
        }

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }
}
