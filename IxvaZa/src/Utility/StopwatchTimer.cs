using Microsoft.Xna.Framework;

namespace IxvaZa.Utility
{
    /// <summary>
    /// A Timer whose timed span begins MillisecondsUntilStart after Start. Running covers the wait
    /// and the span; Started turns true when the span begins and stays true after it expires,
    /// until Reset or the next Start. Delta stays 0 during the wait.
    /// </summary>
    public class StopwatchTimer : Timer
    {
        public float MillisecondsUntilStart
        {
            get { return Delay; }
            set { Delay = value; }
        }

        public float SecondsUntilStart
        {
            get { return Delay / 1000f; }
            set { Delay = value * 1000f; }
        }

        public bool Started
        {
            get { return Expired || (Running && Elapsed >= Delay); }
        }

        /// <summary>
        /// Advances the timer by the elapsed time whichever way it was started, so a caller can
        /// run it forward on its own (CameraNode steps a pan frame by frame).
        /// </summary>
        public void ManualUpdate(GameTime gameTime)
        {
            Advance(gameTime);
        }

        public Vector2 Vector2Lerp(Vector2 start, Vector2 end)
        {
            return Vector2.Lerp(start, end, Delta);
        }

        public Vector4 Vector4Lerp(Vector4 start, Vector4 end)
        {
            return Vector4.Lerp(start, end, Delta);
        }
    }
}
