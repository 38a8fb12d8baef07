/*
 * Holds one active game state and switches to a new one through a fade handshake. If nothing is
 * active, SetActiveGameState starts the new state at once. Otherwise it queues the new state and
 * calls StartExit on the old one. Update then fades the old state out each tick until IsEndExiting
 * reports true. At that point it calls OnExit, promotes the queued state, and calls StartEnter
 * then OnEnter. After that, Update fades the new state in until IsEndEntering reports true. The
 * draw calls are forwarded only while a state is active.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Game
{
    public class TGameStateManager
    {
        private TBaseGame mBaseGame;
        private TGameState mActiveGameState;
        private TGameState mPendingGameState;

        public TGameStateManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
        }

        /// <summary>
        /// Update must not be called before SetActiveGameState, because mActiveGameState is
        /// dereferenced here without a null check.
        /// </summary>
        public void Update(float dt)
        {
            if (mPendingGameState != null)
            {
                if (!mActiveGameState.IsEndExiting())
                {
                    mActiveGameState.FadeOut(dt);
                }
                else
                {
                    mActiveGameState.OnExit();
                    mActiveGameState = mPendingGameState;
                    mPendingGameState = null;
                    mActiveGameState.StartEnter();
                    mActiveGameState.OnEnter(this);
                }
            }
            else
            {
                if (!mActiveGameState.IsEndEntering())
                {
                    mActiveGameState.FadeIn(dt);
                }
            }

            // The active state is updated on every tick, including during fades. On the tick where
            // the swap happens, the state updated here is already the new one.
            mActiveGameState.Update(dt);

        }

        public void Draw(float dt)
        {
            if (mActiveGameState != null)
            {
                mActiveGameState.Draw(dt);
            }
        }

        public void DrawInterface(float dt)
        {
            if (mActiveGameState != null)
            {
                mActiveGameState.DrawInterface(dt);
            }
        }

        public void SetActiveGameState(TGameState gameState)
        {
            if (mActiveGameState != null)
            {
                // A second call before the old state finishes exiting replaces the queued state
                // and calls StartExit again on the same active state.
                mPendingGameState = gameState;
                mActiveGameState.StartExit();
            }
            else
            {
                mActiveGameState = gameState;
                mActiveGameState.StartEnter();
                mActiveGameState.OnEnter(this);
            }
        }

        public TBaseGame BaseGame
        {
            get { return mBaseGame; }
        }

        public TGameState ActiveGameState
        {
            get { return mActiveGameState; }
        }
    }
}
