using System;

namespace BelroRex.Utils
{
	internal static class Time
	{
		/// <summary>
		/// Seconds between year 1 and the Unix epoch, matching DateTime tick origin.
		/// </summary>
		internal const long epoch = 62135596800; // [s] from 0001-01-01 to 1970-01-01

		internal static string NumToStr(long seconds) // hh:mm:ss
		{
			return string.Format("{0:00}:{1:00}:{2:00}", seconds / 3600, (seconds / 60) % 60, seconds % 60);
		}

		/// <summary>
		/// Hours may have any digit count; minutes and seconds take exactly two digits. Example:
		/// "1:02:03" gives 3723. Bad input returns 0 or a partial sum.
		/// </summary>
		internal static long StrToNum(string cadtime) // hh:mm:ss
		{
			long l = 0;
			if (String.IsNullOrEmpty(cadtime))
				return 0;

			int pos1 = cadtime.IndexOf(':');
			if (pos1 > 0)
			{
				int pos2 = cadtime.IndexOf(':', pos1 + 1);
				try
				{
					l = int.Parse(cadtime.Substring(0, pos1)) * 3600;
					l += int.Parse(cadtime.Substring(pos1 + 1, 2)) * 60;
					l += int.Parse(cadtime.Substring(pos2 + 1, 2));
				}
				catch { }
			}
			return l;
		}
	}
}
