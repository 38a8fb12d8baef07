// Stand-in for XNA Framework 3.x: the drawable game component.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class DrawableGameComponent : GameComponent, IDrawable
    {
        private bool visible = true;
        private int drawOrder;
        private bool initialized;

        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public int DrawOrder
        {
            get { return drawOrder; }
            set
            {
                if (drawOrder != value)
                {
                    drawOrder = value;
                    OnDrawOrderChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler VisibleChanged;
        public event EventHandler DrawOrderChanged;

        /// <summary>
        /// Loads the content once, when the game already has a graphics device.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (!initialized)
            {
                // Without a graphics device service, this stub skips loading and carries on, where
                // XNA throws InvalidOperationException. It also hooks no device events, so
                // LoadContent does not run again when the device is reset or recreated, as it does
                // in XNA.
                IGraphicsDeviceService service = Game.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                if (service != null && service.GraphicsDevice != null)
                {
                    initialized = true;
                    LoadContent();
                }
            }
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void OnVisibleChanged(object sender, EventArgs args)
        {
            if (VisibleChanged != null)
                VisibleChanged(this, args);
        }

        protected virtual void OnDrawOrderChanged(object sender, EventArgs args)
        {
            if (DrawOrderChanged != null)
                DrawOrderChanged(this, args);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && initialized)
            {
                initialized = false;
                UnloadContent();
            }
            base.Dispose(disposing);
        }
    }
}
