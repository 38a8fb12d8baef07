// Stand-in for XNA Framework 3.x: the game and its loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Run creates the device through the IGraphicsDeviceManager service, calls Initialize, then
    /// updates and draws one 1/60 s step per frame, held to real time, until Exit.
    /// There is no window: the game is always active.
    /// </summary>
    public class Game : IDisposable
    {
        private GameServiceContainer services = new GameServiceContainer();
        private GameComponentCollection components = new GameComponentCollection();
        private ContentManager content;
        private GameWindow window = new GameWindow();
        private TimeSpan targetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        private bool isFixedTimeStep = true;
        private bool exitRequested;
        private bool initialized;

        private List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        private List<IUpdateable> updateables = new List<IUpdateable>();
        private List<IDrawable> drawables = new List<IDrawable>();

        public Game()
        {
            content = new ContentManager(services);
            components.ComponentAdded += OnComponentAdded;
            components.ComponentRemoved += OnComponentRemoved;
        }

        public GameComponentCollection Components { get { return components; } }
        public GameServiceContainer Services { get { return services; } }
        public GameWindow Window { get { return window; } }
        public bool IsActive { get { return true; } }

        public ContentManager Content { get { return content; } }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                if (service == null)
                    throw new InvalidOperationException("No graphics device service.");
                return service.GraphicsDevice;
            }
        }

        /// <summary>
        /// When false, frames follow each other without waiting and each gets the real time that
        /// passed.
        /// </summary>
        public bool IsFixedTimeStep
        {
            get { return isFixedTimeStep; }
            set { isFixedTimeStep = value; }
        }

        public void Run()
        {
            IGraphicsDeviceManager manager = services.GetService(typeof(IGraphicsDeviceManager)) as IGraphicsDeviceManager;
            if (manager != null)
                manager.CreateDevice();
            Initialize();
            OnActivated(this, EventArgs.Empty);

            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan totalGameTime = TimeSpan.Zero;
            TimeSpan lastRealTime = TimeSpan.Zero;
            while (!exitRequested)
            {
                TimeSpan realTime = clock.Elapsed;
                // XNA runs extra Updates to catch up when it falls behind. Here a slow frame still
                // advances game time by one step only, so game time lags real time and
                // runningSlowly stays true for as long as the lag lasts.
                TimeSpan step = isFixedTimeStep ? targetElapsedTime : realTime - lastRealTime;
                bool runningSlowly = isFixedTimeStep && realTime > totalGameTime + targetElapsedTime;
                GameTime gameTime = new GameTime(realTime, realTime - lastRealTime, totalGameTime, step, runningSlowly);
                lastRealTime = realTime;
                totalGameTime += step;

                Keyboard.NextFrame();
                GamerServices.Guide.IsVisible = false;
                Update(gameTime);
                if (!exitRequested && (manager == null || manager.BeginDraw()))
                {
                    Draw(gameTime);
                    if (manager != null)
                        manager.EndDraw();
                }

                TimeSpan ahead = totalGameTime - clock.Elapsed;
                if (isFixedTimeStep && ahead > TimeSpan.Zero)
                    Thread.Sleep(ahead);
            }
        }

        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>
        /// Initializes the components added so far (and any they add meanwhile), then loads the
        /// content when there is a device; components added afterwards are initialized on add.
        /// </summary>
        protected virtual void Initialize()
        {
            while (notYetInitialized.Count != 0)
            {
                IGameComponent component = notYetInitialized[0];
                notYetInitialized.RemoveAt(0);
                component.Initialize();
            }
            initialized = true;

            IGraphicsDeviceService service = services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            if (service != null && service.GraphicsDevice != null)
                LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (IUpdateable component in updateables.ToArray())
            {
                if (component.Enabled)
                    component.Update(gameTime);
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (IDrawable component in drawables.ToArray())
            {
                if (component.Visible)
                    component.Draw(gameTime);
            }
        }

        protected virtual void OnActivated(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// This is never called, because this stub has no window that can lose focus; XNA calls it
        /// when the game window is deactivated.
        /// </summary>
        protected virtual void OnDeactivated(object sender, EventArgs args)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the components, unloads the content and disposes the graphics device manager.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            IGameComponent[] all = new IGameComponent[components.Count];
            components.CopyTo(all, 0);
            foreach (IGameComponent component in all)
            {
                IDisposable disposable = component as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            UnloadContent();
            content.Unload();
            IDisposable manager = services.GetService(typeof(IGraphicsDeviceManager)) as IDisposable;
            if (manager != null)
                manager.Dispose();
        }

        private void OnComponentAdded(object sender, GameComponentCollectionEventArgs e)
        {
            if (initialized)
                e.GameComponent.Initialize();
            else
                notYetInitialized.Add(e.GameComponent);

            IUpdateable updateable = e.GameComponent as IUpdateable;
            if (updateable != null)
            {
                InsertUpdateable(updateable);
                updateable.UpdateOrderChanged += OnUpdateOrderChanged;
            }
            IDrawable drawable = e.GameComponent as IDrawable;
            if (drawable != null)
            {
                InsertDrawable(drawable);
                drawable.DrawOrderChanged += OnDrawOrderChanged;
            }
        }

        private void OnComponentRemoved(object sender, GameComponentCollectionEventArgs e)
        {
            notYetInitialized.Remove(e.GameComponent);
            IUpdateable updateable = e.GameComponent as IUpdateable;
            if (updateable != null)
            {
                updateables.Remove(updateable);
                updateable.UpdateOrderChanged -= OnUpdateOrderChanged;
            }
            IDrawable drawable = e.GameComponent as IDrawable;
            if (drawable != null)
            {
                drawables.Remove(drawable);
                drawable.DrawOrderChanged -= OnDrawOrderChanged;
            }
        }

        private void OnUpdateOrderChanged(object sender, EventArgs e)
        {
            IUpdateable updateable = (IUpdateable)sender;
            updateables.Remove(updateable);
            InsertUpdateable(updateable);
        }

        private void OnDrawOrderChanged(object sender, EventArgs e)
        {
            IDrawable drawable = (IDrawable)sender;
            drawables.Remove(drawable);
            InsertDrawable(drawable);
        }

        // Both lists stay sorted by order; equal orders keep the order they were placed in.
        private void InsertUpdateable(IUpdateable updateable)
        {
            int index = 0;
            while (index < updateables.Count && updateables[index].UpdateOrder <= updateable.UpdateOrder)
                index++;
            updateables.Insert(index, updateable);
        }

        private void InsertDrawable(IDrawable drawable)
        {
            int index = 0;
            while (index < drawables.Count && drawables[index].DrawOrder <= drawable.DrawOrder)
                index++;
            drawables.Insert(index, drawable);
        }
    }
}
