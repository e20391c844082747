using System;
using System.Collections.Generic;
using IXBERO.Storage;

namespace LanvoRix
{
    /// <summary>
    /// An AbstractState that also knows each value as it stood at the start of the current local
    /// day. The first change of a key on a day records its old value; a key not changed today
    /// still has its start-of-day value. The record is kept in storage next to the state.
    /// </summary>
    public abstract class DailyAbstractState<T> : AbstractState<T> where T : DailyAbstractState<T>
    {
        private const string DayKey = "day";
        private const string ValuesKey = "values";

        public object GetStartOfDayValue(string key)
        {
            Dictionary<string, object> values = StartOfDayValues();
            object value;
            return values.TryGetValue(key, out value) ? value : GetValue(key);
        }

        public override void SetValue(string key, object value)
        {
            // The first values, set while the new state is made, count as the start of the day.
            Dictionary<string, object> values = StartOfDayValues();
            if (!isNewState && !values.ContainsKey(key))
            {
                values[key] = GetValue(key);
            }
            base.SetValue(key, value);
        }

        private Dictionary<string, object> StartOfDayValues()
        {
            Dictionary<string, object> record = Storage.Get(GetLifecycle()).GetDictionary(GetStorageKey() + "StartOfDay");
            long today = DateTime.Now.Date.Ticks;
            object day;
            if (!record.TryGetValue(DayKey, out day) || !(day is long) || (long)day != today || !(record.ContainsKey(ValuesKey)))
            {
                record[DayKey] = today;
                record[ValuesKey] = new Dictionary<string, object>();
            }
            return (Dictionary<string, object>)record[ValuesKey];
        }
    }
}
