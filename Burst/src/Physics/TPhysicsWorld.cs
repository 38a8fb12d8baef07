/*
 * Holds static and dynamic TBody lists and advances the dynamic ones through three passes per
 * step. The passes are: prepare and test against static bodies, then test against other dynamic
 * bodies, then resolve. Simulate advances by the given dt directly. SimulateFixedTimeStep instead
 * collects time and runs whole steps of sTimeStep. Adding a body links it back to this world, and
 * removing it clears that link.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Burst.Physics
{
    public class TPhysicsWorld
    {

        #region Public Members

        /// <summary>
        /// Public, static and writable, so one value is shared by every world.
        /// </summary>
        public static Vector3 sGravity = new Vector3(0.0f, -9.8f, 0.0f);
        public static float sTimeStep = 0.033333335f;
        public static readonly float sEpsilon = 0.00001f;

        #endregion

        #region Private Members

        private List<TBody> mStaticBodies = new List<TBody>();
        private List<TBody> mDynamicBodies = new List<TBody>();
        private float mRemainingTime;

        #endregion
        #region Methods

        public TPhysicsWorld()
        {
        }

        public void Simulate(float dt)
        {
            AdvanceTime(dt);
        }

        /// <summary>
        /// With dt 0.05 the first call runs one step and carries about 0.0167; a next dt of 0.01
        /// brings this to about 0.0267, which runs no step. The leftover carries forward but is
        /// never simulated in the same call.
        /// </summary>
        public void SimulateFixedTimeStep(float dt)
        {
            mRemainingTime += dt;
            while (mRemainingTime >= sTimeStep)
            {
                mRemainingTime -= sTimeStep;
                AdvanceTime(sTimeStep);
            }
        }

        /// <summary>
        /// Every body finishes its static collisions before any dynamic pairs are tested, and
        /// resolution waits until all pairs are processed; inactive bodies skip only the static
        /// pass.
        /// </summary>
        private void AdvanceTime(float dt)
        {
            for (int i = 0; i < mDynamicBodies.Count; ++i)
            {
                mDynamicBodies[i].PrepareCollisionPhase(dt);
                if (mDynamicBodies[i].IsActive)
                {
                    mDynamicBodies[i].ProcessCollisionWithStaticBodies(
                        mStaticBodies, dt);
                }
            }

            for (int i = 0; i < mDynamicBodies.Count; ++i)
            {
                // Each body receives the full dynamic list, which includes itself.
                mDynamicBodies[i].ProcessCollisionWithDynamicBodies(
                    mDynamicBodies, dt);
            }

            for (int i = 0; i < mDynamicBodies.Count; ++i)
            {
                mDynamicBodies[i].ResolveCollisionResult(dt);
            }
        }

        public void AddStaticBody(TBody body)
        {
            mStaticBodies.Add(body);
            body.PhysicsWorld = this;
            // Static bodies get their shapes updated once, when added; dynamic bodies are not
            // updated here.
            body.UpdateShapes();
        }

        public void RemoveStaticBody(TBody body)
        {
            // List.Remove drops only the first match; the world link is cleared even if the body
            // was not in the list.
            mStaticBodies.Remove(body);
            body.PhysicsWorld = null;
        }

        public void AddDynamicBody(TBody body)
        {
            mDynamicBodies.Add(body);
            body.PhysicsWorld = this;
        }

        public void RemoveDynamicBody(TBody body)
        {
            mDynamicBodies.Remove(body);
            body.PhysicsWorld = null;
        }

        #endregion

        #region Properties

        public List<TBody> StaticBodies
        {
            get { return mStaticBodies; }
        }

        public List<TBody> DynamicBodies
        {
            get { return mDynamicBodies; }
        }

        #endregion
    }
}
