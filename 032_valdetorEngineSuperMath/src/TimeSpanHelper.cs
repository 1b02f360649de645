namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// Turns durations into numbers in a chosen unit, and picks the unit that suits a set of durations.
	/// </summary>
	public static class TimeSpanHelper
	{
		private const double DaysInYear = 365.25;

		/// <summary>
		/// The duration as a number in the given unit (a month is a twelfth of a year). A type that is no
		/// unit (TimeSpan, Automatic, None ...) gives minutes.
		/// </summary>
		public static double GetTimeValueByType(this TimeSpan timeSpan, TimeSpanDurationTypeEnum timeSpanDurationType)
		{
			return timeSpanDurationType switch
			{
				TimeSpanDurationTypeEnum.Milliseconds => timeSpan.TotalMilliseconds,
				TimeSpanDurationTypeEnum.Seconds => timeSpan.TotalSeconds,
				TimeSpanDurationTypeEnum.Hours => timeSpan.TotalHours,
				TimeSpanDurationTypeEnum.Days => timeSpan.TotalDays,
				TimeSpanDurationTypeEnum.Weeks => timeSpan.TotalDays / 7d,
				TimeSpanDurationTypeEnum.Months => timeSpan.TotalDays / (DaysInYear / 12d),
				TimeSpanDurationTypeEnum.Years => timeSpan.TotalDays / DaysInYear,
				_ => timeSpan.TotalMinutes,
			};
		}

		/// <summary>
		/// The largest unit that the mean duration exceeds: days, hours, minutes, else seconds
		/// (the same steps the duration histogram takes). No durations give seconds.
		/// </summary>
		public static TimeSpanDurationTypeEnum BestTimeSpanDurationType(TimeSpan[] values)
		{
			if (values == null || values.Length == 0)
				return TimeSpanDurationTypeEnum.Seconds;

			var meanSeconds = values.Average(p => Math.Abs(p.TotalSeconds));
			if (meanSeconds > TimeSpan.FromDays(1).TotalSeconds)
				return TimeSpanDurationTypeEnum.Days;
			if (meanSeconds > TimeSpan.FromHours(1).TotalSeconds)
				return TimeSpanDurationTypeEnum.Hours;
			if (meanSeconds > TimeSpan.FromMinutes(1).TotalSeconds)
				return TimeSpanDurationTypeEnum.Minutes;
			return TimeSpanDurationTypeEnum.Seconds;
		}

		/// <summary>The best unit for the TimeSpan values among these; other values are passed over.</summary>
		public static TimeSpanDurationTypeEnum BestTimeSpanDurationType(object[] values)
		{
			return BestTimeSpanDurationType(values.OfType<TimeSpan>().ToArray());
		}
	}
}
