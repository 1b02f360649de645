using System;

namespace valdetor.Engine.SuperMath
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// Returns a DateTime of the first day of the month of the specified date
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public static DateTime YearMonth(this DateTime time)
		{
			return new DateTime(time.Year, time.Month, 1);
		}

		/// <summary>
		/// Month and day are zero-padded to two digits; the year is not padded, so year 999 gives
		/// "999-01-05".
		/// </summary>
		public static string ToStringYYYY_MM_DD(this DateTime dateValue)
		{
			return $"{dateValue.Year}-{dateValue.Month:00}-{dateValue.Day:00}";

		}

	}
}
