/*
 * Provides an abstract base for one game screen owned by a TGameStateManager, with lifecycle
 * hooks, a start gate after loading, and fade transitions. OnEnter must run first, since it stores
 * the manager and creates the GUI manager that nearly every other member reads. Once EndLoading
 * has been called, Update waits for a new Enter or A press to mark the game started, and
 * NeedUpdateWorld reports whether the world may advance. Fades are stepped by the caller:
 * StartEnter then FadeIn each frame, or StartExit then FadeOut each frame. Meanwhile PostDraw
 * overlays black whose opacity is the ratio of the current fade time to the fade length.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Burst.Game
{
    public abstract class TGameState : IDisposable
    {
        #region Protected Memembers

        /// <summary>
        /// Fade length in the same units as dt; the overlay alpha is mCurrentFadeTime /
        /// mFadingTime, so 0.25 of 0.5 gives half-opaque black.
        /// </summary>
        private float mFadingTime = 0.5f;
        /// <summary>
        /// Counts up from zero while exiting and down from mFadingTime while entering.
        /// </summary>
        private float mCurrentFadeTime;
        private bool mIsGameExiting;
        private bool mIsGameEntering;
        private bool mIsGameStarted;
        private bool mIsGamePaused;

        /// <summary>
        /// Set when FadeOut completes and never cleared here, so PostDraw keeps drawing the overlay
        /// after the exit.
        /// </summary>
        private bool mIsExited;
        private bool mNeedWorldUpdate = true;

        private bool mIsFinishedLoading;
        private bool mCanPause = false;
        private TGameStateManager mGameStateManager;
        
        #endregion

        #region DisposeObjects Methods

        private GUI.TGUIManager mGuiManager;
        private bool mIsDisposed = false;
        /// <summary>
        /// Only the disposing path releases the GUI manager and sets mIsDisposed, so repeat calls
        /// do nothing; OnEnter must have run first, because mGuiManager is created there.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    mGuiManager.Dispose();
                    mIsDisposed = true;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Results Methods

        //called whenever the state is added to the state manager
        public virtual void OnEnter(TGameStateManager gameStateManager)
        {
            mGameStateManager = gameStateManager;

            mGuiManager = new GUI.TGUIManager(mGameStateManager.BaseGame);

            // Forces a full garbage collection on every entry into a state.
            GC.Collect();
        }

        public virtual void OnExit()
        {
        }

        #region Update Methods

        //update the state - game world updating is handled outside the state
        public virtual void Update(float dt)
        {
            TBaseGame baseGame = mGameStateManager.BaseGame;

            // The start gate opens only after EndLoading; each check is edge-triggered, so a held
            // key or button does not count until it is pressed again.
            if (!mIsGameStarted && mIsFinishedLoading)
            {
                if (baseGame.InputManager.HasKeyPressed(Keys.Enter) ||
                    baseGame.InputManager.HasButtonPressed(Buttons.A) ||
                    baseGame.InputManager.HasButtonPressed(PlayerIndex.Two, Buttons.A))
                    mIsGameStarted = true;
            }
        }

        #endregion
        #region Render Methods

        public virtual void Draw(float dt)
        {
        }

        public virtual void DrawInterface(float dt)
        {
        }

        public virtual void PreDraw()
        {
        }

        public virtual void PostDraw()
        {
            // After an exit, mCurrentFadeTime is at least mFadingTime, so the ratio is 1 or more
            // and the screen stays black.
            if (mIsGameEntering || mIsGameExiting || mIsExited)
            {
                mGameStateManager.BaseGame.RenderManager.DrawFullScreenQuad(
                    new Color(Color.Black, mCurrentFadeTime / mFadingTime));
            }
        }

        /// <summary>
        /// Draws regardless of the transition flags, with the same alpha as PostDraw; the caller
        /// decides when to use it.
        /// </summary>
        public void DrawTransition()
        {
            mGameStateManager.BaseGame.RenderManager.DrawFullScreenQuad(
                new Color(new Vector4(Vector3.Zero, mCurrentFadeTime / mFadingTime)));
        }
        #endregion

        public void ResetWorldAndUnloadResources()
        {
            mGameStateManager.BaseGame.Reset();
            mGuiManager.ClearLayout();
        }

        /// <summary>
        /// Entering does not block world updates; only exiting, pausing, not yet starting or
        /// clearing NeedWorldUpdate does.
        /// </summary>
        public bool NeedUpdateWorld()
        {
            return !mIsGameExiting &&
                mIsGameStarted &&
                !mIsGamePaused &&
                mNeedWorldUpdate;
        }

        public bool IsGameTransiting()
        {
            return mIsGameEntering || mIsGameExiting;
        }

        // Exit process
        public void StartExit()
        {
            // Exit fades from a transparent overlay (ratio 0) toward opaque.
            mCurrentFadeTime = 0.0f;
            mIsGameExiting = true;
        }

        /// <summary>
        /// Called each frame after StartExit; with a fade length of 0.5 and dt of 0.2, the time
        /// goes 0.2, 0.4, 0.6 and the third call ends the exit.
        /// </summary>
        public void FadeOut(float dt)
        {
            mCurrentFadeTime += dt;
            if (mCurrentFadeTime >= mFadingTime)
            {
                mIsGameExiting = false;
                mIsExited = true;
            }
        }

        /// <summary>
        /// Also true if no exit was ever started.
        /// </summary>
        public bool IsEndExiting()
        {
            return !mIsGameExiting;
        }

        // Enter process
        public void StartEnter()
        {
            // Entry starts fully black (ratio 1) and fades toward transparent.
            mCurrentFadeTime = mFadingTime;
            mIsGameEntering = true;
        }

        /// <summary>
        /// With a fade length of 0.5 and dt of 0.2, the time goes 0.3, 0.1, -0.1 and the third call
        /// ends the entry; the time is left below zero.
        /// </summary>
        public void FadeIn(float dt)
        {
            mCurrentFadeTime -= dt;
            if (mCurrentFadeTime <= 0.0f)
            {
                mIsGameEntering = false;
            }
        }

        public bool IsEndEntering()
        {
            return !mIsGameEntering;
        }

        #endregion
        #region Interal Methods

        public void SetActiveGameState(TGameState gameState)
        {
            mGameStateManager.SetActiveGameState(gameState);
        }

        /// <summary>
        /// StartLoading closes the start gate in Update and EndLoading opens it.
        /// </summary>
        protected void StartLoading()
        {
            mIsFinishedLoading = false;
        }

        protected void EndLoading()
        {
            mIsFinishedLoading = true;
        }

        #endregion
        #region Properties

        public TBaseGame BaseGame
        {
            get { return mGameStateManager.BaseGame; }
        }

        protected ContentManager Content
        {
            get { return mGameStateManager.BaseGame.ContentManager; }
        }

        protected float CurrentFadingTime
        {
            get { return mCurrentFadeTime; }
        }

        public bool IsGameExiting
        {
            get { return mIsGameExiting; }
            set { mIsGameExiting = value; }
        }

        public bool IsGameEntering
        {
            get { return mIsGameEntering; }
            set { mIsGameEntering = value; }
        }

        public bool IsGameStarted
        {
            get { return mIsGameStarted; }
            set { mIsGameStarted = value; }
        }

        public bool IsGamePaused
        {
            get { return mIsGamePaused; }
            set { mIsGamePaused = value; }
        }

        public bool IsGameExited
        {
            get { return mIsExited; }
            set { mIsExited = value; }
        }

        public TGameStateManager GameStateManager
        {
            get { return mGameStateManager; }
        }

        public GUI.TGUIManager GUIManager
        {
            get { return mGuiManager; }
            set { mGuiManager = value; }
        }

        public bool NeedWorldUpdate
        {
            get { return mNeedWorldUpdate; }
            set { mNeedWorldUpdate = value; }
        }

        public bool CanPause
        {
            get { return mCanPause; }
            set { mCanPause = value; }
        }
        public float FadingTime { get { return mFadingTime; } }
        public float CurrentFadeTime { get { return mCurrentFadeTime; } }
        #endregion
    }
}
