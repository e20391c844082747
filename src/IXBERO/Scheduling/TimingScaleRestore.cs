/*
 * Lets a time scale last until a set moment, across reloads, by editing the same storage
 * dictionary that Timing reads. SetScaleUntil applies the scale through Timing and stores it
 * together with its end tick. RestoreTimingScale runs in Awake and folds the scaled span up to
 * that end, or up to now if that is sooner, into the stored BaseTime and StartTicks. It then sets
 * the stored scale to 1 and changes only stored values, not a Timing instance.
 */
using System;
using System.Collections.Generic;

namespace IXBERO.Scheduling
{
    public class TimingScaleRestore : UnityEngine.MonoBehaviour
    {
        private const string StoredScaleKey = "Scale";
        private const string ScaleUntilKey = "ScaleUntilTick";
		[UnityEngine.SerializeField]
        private Storage.StorageLifecycle StorageLifecycle = 
            Storage.StorageLifecycle.Game;
        [UnityEngine.SerializeField]
        private string StorageKey = "Timing";

        public static TimingScaleRestore Instance { get; private set; }

        public void RestoreTimingScale()
        {
            Dictionary<string, object> dict = Storage.Storage
                .Get(StorageLifecycle).GetDictionary(StorageKey);

            // Nothing is changed unless all four values are stored.
            if (dict.ContainsKey(StoredScaleKey)
                && dict.ContainsKey(Timing.StartTicksKey)
                && dict.ContainsKey(Timing.BaseTimeKey)
                && dict.ContainsKey(ScaleUntilKey))
            {
                var tBase = (long)dict[Timing.BaseTimeKey];
                var tStart = (long)dict[Timing.StartTicksKey];
                var scale = (double)dict[StoredScaleKey];
                var scaleUntil = (long)dict[ScaleUntilKey];
                var tNow = DateTime.UtcNow.Ticks;
                // Example: base 0, scale 3, an end 10 s after StartTicks and now 20 s after it
                // give tStop at the end and a new base of 30 s in ticks; the remaining 10 s then
                // count at scale 1 from tStop.
                var tStop = Math.Min(scaleUntil, tNow);

                var newTBase = (long)(tBase + (tStop - tStart) * scale);

                dict[Timing.StartTicksKey] = tStop;
                dict[Timing.BaseTimeKey] = newTBase;
                dict[StoredScaleKey] = 1d; //reset scale if needed
            }
        }

        //Set a scale that lasts until a specific time! 
        public void SetScaleUntil(double scale, DateTime until)
        {
            // Converted first so the comparison with DateTime.UtcNow uses the same time zone.
            var utcTimeUntil = until.ToUniversalTime();
            Dictionary<string, object> dict = Storage.Storage
                .Get(StorageLifecycle).GetDictionary(StorageKey);

            if (Timing.Instance != null)
            {
                // The call does nothing when no Timing has woken or the end time is not in the
                // future.
                if (utcTimeUntil.Ticks > DateTime.UtcNow.Ticks)
                {
                    Timing.scale = scale;
                    dict[StoredScaleKey] = scale;
                    dict[ScaleUntilKey] = utcTimeUntil.Ticks;
                }
            }
        }

        private void Awake()
        {
            Instance = this;
            RestoreTimingScale();
        }
    }
}
