using System;
using System.Globalization;

namespace LanvoRix
{
    /// <summary>
    /// Formats the numbers and times the game shows, in the player's culture.
    /// </summary>
    public class Formatter : Singleton<Formatter>
    {
        /// <summary>
        /// Shows the amount with group separators and at most two decimals, only where it has
        /// them: 1500 as "1,500", 2.5 as "2.5".
        /// </summary>
        public string GameCurrency(decimal value)
        {
            return value.ToString("#,0.##", CultureInfo.CurrentCulture);
        }

        public string GameCurrency(decimal value, int digits)
        {
            return value.ToString("N" + digits, CultureInfo.CurrentCulture);
        }

        public string Display(long value, string format)
        {
            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        public string Integer(int value)
        {
            return value.ToString("N0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Shows the two largest units: "1d 02h", "3h 05m", "4m 09s", "12s"; no time left shows
        /// as "0s".
        /// </summary>
        public static string FormatTimeLeft(int seconds)
        {
            TimeSpan left = TimeSpan.FromSeconds(Math.Max(seconds, 0));
            if (left.TotalDays >= 1)
            {
                return string.Format("{0}d {1:00}h", (int)left.TotalDays, left.Hours);
            }
            if (left.TotalHours >= 1)
            {
                return string.Format("{0}h {1:00}m", left.Hours, left.Minutes);
            }
            if (left.TotalMinutes >= 1)
            {
                return string.Format("{0}m {1:00}s", left.Minutes, left.Seconds);
            }
            return string.Format("{0}s", left.Seconds);
        }
    }
}
