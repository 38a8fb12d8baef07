// Stand-in for XNA Framework 3.x: the timing values handed to Update and Draw.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        private TimeSpan totalGameTime;
        private TimeSpan elapsedGameTime;
        private bool isRunningSlowly;

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
            : this(totalRealTime, elapsedRealTime, totalGameTime, elapsedGameTime, false)
        {
        }

        /// <summary>
        /// The real-time arguments are dropped; XNA 3.x keeps them as TotalRealTime and
        /// ElapsedRealTime.
        /// </summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            this.totalGameTime = totalGameTime;
            this.elapsedGameTime = elapsedGameTime;
            this.isRunningSlowly = isRunningSlowly;
        }

        public TimeSpan TotalGameTime { get { return totalGameTime; } }
        public TimeSpan ElapsedGameTime { get { return elapsedGameTime; } }
        public bool IsRunningSlowly { get { return isRunningSlowly; } }
    }
}
