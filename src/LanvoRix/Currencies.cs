using System.Collections.Generic;
using System.Linq;
using IXBERO.Storage;

namespace LanvoRix
{
    /// <summary>
    /// Amounts of the game's currencies by key ("Cash", "Gold", "XP"). A value does not change
    /// once made: adding gives a new Currencies, so a balance kept as an earlier value stays as it
    /// was.
    /// </summary>
    public class Currencies : IStorable
    {
        private Dictionary<string, decimal> _values = new Dictionary<string, decimal>();

        public Currencies()
        {
        }

        public Currencies(string key, decimal value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// Returns 0 for a currency this value does not hold.
        /// </summary>
        public decimal GetValue(string key)
        {
            decimal value;
            return _values.TryGetValue(key, out value) ? value : 0m;
        }

        public static Currencies operator +(Currencies a, Currencies b)
        {
            Currencies sum = new Currencies();
            foreach (KeyValuePair<string, decimal> pair in a._values.Concat(b._values))
            {
                sum._values[pair.Key] = sum.GetValue(pair.Key) + pair.Value;
            }
            return sum;
        }

        public void FromStorage(IDictionary<string, object> dict)
        {
            _values = dict.ToDictionary(pair => pair.Key, pair => (decimal)pair.Value);
        }

        public IDictionary<string, object> ToStorage()
        {
            return _values.ToDictionary(pair => pair.Key, pair => (object)pair.Value);
        }
    }
}
