/*
 * Tracks the keyboard and four gamepads, keeping the current and previous snapshot of each, so
 * callers can tell a fresh press from a held input. Update must run once per frame before any
 * query: it moves each current snapshot into the last slot, then polls again. The press and
 * release checks compare those two snapshots, while the down and thumbstick checks read only the
 * current one. Pad arrays are indexed by PlayerIndex cast to int, from 0 to 3. Several queries
 * come in two forms: one for a single pad, and one that is true if any of the four pads matches.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Burst.Game
{
    public class TInputManager
    {
        /// <summary>
        /// Set only by the constructor that takes a game; stays null with the parameterless one.
        /// </summary>
        private TBaseGame mBaseGame;

        private KeyboardState mLastKeyboardState;
        private KeyboardState mCurrentKeyboardState = Keyboard.GetState();

        /// <summary>
        /// Default-initialised, so before the first Update the "last" pad and keyboard states
        /// report every button and key as up.
        /// </summary>
        private GamePadState[] mPlayerCurrentState = new GamePadState[4];
        private GamePadState[] mPlayerLastState = new GamePadState[4];

        public TInputManager()
        {
            mCurrentKeyboardState = Keyboard.GetState();

            for (int i = 0; i < 4; i++)
            {
                mPlayerCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        public TInputManager(TBaseGame baseGame)
        {
            mCurrentKeyboardState = Keyboard.GetState();

            mBaseGame = baseGame;

            for (int i = 0; i < 4; i++)
            {
                mPlayerCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        /// <summary>
        /// Copy before poll, so the last slot holds the previous frame; calling this twice in one
        /// frame makes both snapshots equal and hides presses.
        /// </summary>
        public void Update()
        {
            mLastKeyboardState = mCurrentKeyboardState;
            mCurrentKeyboardState = Keyboard.GetState();

            for (int i = 0; i < 4; i++)
            {
                mPlayerLastState[i] = mPlayerCurrentState[i];
                mPlayerCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }
        }

        #region Results Methods

        /// <summary>
        /// True only on the frame the key goes down; before any Update, a key held at construction
        /// reads as freshly pressed against the default last state.
        /// </summary>
        public bool HasKeyPressed(Keys key)
        {
            return mCurrentKeyboardState.IsKeyDown(key) &&
                mLastKeyboardState.IsKeyUp(key);
        }

        public bool HasKeyRelease(Keys key)
        {
            return mCurrentKeyboardState.IsKeyUp(key) &&
                mLastKeyboardState.IsKeyDown(key);
        }

        /// <summary>
        /// Player one only; use the PlayerIndex overload for other pads.
        /// </summary>
        public bool HasButtonPressed(Buttons button)
        {
            return HasButtonPressed(PlayerIndex.One, button);
        }

        public bool HasButtonReleased(Buttons button)
        {
            return HasButtonReleased(PlayerIndex.One, button);
        }

        public bool HasButtonPressed(PlayerIndex playerIndex, Buttons button)
        {
            return mPlayerCurrentState[(int)playerIndex].IsButtonDown(button) &&
                mPlayerLastState[(int)playerIndex].IsButtonUp(button);
        }

        public bool HasButtonReleased(PlayerIndex playerIndex, Buttons button)
        {
            return mPlayerCurrentState[(int)playerIndex].IsButtonUp(button) &&
                mPlayerLastState[(int)playerIndex].IsButtonDown(button);
        }

        /// <summary>
        /// Uses |= so every pad is checked; true if at least one pad newly pressed the button this
        /// frame.
        /// </summary>
        public bool HasButtonPressedForAll(Buttons button)
        {
            bool hasButtonPressed = false;

            for (int i = 0; i < 4; i++)
                hasButtonPressed |= HasButtonPressed((PlayerIndex)i, button);

            return hasButtonPressed;
        }

        /// <summary>
        /// Level-triggered rather than edge-triggered: true every frame the button is held on any
        /// pad.
        /// </summary>
        public bool IsButtonDownForAll(Buttons button)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; i++)
            {
                if (mPlayerCurrentState[i].IsButtonDown(button))
                    return true;
            }

            return false;
        }

        public bool IsButtonDown(PlayerIndex playerIndex, Buttons button)
        {
            return mPlayerCurrentState[(int)playerIndex].IsButtonDown(button);
        }

        /// <summary>
        /// Reflects connection state as of the last Update, not a fresh poll.
        /// </summary>
        public int GetConnectedGamePadCount()
        {
            int count = 0;

            for (int i = 0; i < 4; i++)
            {
                if (mPlayerCurrentState[i].IsConnected)
                    ++count;
            }

            return count;
        }

        public bool IsGamePadConnected(PlayerIndex playerIndex)
        {
            return mPlayerCurrentState[(int)playerIndex].IsConnected;
        }

        /// <summary>
        /// The raw index must be 0 to 3, or the array access throws.
        /// </summary>
        public GamePadState GetGamePadState(int index)
        {
            return mPlayerCurrentState[index];
        }

        public GamePadState GetLastGamePadState(int index)
        {
            return mPlayerLastState[index];
        }

        #endregion

        #region Thumb Sticks Methods

        /// <summary>
        /// The comparison is strict, so a stick sitting exactly at value returns false.
        /// </summary>
        public bool IsLeftThumbStickXGreaterThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Left.X > value;
        }

        public bool IsLeftThumbStickXSmallerThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Left.X < value;
        }

        /// <summary>
        /// A centred stick (X = 0) satisfies IsLeftThumbStickXSmallerThan(0.1f), so thresholds on
        /// the far side of zero, such as -0.5f, are needed to ignore idle pads.
        /// </summary>
        public bool IsLeftThumbStickXGreaterThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; i++)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Left.X > value)
                    return true;
            }

            return false;
        }

        public bool IsLeftThumbStickXSmallerThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; i++)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Left.X < value)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Mirrors the left-stick checks for the right stick's X axis.
        /// </summary>
        public bool IsRightThumbStickXGreaterThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Right.X > value;
        }

        public bool IsRightThumbStickXSmallerThan(int index, float value)
        {
            return mPlayerCurrentState[index].ThumbSticks.Right.X < value;
        }

        public bool IsRightThumbStickXGreaterThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Right.X > value)
                    return true;
            }

            return false;
        }

        public bool IsRightThumbStickXSmallerThan(float value)
        {
            for (int i = 0; i < mPlayerCurrentState.Length; ++i)
            {
                if (mPlayerCurrentState[i].ThumbSticks.Right.X < value)
                    return true;
            }

            return false;
        }

        #endregion

        #region Properties

        public TBaseGame BaseGame
        {
            get { return mBaseGame; }
        }

        /// <summary>
        /// Exposes both snapshots for checks the helpers above do not cover.
        /// </summary>
        public KeyboardState CurrentKeyboardState
        {
            get { return mCurrentKeyboardState; }
        }

        public KeyboardState LastKeyboardState
        {
            get { return mLastKeyboardState; }
        }

        #endregion
    }
}
