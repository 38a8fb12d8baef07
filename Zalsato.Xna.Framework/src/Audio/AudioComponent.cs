/*
 * Owns a single XACT AudioEngine for the game and publishes itself as the game's IAudioService.
 * Initialize registers the service and creates the engine from SettingsFile, so SettingsFile must
 * be set before the game initializes its components. Update pumps the engine once per frame.
 * Dispose removes the service registration only while it still refers to this instance, then
 * disposes the engine.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Zalsato.Xna.Framework.Audio
{
    /// <summary>
    /// Implements a GameComponent and an IAudioService to provide
    /// a single, globally accessible AudioEngine.
    /// </summary>
    public class AudioComponent : GameComponent, IAudioService
    {
        #region Properties

        /// <summary>
        /// Gets or sets the full path and name of the XACT settings
        /// file to load.
        /// </summary>
        public string SettingsFile { get; set; }

        #endregion

        #region Private Members

        /// <summary>
        /// This stays null until Initialize runs, so calling Update before Initialize throws
        /// NullReferenceException.
        /// </summary>
        AudioEngine audioEngine;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AudioComponent class.
        /// </summary>
        /// <param name="game">
        /// A reference to the game which this AudioComponent will
        /// be a part of.
        /// </param>
        public AudioComponent(Game game) :
            base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
        }

        #endregion

        #region GameComponent Implementation

        /// <summary>
        /// Releases all resources used by the AudioComponent.
        /// </summary>
        /// <param name="disposing">
        /// True if managed and unmanaged resources should be disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                    // The identity check means only this instance's registration is removed; a
                    // different IAudioService registered later is left in place.
                    if (Game.GetService<IAudioService>(false) == this)
                        Game.RemoveService<IAudioService>(true);
                    if (audioEngine != null)
                        audioEngine.Dispose();
                }
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// Initializes the AudioComponent.
        /// </summary>
        public override void Initialize()
        {
            // The service is registered before the engine is created. If the AudioEngine
            // constructor throws, the registration remains and AudioEngine returns null.
            Game.AddService<IAudioService>(this, true);
            audioEngine = new AudioEngine(SettingsFile);
            base.Initialize();
        }

        /// <summary>
        /// Updates the AudioComponent.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // XACT only advances sound playback and cue state when AudioEngine.Update is called
            // regularly.
            audioEngine.Update();
            base.Update(gameTime);
        }

        #endregion

        #region IAudioService Implementation

        /// <summary>
        /// Gets the AudioEngine which this class manages.
        /// </summary>
        public AudioEngine AudioEngine
        {
            get { return audioEngine; }
        }

        #endregion
    }
}
