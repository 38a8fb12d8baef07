/*
 * Runs a stack of game screens as one drawable component, registered as both the public and the
 * internal game state service. Screens added before Initialize are queued and initialized in order
 * there; later ones are initialized as soon as they are added. Each frame, Update lets the
 * previous screen keep running its transition and then asks the current screen whether to move on.
 * A returned screen becomes current, and the old current one becomes previous. Before each call
 * into a screen the component sets activeScreen to it, which IInternalGameStateService exposes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.GameState
{
    /// <summary>
    /// Provides a game state system.
    /// </summary>
    /// <remarks>
    /// A typical stack of game screens might look like this: 
    ///
    /// class MainMenuScreen      : GameScreen { }
    /// class GameplayScreen      : GameScreen { }
    /// class PauseMenuScreen     : GameScreen { }
    /// class OptionsMenuScreen   : GameScreen { }
    /// class MessageBoxScreen    : GameScreen { }
    /// class BackgroundScreen    : GameScreen { }
    ///
    /// GameStateComponent stateMgr = new GameStateComponent(this);
    ///
    /// stateMgr.Screens.Add(new BackgroundScreen());
    /// stateMgr.Screens.Add(new MainMenuScreen());
    /// </remarks>
    public class GameStateComponent : DrawableGameComponent, IGameStateService, IInternalGameStateService
    {
        #region Fields

        /// <summary>
        /// Set at the very end of Initialize; it decides whether a newly added screen is
        /// initialized at once or queued.
        /// </summary>
        bool initialized;
        /// <summary>
        /// currentScreen receives transitions and updates, previousScreen is the one just left and
        /// is still updated and drawn, and activeScreen is whichever screen is being called into.
        /// </summary>
        GameScreen activeScreen, previousScreen, currentScreen;
        /// <summary>
        /// Screens added before Initialize, kept in the order they were added.
        /// </summary>
        List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        GameScreenCollection screens;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the GameStateComponent class.
        /// </summary>
        /// <param name="game">The currently running Game.</param>
        public GameStateComponent(Game game) : base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            // Subscribing in the constructor routes every screen added from now on through
            // OnGameScreenAdded, including screens added before Initialize.
            screens = new GameScreenCollection();
            screens.ComponentAdded += OnGameScreenAdded;
            screens.ComponentRemoved += OnGameScreenRemoved;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Releases unmanaged resources before the GameStateComponent is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                    // Unregister the services if they are provided by this component.
                    if (Game.Services.GetService(typeof(IGameStateService)) == this)
                    {
                        Game.Services.RemoveService(typeof(IGameStateService));
                        Game.Services.RemoveService(typeof(IInternalGameStateService));
                    }

                    // Get an array copy of all the source collection and dispose each one recusivly.
                    var array = new GameScreen[screens.Count];
                    screens.CopyTo(array, 0);

                    for (int i = 0; i < array.Length; i++)
                    {
                        var gs = array[i];

                        if (gs == null)
                            continue;

                        // This is so that when screens get disposed, and remove themselves
                        // from collections, we don't corrupt the array copy being iterated
                        // this loop.

                        activeScreen = array[i];
                        gs.Dispose();
                    }
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Allows the GameStateComponent to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic related content.
        /// </summary>
        public override void Initialize()
        {
            // Both services are registered before any queued screen is initialized, so they
            // already exist while those screens run Initialize.
            GameExtension.AddService<IGameStateService>(Game, this, true);
            GameExtension.AddService<IInternalGameStateService>(Game, this, true);

            // The loop always takes index 0 and then removes it, so screens initialize in add
            // order. A screen added during another's Initialize is appended and still handled
            // here, because initialized stays false until the method ends.
            while (notYetInitialized.Count != 0)
            {
                activeScreen = notYetInitialized[0] as GameScreen;
                notYetInitialized[0].Initialize();
                notYetInitialized.RemoveAt(0);
            }

            // The first screen in the collection becomes current and is entered with a zero
            // GameTime and a null previous screen; whatever Enter writes to that local is
            // discarded.
            if (screens.Count > 0)
            {
                currentScreen = screens[0];
                GameScreen screen = null;
                activeScreen = currentScreen;
                currentScreen.Enter(new GameTime(TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero), ref screen);
            }

            base.Initialize();
            initialized = true;
        }

        /// <summary>
        /// Allows the GameStateComponent to run by updating the current GameScreen.
        /// </summary>
        /// <param name="gameTime">State information for the current frame.</param>
        public override void Update(GameTime gameTime)
        {
            GameScreen newScreen = null;
            // The previous screen is still asked for its transition every frame and is updated
            // only when GetTransition returns true and the screen is enabled; any screen it
            // returns is ignored.
            if (previousScreen != null)
            {
                activeScreen = previousScreen;
                if (previousScreen.GetTransition(gameTime, ref newScreen) && previousScreen.Enabled)
                    previousScreen.Update(gameTime);
            }

            if (currentScreen != null)
            {
                newScreen = null;
                activeScreen = currentScreen;
                // When GetTransition returns false, the current screen neither switches nor
                // updates this frame.
                if (currentScreen.GetTransition(gameTime, ref newScreen))
                {
                    // If true, transition to a new screen.
                    if (newScreen != null)
                    {
                        if (currentScreen != null)
                            currentScreen.Exit(gameTime);
                        // The old current screen moves into the previous slot so it keeps
                        // transitioning and drawing, and the screen that held that slot before is
                        // dropped.
                        previousScreen = currentScreen;
                        currentScreen = newScreen;
                        activeScreen = newScreen;
                        // previousScreen is passed by ref, so the entering screen can replace or
                        // clear the previous slot.
                        newScreen.Enter(gameTime, ref previousScreen);
                    }

                    // Update current GameScreen.
                    if (currentScreen.Enabled)
                    {
                        activeScreen = currentScreen;
                        currentScreen.Update(gameTime);
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Allows the GameStateComponent to draw itself.
        /// </summary>
        /// <param name="gameTime">State information for the current frame.</param>
        public override void Draw(GameTime gameTime)
        {
            // The previous screen is drawn before the current one, so the current screen draws
            // last.
            if (previousScreen != null)
            {
                if (previousScreen.Visible)
                {
                    activeScreen = previousScreen;
                    previousScreen.Draw(gameTime);
                }
            }

            if (currentScreen != null)
            {
                if (currentScreen.Visible)
                {
                    activeScreen = currentScreen;
                    currentScreen.Draw(gameTime);
                }
            }

            base.Draw(gameTime);
        }

        #endregion

        #region Properties

        //
        // IGameStateService implementation.
        //

        /// <summary>
        /// Gets the current GameScreen.
        /// </summary>
        public GameScreen CurrentScreen
        {
            get { return currentScreen; }
        }

        /// <summary>
        /// Gets the previous active GameScreen.
        /// </summary>
        public GameScreen PreviousScreen
        {
            get { return previousScreen; }
        }

        /// <summary>
        /// Gets the collection of GameScreens.
        /// </summary>
        public GameScreenCollection Screens
        {
            get { return screens; }
        }

        //
        // IInternalGameStateService implementation.
        //

        /// <summary>
        /// Gets the active GameScreen.
        /// </summary>
        GameScreen IInternalGameStateService.ActiveScreen
        {
            // Reachable only through IInternalGameStateService, since it is an explicit interface
            // implementation.
            get { return activeScreen; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// An event handler that handles the Screens.ComponentAdded event.
        ///
        /// This handler Initializes the component if the state service has already
        /// been initialized otherwise it add it to the not yet initialized collection
        /// of components.
        /// </summary>
        void OnGameScreenAdded(object sender, GameComponentCollectionEventArgs<GameScreen> e)
        {
            if (initialized)
            {
                activeScreen = e.Item;
                e.Item.Initialize();
            }
            else
            {
                notYetInitialized.Add(e.Item);
            }
        }

        /// <summary>
        /// An event handler that handles the Screens.ComponentRemoved event.
        /// 
        /// This handler makes sure components that have not been initialized and are
        /// removed from the Screens collection before Initialize has been called on the
        /// game state component are no longer in the components wait for Initialization
        /// collection.
        /// </summary>
        void OnGameScreenRemoved(object sender, GameComponentCollectionEventArgs<GameScreen> e)
        {
            // Once initialized, removal has no effect here: currentScreen and previousScreen are
            // left unchanged.
            if (!initialized)
                notYetInitialized.Remove(e.Item);
        }

        #endregion
    }    
}
