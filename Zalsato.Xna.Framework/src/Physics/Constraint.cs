/*
 * Base type for physics constraints. Each instance takes a unique id from one counter shared by
 * all subclasses. Subclasses supply PreStep, which runs before a solver iteration, and Solve,
 * which does the solving and returns a bool. OnAdded sets the Registered bit in Flags and
 * OnRemoved clears it, leaving every other bit as it was.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    /// <summary>
    /// A constraint defines any spatial constraint that can be used to effect multiple
    /// objects.  For instance, a constraint that limits rotation on a door hinge.
    /// </summary>
    public abstract class Constraint
    {
        /// <summary>
        /// Shared by every subclass and changed only through Interlocked.Increment, so constructors
        /// running on different threads never receive the same id.
        /// </summary>
        private static int instanceCount;

        #region Fields...

        internal int id;
        internal bool satisfied;

        #endregion

        #region Properties...

        /// <summary>
        /// The unique identifier.
        /// </summary>
        public int Id
        {
            get { return id; }
        }

        #endregion

        #region Fields...

        /// <summary>
        /// A set of flags that can effect how the constraint is solved.
        /// </summary>
        public ConstraintFlags Flags;

        #endregion

        #region Constructors...

        /// <summary>
        /// Constructor...
        /// </summary>
        protected Constraint()
        {
            // Increment returns the new value, so the counter, which starts at 0, gives the first
            // constraint id 1, the next 2, and so on.
            id = Interlocked.Increment(ref instanceCount);
        }

        #endregion

        #region Methods...

        /// <summary>
        /// Called to prepare this constraint for its next solver iteration step.
        /// </summary>
        /// <param name="elapsed">The elapsed time, in seconds, of the last frame/update</param>
        protected internal abstract void PreStep(float elapsed);

        /// <summary>
        /// Called by the physics solver when this constraint needs to be (re)satisfied.
        /// </summary>
        /// <param name="elapsed">The elapsed time, in seconds, of the last frame/update</param>
        protected internal abstract bool Solve(float elapsed);

        /// <summary>
        /// Called when this constraint is added to the physics simulation.
        /// </summary>
        protected internal virtual void OnAdded()
        {
            // OR adds the Registered bit and keeps any flags a caller has already set.
            Flags = Flags | ConstraintFlags.Registered;
        }

        /// <summary>
        /// Called when this constraint is removed from the physics simulation.
        /// </summary>
        protected internal virtual void OnRemoved()
        {
            // AND with the complement clears only the Registered bit. For example, Registered plus
            // another flag leaves just the other flag.
            Flags = Flags & ~ConstraintFlags.Registered;
        }

        #endregion
    }
}
