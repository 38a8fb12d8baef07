/*
 * A drawable game component that owns the top-level control collection and registers itself as the
 * game's UI services. Controls added before the component is initialized wait in a pending list,
 * and Initialize runs them in order. Controls added later are initialized as soon as they are
 * added. Each frame, Update updates the enabled controls, and Draw prepares every control before
 * drawing the visible ones inside one sprite batch pass.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsato.Xna.Framework.UI {
    public class UIComponent : DrawableGameComponent, IInternalUIService, IUIService {

        private SpriteBatch spriteBatch;
        private Control activeControl;
        /// <summary>
        /// Holds controls added before Initialize, in order of addition. Initialize empties it, and
        /// OnControlRemoved removes from it.
        /// </summary>
        private List<IGameComponent> notYetInitialized = new List<IGameComponent>();
        /// <summary>
        /// Set only at the end of Initialize. OnControlAdded and OnControlRemoved use it to choose
        /// between acting at once and using the pending list.
        /// </summary>
        private bool initialized;
        private ControlCollection controls;

        /// <summary>
        ///   Constructs a new user interface against the given game instance
        /// </summary>
        /// <param name="game">Game the user interface will be added to</param>
        public UIComponent(Game game) : base(game) {
            if(game == null) { // Fail early before a bunch of method calls happen and
                throw new ArgumentNullException("game"); // everything gets all confusing
            }

            this.controls = new ControlCollection(null);
            // Subscribing in the constructor means a control added at any time, even before
            // Initialize, reaches OnControlAdded.
            this.controls.ComponentAdded += OnControlAdded;
            this.controls.ComponentRemoved += OnControlRemoved;
        }

        /// <summary>
        ///   Shuts down the user interface and releases all resources
        /// </summary>
        /// <param name="disposing">
        ///   Whether managed resources should be released as well, or only
        ///   unmanaged ones
        /// </param>
        protected override void Dispose(bool disposing) {
            if(disposing) {
                // The lock is taken on the component itself, so it only excludes other code that
                // also locks this instance.
                lock(this) { // Ensures any UI access in other threads has completed

                    // Only remove the service if this object is the one that is
                    // currently registered as the Game's user interface service
                    // provider (as unlikely as that may be)
                    if(this.Game.GetService<IUIService>(false) == this) {
                        this.Game.RemoveService<IUIService>();
                    }
                    if(this.Game.GetService<IInternalUIService>(false) == this) {
                        this.Game.RemoveService<IInternalUIService>();
                    }

                } // lock
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///   Loads all content required for rendering this component
        /// </summary>
        protected override void LoadContent() {
            // XNA's base Initialize calls LoadContent, so the batch exists before the first Draw.
            // Draw relies on this and does not check for null.
            this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
            base.LoadContent();
        }

        /// <summary>
        ///   Unloads content that was previously loaded
        /// </summary>
        protected override void UnloadContent() {
            // Guards against unloading when LoadContent never created the batch. The field keeps
            // the disposed instance afterwards.
            if(this.spriteBatch != null) {
                this.spriteBatch.Dispose();
            }
            base.UnloadContent();
        }

        /// <summary>
        ///   Game's sprite batch component used to render controls
        /// </summary>
        SpriteBatch IInternalUIService.SpriteBatch {
            get { return this.spriteBatch; }
        }

        /// <summary>The control currently active / in focus</summary>
        public Control ActiveControl {
            get { return this.activeControl; }
            set { this.activeControl = value; }
        }

        /// <summary>The collection of controls that make up the user interface</summary>
        public ControlCollection Controls {
            get { return this.controls; }
        }

        /// <summary>Initializes the component in preparation for operation</summary>
        public override void Initialize() {
            // Both services are registered before the pending controls are initialized, so they
            // are already registered when those controls run Initialize.
            this.Game.AddService<IUIService>(this);
            this.Game.AddService<IInternalUIService>(this);
            // Count is checked again on every pass. A control added while another control's
            // Initialize runs is appended to the list and initialized in the same loop, because
            // the initialized flag is still false. An item is removed only after its Initialize
            // returns, so if that call throws, the item stays at index 0.
            while(this.notYetInitialized.Count != 0) {
                this.notYetInitialized[0].Initialize();
                this.notYetInitialized.RemoveAt(0);
            }
            base.Initialize();
            this.initialized = true;
        }

        /// <summary>Updates the user interface each cycle</summary>
        /// <param name="gameTime">
        ///   Contains the time elapsed since the last update
        /// </param>
        public override void Update(GameTime gameTime) {
            // Count is read on every iteration rather than cached. Controls that are not Enabled
            // are skipped but stay in the collection.
            for(int index = 0; index < this.controls.Count; index++) {
                if(this.controls[index].Enabled) {
                    this.controls[index].Update(gameTime);
                }
            }
            base.Update(gameTime);
        }

        /// <summary>Draws the user interface each frame</summary>
        /// <param name="gameTime">
        ///   Contains the time elapsed since the last frame
        /// </param>
        public override void Draw(GameTime gameTime) {

            // First phase: Prepare all controls for drawing
            for(int index = 0; index < this.controls.Count; index++) {
                // Prepare runs for every control, visible or not, and runs before the batch
                // begins.
                this.controls[index].Prepare(gameTime);
            }

            // Second phase: Draw the user interface
            this.spriteBatch.Begin(
              SpriteBlendMode.AlphaBlend,
              SpriteSortMode.Deferred,
              SaveStateMode.SaveState
            );

            // Controls draw inside the single Begin/End pair. Deferred mode submits sprites in
            // call order, so later controls appear on top of earlier ones. SaveState restores
            // device state at End.
            for(int index = 0; index < this.controls.Count; index++) {
                if(this.controls[index].Visible) {
                    this.controls[index].Draw(gameTime);
                }
            }

            this.spriteBatch.End();
            base.Draw(gameTime);
        }

        /// <summary>Automatically adds newly added controls to the game</summary>
        /// <param name="sender">Collection the control has been added to</param>
        /// <param name="e">New control that has been added to the collection</param>
        private void OnControlAdded(object sender, GameComponentCollectionEventArgs<Control> e) {

            // If the UI component has already been initialized when a new
            // control has been added, initialize the control immediately
            if(this.initialized) {
                // Initialization happens immediately, so a control added after startup is ready
                // before the next Update.
                e.Item.Initialize();
            } else { // Otherwise, add it to the temporary list
                this.notYetInitialized.Add(e.Item);
            }
        }

        /// <summary>Automatically removes controls from the game</summary>
        /// <param name="sender">Collection the control has been removed from</param>
        /// <param name="e">Control that has been removed from the collection</param>
        private void OnControlRemoved(object sender, GameComponentCollectionEventArgs<Control> e) {
            // Once initialized, removal needs no bookkeeping here. Before that, dropping the
            // control keeps Initialize from initializing a control that is no longer in the
            // collection.
            if(!this.initialized) {
                this.notYetInitialized.Remove(e.Item);
            }
        }

    }
}
