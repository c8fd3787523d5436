/*
 * Two-phase timer whose Delta climbs from 0 to 1 during the up phase (_timer1) and falls back from
 * 1 to 0 during the down phase (_timer2). Start resets the down timer, starts the up timer and
 * registers the object with TimerManager once. Update starts the down phase once the up phase has
 * expired and unregisters the object when the down phase expires. The Lerp and SmoothStep helpers
 * pass Delta straight to the XNA functions, so a value travels from start out to end and back
 * again. Each phase's length is set through its own seconds or milliseconds property.
 */
using System.IO;
using Microsoft.Xna.Framework;
using IxvaZa.Utility;
namespace IxvaZa.Utility {
    public class UpDownTimer {
        public UpDownTimer(string name) {
            Name = name;
            Reset();
        }

        public UpDownTimer() {
            Name = "Unnamed";
            Reset();
        }

        public string Name { get; set; }

        public bool Expired {
            get {
                return _timer2.Expired;
            }
        }

        /// <summary>
        /// True only during the down phase, which runs only after the up phase has expired.
        /// </summary>
        public bool Backwards {
            get {
                return _timer2.Running && _timer1.Expired;
            }
        }

        public bool Started {
            get {
                return _timer1.Running || _timer2.Running;
            }
        }

        public void Reset() {
            _timer1.Reset();
            _timer2.Reset();
        }

        public void Update(GameTime time) {
            // The Running and Expired checks start the down phase exactly once, so it does not
            // restart after it finishes.
            if(_timer1.Expired && !_timer2.Running && !_timer2.Expired)
                _timer2.Start();
            // Remove runs again on every Update after expiry, as long as Update is still being
            // called.
            if(_timer2.Expired)
                TimerManager.Instance.Remove(this);
        }

        /// <summary>
        /// The down phase is checked first, reversed: a down timer at 0.25 gives 0.75. In the gap
        /// after the up timer expires and before Update starts the down timer, neither timer runs,
        /// so the result is 0.
        /// </summary>
        public float Delta {
            get {
                if(_timer2.Running)
                    return 1f - _timer2.Delta;
                if(_timer1.Running)
                    return _timer1.Delta;
                if(Started == false)
                    return 0;
                if(Expired)
                    return 0;
                return 0;
            }
        }

        public float FloatSmoothStep(float start, float end) {
            return MathHelper.SmoothStep(start, end, Delta);
        }

        public Vector2 Vector2SmoothStep(Vector2 start, Vector2 end) {
            return Vector2.SmoothStep(start, end, Delta);
        }

        public Vector3 Vector3SmoothStep(Vector3 start, Vector3 end) {
            return Vector3.SmoothStep(start, end, Delta);
        }

        public Vector2 Vector2Lerp(Vector2 start, Vector2 end) {
            return Vector2.Lerp(start, end, Delta);
        }

        public Vector3 Vector3Lerp(Vector3 start, Vector3 end) {
            return Vector3.Lerp(start, end, Delta);
        }

        public Vector4 Vector4Lerp(Vector4 start, Vector4 end) {
            return Vector4.Lerp(start, end, Delta);
        }

        public float SecondsUntilDown {
            get {
                return _timer2.SecondsUntilExpire;
            }
            set {
                _timer2.SecondsUntilExpire = value;
            }
        }

        public float SecondsUntilUp {
            get {
                return _timer1.SecondsUntilExpire;
            }
            set {
                _timer1.SecondsUntilExpire = value;
            }
        }

        public float MillisecondsUntilDown {
            get {
                return _timer2.MillisecondsUntilExpire;
            }
            set {
                _timer2.MillisecondsUntilExpire = value;
            }
        }

        public float MillisecondsUntilUp {
            get {
                return _timer1.MillisecondsUntilExpire;
            }
            set {
                _timer1.MillisecondsUntilExpire = value;
            }
        }

        public void Start() {
            _timer2.Reset();
            _timer1.Start();
            // The Contains check keeps a restart from adding this timer to TimerManager a second
            // time.
            if(!TimerManager.Instance.UpDownTimerList.Contains(this))
                TimerManager.Instance.Add(this);
        }

        /// <summary>
        /// During the down phase the value is mirrored as 1 - start, matching how Delta reverses
        /// the down timer. Otherwise it goes to the up timer unchanged.
        /// </summary>
        public void SetDelta(float start) {
            if(Backwards) {
                _timer2.SetDelta(1f - start);
            } else {
                _timer1.SetDelta(start);
            }
        }

        /// <summary>
        /// Writes the up timer, then the down timer; ReadStream must read them back in the same
        /// order.
        /// </summary>
        public void Serialize(BinaryWriter stream) {
            _timer1.Serialize(stream);
            _timer2.Serialize(stream);
        }

        public void ReadStream(BinaryReader stream) {
            _timer1.ReadStream(stream);
            _timer2.ReadStream(stream);
        }

        /// <summary>
        /// Advances both inner timers before the phase check, so a switch to the down phase takes
        /// effect in the same call.
        /// </summary>
        public void ManualUpdate(GameTime gameTime) {
            _timer1.Update(gameTime);
            _timer2.Update(gameTime);
            Update(gameTime);
        }

        /// <summary>
        /// Field initializers run before any constructor body, so Reset in the constructors always
        /// finds both timers created.
        /// </summary>
        private readonly Timer _timer1 = new Timer();
        private readonly Timer _timer2 = new Timer();
    }
}
