/*
 * Keeps a game clock that can run faster or slower than real time and survives reloads through a
 * storage dictionary. Game seconds are (_baseTime + real ticks since _startTicks × scale) × 1E-7
 * plus the jump offset, counted in 100 ns ticks. Changing the scale first folds the elapsed time
 * into _baseTime and restarts _startTicks, so game time does not jump. Awake sets the static
 * Instance and loads or seeds the stored values; each later change writes them back. The static
 * members go through Instance, so a Timing must have woken first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXBERO.Scheduling
{
    public class Timing : MonoBehaviour
	{
		/// <summary>
		/// TimingScaleRestore uses the same lifecycle and key by default, so both components edit
		/// one dictionary.
		/// </summary>
		[SerializeField]
        private Storage.StorageLifecycle StorageLifecycle = IXBERO.Storage.StorageLifecycle.Game;
		[SerializeField]
        private string StorageKey = "Timing";
		
        public delegate void TimingChangeEndedHandler ();
        public const string BaseTimeKey = "BaseTime";
        public const string StartTicksKey = "StartTicks";
        public const string OffsetKey = "Offset";
        /// <summary>
        /// Upper bound for Unity's Time.timeScale in SetAnimationScale.
        /// </summary>
        public double maximumTimeScale = 5.0f;
        /// <summary>
        /// Game time in ticks accumulated up to _startTicks.
        /// </summary>
        private long _baseTime;
        /// <summary>
        /// UTC ticks at which the current scale took effect.
        /// </summary>
        private long _startTicks = -1;
        /// <summary>
        /// Total ticks added by MakeTimeJump, kept apart from the scaled clock.
        /// </summary>
        private long _offset = 0;
        private double _scale = 1.0f;
        
        private Dictionary<string, object> _state;
        
        /// <summary>
        /// Fired when the scale is set back to 1 and after each time jump.
        /// </summary>
        public event TimingChangeEndedHandler TimingChangeEnded;

        private void FireTimingChangeEnded ()
        {
            if (TimingChangeEnded != null)
            {
                TimingChangeEnded();
            }
        }

        public static Timing Instance;

        public static double scale
        {
            get
            {
                return Instance.GameScale;
            }

            set
            {
                Instance.GameScale = value;
            }
        }

        public static double time
        {
            get
            {
                return Instance.GameTime;
            }
        }

        public static DateTime ToUtc (double seconds)
        {
            return Instance.ToUtc_internal (seconds);
        }

        public static double UtcNow
        {
            get
            {
                // DateTime ticks are 100 ns units, so multiplying by 1E-7 gives seconds since the
                // start of DateTime's range.
                return DateTime.UtcNow.Ticks * 1E-7;
            }

        }

        /// <summary>
        /// Reads 14 digits as year, month, day, hour, minute and second in local time, converts
        /// them to UTC and returns whole seconds; any parse or range failure is logged and gives 0.
        /// </summary>
        public static long ConvertYMDhmsToUtc (string ymdhms)
        {
            try
            {
                int y = Int32.Parse (ymdhms.Substring (0, 4));
                int m = Int32.Parse (ymdhms.Substring (4, 2));
                int d = Int32.Parse (ymdhms.Substring (6, 2));
                int h = Int32.Parse (ymdhms.Substring (8, 2));
                int minute = Int32.Parse (ymdhms.Substring (10, 2));
                int s = Int32.Parse (ymdhms.Substring (12, 2));
                var utc = new DateTime (y, m, d, h, minute, s, DateTimeKind.Local).ToUniversalTime ();

                return utc.Ticks / TimeSpan.TicksPerSecond;
            }
            catch (Exception ex)
            {
                Debug.LogWarning (string.Format ("Unable to parse ymdhms format {0}: {1}.", ymdhms, ex));
                return 0;
            }
        }

        public double GameScale
        {
            get
            {
                return _scale;
            }

            set
            {
                // The clock and Unity's animation time scale receive the same value here, while
                // SetGameScale lets them differ.
                SetBuildingScale (value);

                SetAnimationScale (value);
            }
        }

        public double GameTime
        {
            get
            {
                // Example: an _offset of 36000000000 ticks adds 3600 seconds.
                return _offset * 1E-7 + GameTimeWithoutOffset;
            }
        }

        public bool TimingChangeActive
        {
            get
            {
                return (_scale != 1);
            }
        }

        [Obsolete("Use Timing.GameTime")]
        public double t
        {
            get
            {
                return GameTime;
            }
        }

        [Obsolete("Use Timing.GameScale")]
        public double s
        {
            get
            {
                return GameScale;
            }

            set
            {
                GameScale = value;
            }
        }

        public void SetGameScale(double scale, double animationScaleMultiplier)
        {
            SetBuildingScale(scale);
            // Example: scale 10 with multiplier 0.5 runs the clock ten times faster and sets
            // Unity's timeScale to 5.
            SetAnimationScale(scale * animationScaleMultiplier);
        }

        public void MakeTimeJump (TimeSpan jump)
        {
            // The offset is persisted at once and listeners are notified.
            _offset += jump.Ticks;
            _state [OffsetKey] = _offset;
            FireTimingChangeEnded ();
        }

        private double GameTimeWithoutOffset
        {
            get
            {
                // Example: _baseTime 0, 10 real seconds since _startTicks (1E8 ticks) and scale 2
                // give 2E8 × 1E-7 = 20 game seconds.
                return ((_baseTime + (DateTime.UtcNow.Ticks - _startTicks) * GameScale) * 1E-7);
            }
        }

        private void SetBuildingScale (double scale)
        {
            // Game time is read while the old scale is still set, before _scale changes; reversing
            // the order would rescale the elapsed span and make game time jump.
            _baseTime = (long)(TimeSpan.TicksPerSecond * GameTimeWithoutOffset);
            _startTicks = DateTime.UtcNow.Ticks;

            _state [Timing.StartTicksKey] = _startTicks;
            _state [Timing.BaseTimeKey] = _baseTime;

            _scale = scale;

            if (scale == 1)
            {
                FireTimingChangeEnded();
            }
        }

        private void SetAnimationScale (double scale)
        {
            // Clamped to between 1 and maximumTimeScale: 0.5 gives 1, and 8 with the default
            // maximum gives 5.
            UnityEngine.Time.timeScale = (float)Math.Max(1, Math.Min(maximumTimeScale, scale));
        }

        private DateTime ToUtc_internal (double seconds)
        {
            // Inverts GameTime at the current scale: seconds become ticks, offset and base are
            // removed, the rest is divided by the scale and added to _startTicks.
            return new DateTime (_startTicks + (long)((seconds * TimeSpan.TicksPerSecond - _offset - _baseTime) / GameScale));
        }

        private void Awake ()
        {
            Instance = this;
			_state = IXBERO.Storage.Storage.Get(StorageLifecycle).GetDictionary(StorageKey);
            
            // Resumes only when both values were stored; otherwise the clock starts now at game
            // time 0 and seeds the storage.
            if (_state.ContainsKey (Timing.StartTicksKey) && _state.ContainsKey (Timing.BaseTimeKey))
            {
                _startTicks = (long)_state [Timing.StartTicksKey];
                _baseTime = (long)_state [Timing.BaseTimeKey];
            }
            else
            {
                _startTicks = DateTime.UtcNow.Ticks;
                _baseTime = 0;
                _state [Timing.StartTicksKey] = _startTicks;
                _state [Timing.BaseTimeKey] = _baseTime;
            }

            object val;
            // The offset is taken only when it is stored as a long; otherwise it stays 0.
            if (_state.TryGetValue(OffsetKey, out val) && val is long)
            {
                _offset = (long)val;
            }
        }

        private void OnDestroy ()
        {
            // Unity's timeScale is put back to 1 so a clamped value does not outlive this
            // component.
            UnityEngine.Time.timeScale = 1.0f;
        }
    }
}
