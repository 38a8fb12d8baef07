// Stand-in for XNA Framework 3.x: the graphics device manager and its device settings types.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Registers itself as the game's IGraphicsDeviceManager and IGraphicsDeviceService; Game.Run
    /// has it create the device with a back buffer of the preferred size.
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceService, IGraphicsDeviceManager, IDisposable
    {
        private GraphicsDevice device;
        private int preferredBackBufferWidth = 800;
        private int preferredBackBufferHeight = 600;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get { return device; } }

        public int PreferredBackBufferWidth
        {
            get { return preferredBackBufferWidth; }
            set { preferredBackBufferWidth = value; }
        }

        public int PreferredBackBufferHeight
        {
            get { return preferredBackBufferHeight; }
            set { preferredBackBufferHeight = value; }
        }

        void IGraphicsDeviceManager.CreateDevice()
        {
            // Only the two preferred sizes reach the parameters, and there is no window handle. No
            // PreparingDeviceSettings event is raised before creation and no device events follow
            // it, unlike XNA.
            PresentationParameters parameters = new PresentationParameters();
            parameters.BackBufferWidth = preferredBackBufferWidth;
            parameters.BackBufferHeight = preferredBackBufferHeight;
            device = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero, parameters);
        }

        bool IGraphicsDeviceManager.BeginDraw()
        {
            return device != null;
        }

        void IGraphicsDeviceManager.EndDraw()
        {
            device.Present();
        }

        public void Dispose()
        {
            if (device != null)
                device.Dispose();
            device = null;
        }
    }

    public class GraphicsDeviceInformation
    {
        private PresentationParameters presentationParameters = new PresentationParameters();

        public PresentationParameters PresentationParameters
        {
            get { return presentationParameters; }
            set { presentationParameters = value; }
        }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        private GraphicsDeviceInformation graphicsDeviceInformation;

        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            this.graphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get { return graphicsDeviceInformation; } }
    }
}
