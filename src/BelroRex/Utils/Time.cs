/*
 * Converts between a count of seconds and an HH:MM:SS string.
 */
using System;

namespace BelroRex.Utils
{
    internal static class Time
    {
        internal const long epoch = 62135596800L;

        /// <summary>
        /// Hours are not wrapped at 24: 3725 gives 01:02:05 and 90000 gives 25:00:00.
        /// </summary>
        internal static string NumToStr(long seconds)
        {
            return $"{(seconds / 3600):00}:{((seconds / 60) % 60):00}:{(seconds % 60):00}";
        }
        /// <summary>
        /// Reads the hours before the first colon and exactly two characters after each colon, so
        /// "01:02:05" gives 3725. A string with no colon, or one that starts with a colon, gives 0.
        /// A parse failure keeps what was summed so far; for example, "2:30" returns 9000.
        /// </summary>
        internal static long StrToNum(string cadtime)
        {
            long seconds = 0;
            if (string.IsNullOrEmpty(cadtime))
            {
                return 0;
            }
            int pos1 = cadtime.IndexOf(":");
            if (pos1 > 0)
            {
                int pos2 = cadtime.IndexOf(":", pos1 + 1);
                try
                {
                    seconds = int.Parse(cadtime.Substring(0, pos1)) * 3600;
                    seconds += int.Parse(cadtime.Substring(pos1 + 1, 2)) * 60;
                    seconds += int.Parse(cadtime.Substring(pos2 + 1, 2));
                }
                catch { }
            }
            return seconds;
        }

    }
}
