// Stand-in for XNA Framework 3.x: the graphics device, which holds the states, targets and buffers set on it and draws no pixels.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : IDisposable
    {
        private readonly GraphicsAdapter adapter;
        private PresentationParameters presentationParameters;
        private readonly RenderTarget[] renderTargets = new RenderTarget[4];
        private GammaRamp gammaRamp = new GammaRamp();
        private List<string> frameText = new List<string>();
        private List<string> lastFrameText = new List<string>();

        /// <summary>Stand-in only: the primitives the device was asked to draw so far.</summary>
        public int PrimitivesDrawn;

        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
            this.adapter = adapter;
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            Vertices = new VertexStreamCollection();
            ApplyPresentationParameters(presentationParameters);
        }

        /// <summary>
        /// This stub has no Reset method and never raises DeviceReset, which XNA raises after the
        /// device has been reset.
        /// </summary>
        public event EventHandler DeviceReset;

        public PresentationParameters PresentationParameters { get { return presentationParameters; } }
        public DisplayMode DisplayMode { get { return adapter.CurrentDisplayMode; } }
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public IndexBuffer Indices { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        private void ApplyPresentationParameters(PresentationParameters pp)
        {
            presentationParameters = pp;
            Viewport = new Viewport { Width = pp.BackBufferWidth, Height = pp.BackBufferHeight, MaxDepth = 1f };
            DepthStencilBuffer = pp.EnableAutoDepthStencil
                ? new DepthStencilBuffer(this, pp.BackBufferWidth, pp.BackBufferHeight, pp.AutoDepthStencilFormat)
                : null;
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            renderTargets[renderTargetIndex] = renderTarget;
            if (renderTargetIndex == 0)
            {
                // As XNA does, setting a target resets the viewport to cover it (the back buffer for null).
                int width = renderTarget != null ? renderTarget.Width : presentationParameters.BackBufferWidth;
                int height = renderTarget != null ? renderTarget.Height : presentationParameters.BackBufferHeight;
                Viewport = new Viewport { Width = width, Height = height, MaxDepth = 1f };
            }
        }

        public RenderTarget GetRenderTarget(int renderTargetIndex)
        {
            return renderTargets[renderTargetIndex];
        }

        /// <summary>
        /// The calibrate argument is ignored, and the ramp is kept by reference, so later changes
        /// to it show in GetGammaRamp; XNA sends the ramp to the display hardware.
        /// </summary>
        public void SetGammaRamp(bool calibrate, GammaRamp ramp)
        {
            gammaRamp = ramp;
        }

        public GammaRamp GetGammaRamp()
        {
            return gammaRamp;
        }

        /// <summary>
        /// The Clear overloads do nothing here; XNA fills the target, depth or stencil buffer with
        /// the given values.
        /// </summary>
        public void Clear(Color color)
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void Clear(ClearOptions options, Vector4 color, float depth, int stencil)
        {
        }

        /// <summary>
        /// The draw calls only add primitiveCount to PrimitivesDrawn and ignore every other
        /// argument, rendering nothing, unlike XNA.
        /// </summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            PrimitivesDrawn += primitiveCount;
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
            PrimitivesDrawn += primitiveCount;
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
            PrimitivesDrawn += primitiveCount;
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) where T : struct
        {
            PrimitivesDrawn += primitiveCount;
        }

        internal void AddText(string line)
        {
            frameText.Add(line);
        }

        /// <summary>Ends the frame: the text drawn in it is written out unless it repeats the last frame's.</summary>
        public void Present()
        {
            bool same = frameText.Count == lastFrameText.Count;
            for (int i = 0; same && i < frameText.Count; i++)
                same = frameText[i] == lastFrameText[i];
            if (!same)
                foreach (string line in frameText)
                    Console.WriteLine(line);
            lastFrameText = frameText;
            frameText = new List<string>();
        }

        /// <summary>
        /// Nothing is released here; XNA frees the device and its resources on Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class GraphicsResource : IDisposable
    {
        protected GraphicsResource(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing only sets IsDisposed here; XNA also releases the resource and raises its
        /// Disposing event.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }

    public sealed class GraphicsAdapter
    {
        private static readonly GraphicsAdapter defaultAdapter = new GraphicsAdapter();
        /// <summary>
        /// A fixed 1280 by 720 mode at 60 Hz with Color format, where XNA reports the adapter's
        /// actual current display mode.
        /// </summary>
        private readonly DisplayMode currentDisplayMode = new DisplayMode(1280, 720, 60, SurfaceFormat.Color);

        private GraphicsAdapter()
        {
        }

        public static GraphicsAdapter DefaultAdapter { get { return defaultAdapter; } }
        public DisplayMode CurrentDisplayMode { get { return currentDisplayMode; } }

        /// <summary>The stand-in draws no pixels, so it accepts every format.</summary>
        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage, QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
        {
            return true;
        }

        /// <summary>
        /// Always true, since nothing is drawn; XNA asks the driver whether the depth format fits
        /// the adapter and render target formats.
        /// </summary>
        public bool CheckDepthStencilMatch(DeviceType deviceType, SurfaceFormat adapterFormat, SurfaceFormat renderTargetFormat, DepthFormat depthStencilFormat)
        {
            return true;
        }
    }

    public sealed class DisplayMode
    {
        internal DisplayMode(int width, int height, int refreshRate, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            RefreshRate = refreshRate;
            Format = format;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int RefreshRate { get; private set; }
        public SurfaceFormat Format { get; private set; }
    }

    public class PresentationParameters
    {
        public PresentationParameters()
        {
            BackBufferWidth = 800;
            BackBufferHeight = 600;
            BackBufferFormat = SurfaceFormat.Color;
            EnableAutoDepthStencil = true;
            AutoDepthStencilFormat = DepthFormat.Depth24;
        }

        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
        public bool IsFullScreen { get; set; }
        public int FullScreenRefreshRateInHz { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
    }

    public sealed class RenderState
    {
        internal RenderState()
        {
            SourceBlend = Blend.One;
            DestinationBlend = Blend.Zero;
            BlendFunction = BlendFunction.Add;
            AlphaBlendOperation = BlendFunction.Add;
            AlphaFunction = CompareFunction.Always;
            DepthBufferEnable = true;
            DepthBufferWriteEnable = true;
            CullMode = CullMode.CullCounterClockwiseFace;
            PointSizeMax = 64f;
        }

        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public BlendFunction BlendFunction { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public bool AlphaTestEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; }
        public int ReferenceAlpha { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CullMode CullMode { get; set; }
        public bool PointSpriteEnable { get; set; }
        public float PointSizeMax { get; set; }
        public bool StencilEnable { get; set; }
    }

    public sealed class SamplerState
    {
        internal SamplerState()
        {
            AddressU = TextureAddressMode.Wrap;
            AddressV = TextureAddressMode.Wrap;
        }

        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public sealed class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < states.Length; i++)
                states[i] = new SamplerState();
        }

        public SamplerState this[int index] { get { return states[index]; } }
    }

    public sealed class VertexStream
    {
        internal VertexStream()
        {
        }

        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < streams.Length; i++)
                streams[i] = new VertexStream();
        }

        public VertexStream this[int index] { get { return streams[index]; } }
    }

    public class GammaRamp
    {
        private short[] red = new short[256];
        private short[] green = new short[256];
        private short[] blue = new short[256];

        public void SetRed(short[] value) { red = (short[])value.Clone(); }
        public void SetGreen(short[] value) { green = (short[])value.Clone(); }
        public void SetBlue(short[] value) { blue = (short[])value.Clone(); }
        public short[] GetRed() { return (short[])red.Clone(); }
    }
}
