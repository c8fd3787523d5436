// Stand-in for XNA Framework 3.1: the time of one step of the game loop (a class in 3.1).
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime()
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
            : this(totalRealTime, elapsedRealTime, totalGameTime, elapsedGameTime, false)
        {
        }

        // The elapsed real time and the running-slowly flag are taken to keep 3.1's signatures;
        // nothing reads them.
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalRealTime = totalRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; internal set; }

        public TimeSpan TotalGameTime { get; internal set; }

        public TimeSpan ElapsedGameTime { get; internal set; }
    }
}
