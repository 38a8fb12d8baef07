/*
 * Runs a screen as a drawable game component that owns its own child components and drives them
 * itself. Adding a child either initializes it at once or, before the screen's own Initialize,
 * queues it. In both cases the child is slotted into an update list sorted by UpdateOrder and a
 * draw list sorted by DrawOrder. Update and Draw walk those lists each frame, and order-change
 * events from the children move them to their new place. Enter, Exit and GetTransition are empty
 * hooks for subclasses, and disposing the screen disposes every disposable child.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Zalsato.Xna.Framework.Input;
using Zalsato.Xna.Framework.Audio;
using System.Collections.Generic;
using Zalsato.Xna.Framework.UI;
#endregion

namespace Zalsato.Xna.Framework.GameState
{
	/// <summary>
	/// Represents a single game screen in the game.
	/// </summary>
	public class GameScreen : DrawableGameComponent
	{
        #region Fields
        private string name;
        /// <summary>
        /// The collection's add and remove events keep the queue and both sorted lists below in
        /// step with it.
        /// </summary>
        private GameComponentCollection gameComponents;
        private ContentManager content;

        /// <summary>
        /// Looked up from the game in Initialize, so these are null before then and cannot be used
        /// from a subclass constructor.
        /// </summary>
        private IGameStateService gameStateService;
        private IInputService inputService;
        private IAudioService audioService;
        private IScreenSpaceService screenSpaceService;
        /// <summary>
        /// Built around the game's services in the constructor and given to this screen's
        /// ContentManager, so the screen's content loads look services up through it.
        /// </summary>
        GameScreenServiceContainer services;
        
        bool initialized; // Has this component been initialized?
        /// <summary>
        /// Children added before Initialize, in the order they were added; Initialize drains it
        /// front to back.
        /// </summary>
        List<IGameComponent> notYetInitialized = new List<IGameComponent>();

        /// <summary>
        /// Never returns 0 for two different components: when x's order is equal or larger the
        /// result is 1, and null sorts after any non-null. List.BinarySearch passes each list
        /// element as x and the searched component as y. Equal orders therefore count as larger,
        /// and searching for a component not in the list always gives a negative result whose
        /// complement is the first element with an order that is not smaller.
        /// </summary>
        private class UpdateOrderComparer : IComparer<IUpdateable>
        {
            public static readonly UpdateOrderComparer Default = new UpdateOrderComparer();
            public int Compare(IUpdateable x, IUpdateable y)
            {
                if (x == null && y == null)
                    return 0;

                if (x != null)
                {
                    if (y == null)
                        return -1;

                    if (x == y)
                        return 0;

                    if (x.UpdateOrder < y.UpdateOrder)
                        return -1;
                }

                return 1;
            }
        }
        /// <summary>
        /// Same rules as UpdateOrderComparer, applied to DrawOrder.
        /// </summary>
        private class DrawOrderComparer : IComparer<IDrawable>
        {
            public static readonly DrawOrderComparer Default = new DrawOrderComparer();
            public int Compare(IDrawable x, IDrawable y)
            {
                if (x == null && y == null)
                    return 0;

                if (x != null)
                {
                    if (y == null)
                        return -1;

                    if (x == y)
                        return 0;

                    if (x.DrawOrder < y.DrawOrder)
                        return -1;
                }

                return 1;
            }
        }

        /// <summary>
        /// Both lists stay sorted ascending by order, with equal orders kept in insertion order;
        /// Update and Draw walk them front to back.
        /// </summary>
        List<IUpdateable> updateableComponents = new List<IUpdateable>();
        List<IDrawable> drawableComponents = new List<IDrawable>();
        /// <summary>
        /// The event handler used when an updateable components changes its update order.
        /// </summary>
        EventHandler updateOrderEventHandler;
        /// <summary>
        /// The event handler used when a drawable components changes its draw order.
        /// </summary>
        EventHandler drawOrderEventHandler;
        #endregion Fields

        /// <summary>
        /// Creates a new instance of the GameScreen initialized with the given name.
        /// </summary>
        /// <param name="game">Origingal class instance.</param>
        /// <param name="name">Desired name.</param>
        /// <exception cref="ArgumentNullException">Thrown if name is null/empty or game is null.</exception>
        public GameScreen(Microsoft.Xna.Framework.Game game, string name)
            : base(game)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            this.name = name;
            gameComponents = new GameComponentCollection();
            gameComponents.ComponentAdded += OnGameComponentAdded;
            gameComponents.ComponentRemoved += OnGameComponentRemoved;
            services = new GameScreenServiceContainer(game.Services);
            
            // Each handler is created once and reused for every child's subscribe and unsubscribe.
            updateOrderEventHandler = new EventHandler(OnUpdateableUpdateOrderChanged);
            drawOrderEventHandler = new EventHandler(OnDrawableDrawOrderChanged);

            // Uses the game's content root directory but looks services up through this screen's
            // container.
            this.content = new ContentManager(services, game.Content.RootDirectory);
        }

        #region Properties
        /// <summary>
        /// Gets the name of this game screen.
        /// </summary>
        public String Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the associated game components.
        /// </summary>
        public GameComponentCollection Components
        {
            get { return this.gameComponents; }
        }


        /// <summary>
        /// Gets the ContentManager associated to this screen.
        /// </summary>
        public ContentManager Content
        {
            get { return this.content; }
        }

        /// <summary>
        /// Gets the GameStateService instance.
        /// </summary>
        protected IGameStateService GameStateService
        {
            get { return gameStateService; }
        }

        /// <summary>
        /// Gets the InputService instance.
        /// </summary>
        protected IInputService InputService
        {
            get { return inputService; }
        }

        /// <summary>
        /// Gets the AudioService instance.
        /// </summary>
        protected IAudioService AudioService
        {
            get { return audioService; }
        }

        /// <summary>
        /// Gets the ScreenSpaceService instance.
        /// </summary>
        protected IScreenSpaceService ScreenSpaceService
        {
            get { return screenSpaceService; }
        }

        /// <summary>
        /// Gets the GameScreenServiceContainer instance.
        /// </summary>
        public GameScreenServiceContainer Services
        {
            get { return services; }
        }
        #endregion Properties

		/// <summary>
		/// Occurs when the screen is entered.
		/// </summary>
		/// <param name="gameTime">The frame's game time.</param>
        /// <param name="previousScreen">The previous screen if one was used to transition in this game screen.</param>
        public virtual void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {}

		/// <summary>
		/// Occurs when the screen is exited.
		/// </summary>
		/// <param name="gameTime">The frame's game time.</param>
        public virtual void Exit(GameTime gameTime)
        { }

        /// <summary>
        /// Occurs each frame while the screen is occupying the screen.
        /// </summary>
        /// <param name="gameTime">The frame's game time.</param>
        /// <param name="newScreen">The new GameScreen that is occurring this frame, if there is one.</param>
        public virtual bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            return true;
        }

        /// <summary>
        /// Disposes the game screen and all its game components.
        /// </summary>
        /// <param name="disposing">True to also dispose managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                    // Goes from last to first, so later-added children are disposed before earlier
                    // ones; children that are not IDisposable are skipped, and none are removed
                    // from the collection.
                    for (int i = gameComponents.Count - 1; i >= 0; i--)
                    {
                        IDisposable d = gameComponents[i] as IDisposable;
                        if (d != null)
                            d.Dispose();
                    }
                    // What the screen loaded through its own content manager goes with it.
                    this.content.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the game screen and hooks up all the necessary events for its subcomponents.
        /// </summary>
        public override void Initialize()
        {
            // Resolved here rather than in the constructor, so these services have to be
            // registered with the game before the screen is initialized.
            gameStateService = Game.GetService<IGameStateService>();
            inputService = Game.GetService<IInputService>();
            audioService = Game.GetService<IAudioService>();
            screenSpaceService = Game.GetService<IScreenSpaceService>();

            // Works front to back in the order children were added; because initialized is still
            // false, a child added by another child's Initialize is appended to this queue and
            // handled by the same loop.
            while (notYetInitialized.Count != 0)
            {
                notYetInitialized[0].Initialize();
                notYetInitialized.RemoveAt(0);
            }

            base.Initialize();
            // From here on, OnGameComponentAdded initializes new children at once instead of
            // queuing them.
            initialized = true;
        }

        /// <summary>
        /// Updates the game screen and all its subcomponents.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            // Runs children by ascending UpdateOrder; a disabled child stays in the list and is
            // only skipped for this frame.
            for (int i = 0; i < updateableComponents.Count; i++)
            {
                IUpdateable component = updateableComponents[i];
                if (component.Enabled)
                    component.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the game screen and all its subcomponents.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // Runs children by ascending DrawOrder, so a lower DrawOrder draws earlier; invisible
            // children are skipped but kept.
            for (int i = 0; i < drawableComponents.Count; i++)
            {
                IDrawable component = drawableComponents[i];
                if (component.Visible)
                    component.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Lets code in this assembly run the base UnloadContent; it does not call Unload on this
        /// screen's ContentManager.
        /// </summary>
        internal void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Initializes the component if it has been added after Initialize.
        /// </summary>
        void OnGameComponentAdded(object sender, GameComponentCollectionEventArgs e)
        {
            // A child added after Initialize is initialized right away, before it is placed in the
            // lists.
            if (initialized)
                e.GameComponent.Initialize();
            else
                notYetInitialized.Add(e.GameComponent);

            IUpdateable updateableComponent = e.GameComponent as IUpdateable;
            if (updateableComponent != null)
            {
                // Find first component with exact same update order, or first component with next larger update order if there is no exact match
                int index = updateableComponents.BinarySearch(updateableComponent, UpdateOrderComparer.Default);
                // A non-negative index only arises when the search meets this same instance, and
                // then the component is neither inserted nor subscribed again. Example: with
                // UpdateOrders [0, 5, 5, 10], adding another 5 gives ~1 from the search. The loop
                // then moves index past both 5s to 3, and the new child lands after the existing
                // 5s and before the 10.
                if (index < 0)
                {
                    // Not found, insert at index of first component with larger update order
                    index = ~index;
                    // Move index past all components with identical update order
                    while (index < updateableComponents.Count &&
                            updateableComponents[index].UpdateOrder == updateableComponent.UpdateOrder)
                        index++;
                    updateableComponents.Insert(index, updateableComponent);
                    // Hook up to change event
                    updateableComponent.UpdateOrderChanged += updateOrderEventHandler;
                }
            }

            IDrawable drawableComponent = e.GameComponent as IDrawable;
            if (drawableComponent != null)
            {
                // Find first component with exact same draw order, or first component with next larger draw order if there is no exact match
                int index = drawableComponents.BinarySearch(drawableComponent, DrawOrderComparer.Default);
                // Same placement as for the update list, so children with equal DrawOrder draw in
                // the order they were added.
                if (index < 0)
                {
                    // Not found, insert at index of first component with larger draw order
                    index = ~index;
                    // Move index past all components with identical draw order
                    while (index < drawableComponents.Count &&
                            drawableComponents[index].DrawOrder == drawableComponent.DrawOrder)
                        index++;
                    drawableComponents.Insert(index, drawableComponent);
                    // Hook up to change event
                    drawableComponent.DrawOrderChanged += drawOrderEventHandler;
                }
            }
        }

        /// <summary>
        /// Handles the services of the removed components.
        /// </summary>
        void OnGameComponentRemoved(object sender, GameComponentCollectionEventArgs e)
        {
            // A child removed before the screen initializes is dropped from the queue so
            // Initialize never runs it.
            if (!initialized)
                notYetInitialized.Remove(e.GameComponent);

            IUpdateable updateableComponent = e.GameComponent as IUpdateable;
            if (updateableComponent != null)
            {
                updateableComponents.Remove(updateableComponent);
                // Unsubscribing keeps a later order change on the removed child from putting it
                // back into the list.
                updateableComponent.UpdateOrderChanged -= updateOrderEventHandler;
            }

            IDrawable drawableComponent = e.GameComponent as IDrawable;
            if (drawableComponent != null)
            {
                drawableComponents.Remove(drawableComponent);
                drawableComponent.DrawOrderChanged -= drawOrderEventHandler;
            }
        }

        /// <summary>
        /// Handles the updating of the update order lists.
        /// </summary>
        void OnUpdateableUpdateOrderChanged(object sender, EventArgs e)
        {
            // Only children of this screen are subscribed, so sender is one of them and is already
            // in the list.
            IUpdateable component = sender as IUpdateable;
            // Order must be changed - remove and reinsert
            updateableComponents.Remove(component);
            // The component was removed first because the search needs a list that is sorted
            // without it. It is then reinserted after every component that already has its new
            // order, so a changed child goes last among equals.
            int index = updateableComponents.BinarySearch(component, UpdateOrderComparer.Default);
            if (index < 0)
            {
                // Not found, insert at index of first component with larger update order
                index = ~index;
                // Move index past all components with identical update order
                while (index < updateableComponents.Count &&
                        updateableComponents[index].UpdateOrder == component.UpdateOrder)
                    index++;

                updateableComponents.Insert(index, component);
            }
        }

        /// <summary>
        /// Handles the updating of the draw order lists.
        /// </summary>
        void OnDrawableDrawOrderChanged(object sender, EventArgs e)
        {
            IDrawable component = sender as IDrawable;
            // Removed before searching for the same reason as in OnUpdateableUpdateOrderChanged.
            drawableComponents.Remove(component);
            int index = drawableComponents.BinarySearch(component, DrawOrderComparer.Default);
            if (index < 0)
            {
                // Not found, insert at index of first component with larger draw order
                index = ~index;
                // Move index past all components with identical draw order
                while (index < drawableComponents.Count &&
                        drawableComponents[index].DrawOrder == component.DrawOrder)
                    index++;

                drawableComponents.Insert(index, component);
            }
        }
    }
}
