using System.IO;
using Microsoft.Xna.Framework;

namespace IxvaZa.Utility
{
    /// <summary>
    /// Counts milliseconds from Start until MillisecondsUntilExpire have passed. Start hands the
    /// timer to TimerManager, which advances it once a frame; StartManual leaves it to the owner,
    /// whose Update calls advance it. Update does nothing to a timer the manager advances, so a
    /// frame never counts twice. Delta is the 0..1 progress: 0 before the start, 1 once expired.
    /// </summary>
    public class Timer
    {
        public string Name { get; set; }

        public float MillisecondsUntilExpire { get; set; }

        public float SecondsUntilExpire
        {
            get { return MillisecondsUntilExpire / 1000f; }
            set { MillisecondsUntilExpire = value * 1000f; }
        }

        public bool Running { get; private set; }

        public bool Expired { get; private set; }

        /// <summary>
        /// Milliseconds counted since the start, including any start delay.
        /// </summary>
        protected float Elapsed;

        /// <summary>
        /// Milliseconds from the start before the timed span begins (StopwatchTimer sets it).
        /// </summary>
        protected float Delay;

        private bool Manual;

        /// <summary>
        /// True while the timer is in TimerManager's list.
        /// </summary>
        internal bool Registered;

        public float Delta
        {
            get
            {
                if (Expired)
                    return 1f;
                if (Elapsed <= Delay || MillisecondsUntilExpire <= 0)
                    return 0f;
                return MathHelper.Clamp((Elapsed - Delay) / MillisecondsUntilExpire, 0f, 1f);
            }
        }

        public void Start()
        {
            Begin(false);
            TimerManager.Instance.Add(this);
        }

        public void StartManual()
        {
            Begin(true);
        }

        private void Begin(bool manual)
        {
            Elapsed = 0;
            Expired = false;
            Running = true;
            Manual = manual;
        }

        /// <summary>
        /// Halts the count where it is; Delta keeps its value and Expired stays false.
        /// </summary>
        public void Stop()
        {
            Running = false;
        }

        public void Reset()
        {
            Running = false;
            Expired = false;
            Elapsed = 0;
        }

        public void Update(GameTime time)
        {
            if (Manual)
                Advance(time);
        }

        /// <summary>
        /// TimerManager's once-a-frame step.
        /// </summary>
        internal void Tick(GameTime time)
        {
            if (!Manual)
                Advance(time);
        }

        protected void Advance(GameTime time)
        {
            if (!Running)
                return;
            Elapsed += (float)time.ElapsedGameTime.TotalMilliseconds;
            if (Elapsed >= Delay + MillisecondsUntilExpire)
            {
                Running = false;
                Expired = true;
            }
        }

        /// <summary>
        /// Moves the count to the given 0..1 progress, for example 0.25 of a 400 ms timer is 100 ms.
        /// </summary>
        public void SetDelta(float delta)
        {
            Elapsed = Delay + delta * MillisecondsUntilExpire;
        }

        public float FloatSmoothStep(float start, float end)
        {
            return MathHelper.SmoothStep(start, end, Delta);
        }

        public Vector2 Vector2SmoothStep(Vector2 start, Vector2 end)
        {
            return Vector2.SmoothStep(start, end, Delta);
        }

        /// <summary>
        /// The write order must match ReadStream.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            stream.Write(Elapsed);
            stream.Write(Delay);
            stream.Write(MillisecondsUntilExpire);
            stream.Write(Running);
            stream.Write(Expired);
            stream.Write(Manual);
        }

        /// <summary>
        /// A timer read back running and not manual goes back to TimerManager.
        /// </summary>
        public void ReadStream(BinaryReader stream)
        {
            Elapsed = stream.ReadSingle();
            Delay = stream.ReadSingle();
            MillisecondsUntilExpire = stream.ReadSingle();
            Running = stream.ReadBoolean();
            Expired = stream.ReadBoolean();
            Manual = stream.ReadBoolean();
            if (Running && !Manual)
                TimerManager.Instance.Add(this);
        }
    }
}
