using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxvaZa.Utility
{
    /// <summary>
    /// Advances every started Timer, TimerArray and UpDownTimer once a frame. The game calls
    /// Update each frame; Timer.Start, TimerArray.Start and UpDownTimer.Start register here.
    /// </summary>
    public class TimerManager
    {
        private static readonly TimerManager _instance = new TimerManager();

        public static TimerManager Instance
        {
            get { return _instance; }
        }

        public List<UpDownTimer> UpDownTimerList = new List<UpDownTimer>();
        private readonly List<TimerArray> TimerArrayList = new List<TimerArray>();
        private readonly List<Timer> TimerList = new List<Timer>();

        internal void Add(Timer timer)
        {
            if (timer.Registered)
                return;
            timer.Registered = true;
            TimerList.Add(timer);
        }

        /// <summary>
        /// An array restarted while still registered is kept once, so it advances once a frame.
        /// </summary>
        public void Add(TimerArray array)
        {
            if (!TimerArrayList.Contains(array))
                TimerArrayList.Add(array);
        }

        public void Remove(TimerArray array)
        {
            TimerArrayList.Remove(array);
        }

        public void Add(UpDownTimer timer)
        {
            UpDownTimerList.Add(timer);
        }

        public void Remove(UpDownTimer timer)
        {
            UpDownTimerList.Remove(timer);
        }

        /// <summary>
        /// Advances the timers first, drops those no longer running, then lets the arrays and
        /// up-down timers move on to their next stage. Copies of the lists are walked because
        /// those updates start, add and remove timers.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (Timer timer in TimerList.ToArray())
                timer.Tick(gameTime);
            TimerList.RemoveAll(delegate(Timer timer)
            {
                timer.Registered = timer.Running;
                return !timer.Running;
            });
            foreach (TimerArray array in TimerArrayList.ToArray())
                array.Update(gameTime);
            foreach (UpDownTimer timer in UpDownTimerList.ToArray())
                timer.Update(gameTime);
        }
    }
}
