/*
 * Runs a list of named Timer stages one after another, with ID marking the current stage. Start
 * resets every stage, starts the first, fires OnStageStart and registers with TimerManager. Each
 * Update fires OnStageEnd when the current stage expires and moves on to the next stage. After the
 * last stage it either stops and unregisters, or restarts at stage LoopTo when that is set.
 * Subclasses override the three virtual hooks to react to these changes, and Delta reports the
 * current stage's progress, reversed as DeltaStyle demands.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IxvaZa.Utility {
    public class TimerArray {
        public int ID;

        public DeltaStyle deltaStyle;

        /// <summary>
        /// Set once the last stage has ended without looping, so later Update calls do not fire
        /// OnStageEnd again.
        /// </summary>
        private bool Stopped;

        public void SetLoopTo(int loopTo) {
            LoopTo = loopTo;
        }

        public List<Timer> TimerList = new List<Timer>();

        /// <summary>
        /// -1 means no looping; any other value is the stage index to resume at after the last
        /// stage ends.
        /// </summary>
        public int LoopTo = -1;

        public TimerArray(DeltaStyle style) {
            this.deltaStyle = style;
        }

        public float Delta {
            get {
                if(deltaStyle == DeltaStyle.Down)
                    return 1 - TimerList[ID].Delta;
                // PingPong reverses odd stages, so stages 0, 1, 2 and 3 run up, down, up, down.
                if(deltaStyle == DeltaStyle.PingPong) {
                    if(ID == 1)
                        return 1 - TimerList[ID].Delta;
                    if(ID % 2 == 0)
                        return TimerList[ID].Delta;
                    return 1 - TimerList[ID].Delta;
                }
                return TimerList[ID].Delta;
            }
        }

        public void AddStage(string name, float milli) {
            Timer b = new Timer();
            b.Name = name;
            b.MillisecondsUntilExpire = milli;
            TimerList.Add(b);
        }

        /// <summary>
        /// ID is not shifted, so inserting at or before the current stage while running changes
        /// which timer ID points to.
        /// </summary>
        public void AddStage(string name, float milli, int index) {
            Timer b = new Timer();
            b.Name = name;
            b.MillisecondsUntilExpire = milli;
            TimerList.Insert(index, b);
        }

        public string Stage {
            get {
                return TimerList[ID].Name;
            }
        }


        public virtual void OnStageUpdate(string stage, GameTime time) {

        }


        public virtual void OnStageEnd(string stage) {

        }

        public virtual void OnStageStart(string stage) {

        }

        /// <summary>
        /// An empty list makes Start do nothing, and the timer is not registered.
        /// </summary>
        public void Start() {
            if(TimerList.Count == 0)
                return;
            Reset();
            ID = 0;
            TimerList[0].Start();
            OnStageStart(TimerList[0].Name);
            TimerManager.Instance.Add(this);
        }

        /// <summary>
        /// Only the current stage's timer is stopped, and Stopped is left unchanged.
        /// </summary>
        public void Stop() {
            TimerList[ID].Stop();
            TimerManager.Instance.Remove(this);
        }

        public void Reset() {
            ID = 0;
            foreach(Timer t in TimerList)
                t.Reset();
            Stopped = false;
        }

        public bool Running {
            get {
                return TimerList[ID].Running;
            }
        }

        /// <summary>
        /// True only while the final stage is current and expired.
        /// </summary>
        public bool Expired {
            get {
                return ID == TimerList.Count - 1 && TimerList[ID].Expired;
            }
        }

        public void Update(GameTime time) {
            if(TimerList.Count == 0)
                return;
            if(TimerList[ID].Expired && !Stopped) {
                OnStageEnd(TimerList[ID].Name);
                if(ID < TimerList.Count - 1) {
                    ID++;
                    OnStageStart(TimerList[ID].Name);
                    TimerList[ID].Start();
                } else {
                    if(LoopTo == -1) {
                        Stopped = true;
                        // ID is pinned to the last stage so that Expired stays true after the
                        // sequence ends.
                        ID = TimerList.Count - 1;
                        TimerManager.Instance.Remove(this);
                    } else {
                        // Reset rewinds every stage and sets ID to 0. Stages before LoopTo are
                        // then skipped, because ID jumps straight to LoopTo.
                        Reset();
                        ID = LoopTo;
                        OnStageStart(TimerList[ID].Name);
                        TimerList[ID].Start();
                    }
                }
            } else {
                // OnStageUpdate fires only while the current stage runs, not on the Update that
                // handles its expiry.
                if(TimerList[ID].Running)
                    OnStageUpdate(TimerList[ID].Name, time);
            }
        }
    }
}
