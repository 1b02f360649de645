/*
 * Turns TimeSpan values into plain numbers in a chosen unit, dropping nulls and any non-TimeSpan
 * entries. The object overload keeps only boxed TimeSpans and passes them to the nullable
 * overload, which does the unit conversion.
 */
using valdetor.Engine.SuperMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Helpers
{
	public class DurationHelper
	{
		/// <summary>
		/// Convert DBNull / TimeSpan Values to double values based on the duration type
		/// </summary>
		/// <param name="values"></param>
		/// <param name="durationType"></param>
		/// <returns></returns>
		public static IEnumerable<double> ConvertToValues(object[] values, TimeSpanDurationTypeEnum durationType)
		{
			// "as TimeSpan?" yields null for DBNull or any other type, so only real TimeSpans
			// survive the Where.
			return ConvertToValues(values.Select(v => new { value = v, timeSpan = v as TimeSpan? })
				.Where(c => c.timeSpan != null)
				.Select(c => c.timeSpan)
				.ToArray(),
				durationType);
		}

		/// <summary>
		/// Convert TimeSpan values to double values based on duration type
		/// </summary>
		/// <param name="values"></param>
		/// <param name="durationType"></param>
		/// <returns></returns>
		public static IEnumerable<double> ConvertToValues(TimeSpan?[] values, TimeSpanDurationTypeEnum durationType)
		{
			// Stays null when durationType matches no case, and the method then returns null
			// rather than an empty sequence.
			IEnumerable<double> durations = null;
			switch (durationType)
			{
				case TimeSpanDurationTypeEnum.Seconds:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalSeconds);
					break;

				case TimeSpanDurationTypeEnum.Minutes:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalMinutes);
					break;

				case TimeSpanDurationTypeEnum.Hours:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalHours);
					break;

				case TimeSpanDurationTypeEnum.Days:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalDays);
					break;

				// Weeks, months and years are fixed day counts (7, 30 and 365), not calendar
				// lengths. Example: 36 hours gives 1.5 in Days and about 0.214 in Weeks.
				case TimeSpanDurationTypeEnum.Weeks:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalDays / 7);
					break;

				case TimeSpanDurationTypeEnum.Months:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalDays / 30);
					break;

				case TimeSpanDurationTypeEnum.Years:
					durations = values.Where(v => v != null).Select(v => v.Value.TotalDays / 365);
					break;
			}

			if (durations == null)
			{
				return null;
			}

			// ToArray evaluates the lazy query once, so callers that enumerate the result several
			// times do not repeat the conversion.
			return durations.ToArray();
		}
	}
}
