// Stand-in for XNA Framework 3.x: the updateable game component.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        private Game game;
        private bool enabled = true;
        private int updateOrder;

        public GameComponent(Game game)
        {
            this.game = game;
        }

        public Game Game { get { return game; } }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged(this, EventArgs.Empty);
                }
            }
        }

        public int UpdateOrder
        {
            get { return updateOrder; }
            set
            {
                if (updateOrder != value)
                {
                    updateOrder = value;
                    OnUpdateOrderChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler EnabledChanged;
        public event EventHandler UpdateOrderChanged;

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void OnEnabledChanged(object sender, EventArgs args)
        {
            if (EnabledChanged != null)
                EnabledChanged(this, args);
        }

        protected virtual void OnUpdateOrderChanged(object sender, EventArgs args)
        {
            if (UpdateOrderChanged != null)
                UpdateOrderChanged(this, args);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A disposed component leaves its game's component collection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // No Disposed event is raised here, unlike XNA's GameComponent, which raises one after
            // leaving the collection.
            if (disposing && game != null)
                game.Components.Remove(this);
        }
    }
}
