namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// The unit a duration (TimeSpan) is expressed in when it is turned into a number, or how it is kept.
	/// The callers spell several units in more than one way (Day, Days, days ...); those spellings are
	/// the same value, so a unit set under one spelling is read the same under another.
	/// </summary>
	public enum TimeSpanDurationTypeEnum
	{
		/// <summary>No unit chosen.</summary>
		None = 0,
		NotSet = None,

		Seconds = 1,
		Second = Seconds,
		seconds = Seconds,
		SECOND = Seconds,
		TIMESPANDURATIONTYPE_TOTALSECONDS = Seconds,

		Minutes = 2,
		Minute = Minutes,
		minutes = Minutes,
		TotalMinutes = Minutes,

		Hours = 3,
		Hour = Hours,
		hours = Hours,
		TotalHours = Hours,

		Days = 4,
		Day = Days,
		days = Days,

		Weeks = 5,
		Week = Weeks,
		weeks = Weeks,

		/// <summary>A month as a twelfth of a year.</summary>
		Months = 6,
		Month = Months,
		months = Months,
		CalendarMonths = Months,

		Years = 7,
		Year = Years,
		years = Years,

		Milliseconds = 8,
		Millisecond = Milliseconds,

		/// <summary>The duration is kept as a TimeSpan, not turned into a number.</summary>
		TimeSpan = 9,
		duration = TimeSpan,
		Duration = TimeSpan,
		Time = TimeSpan,
		TimeDays = TimeSpan,
		Raw = TimeSpan,
		Standard = TimeSpan,

		/// <summary>The unit is picked from the values themselves.</summary>
		Automatic = 10,
		Auto = Automatic,
		Default = Automatic,

		/// <summary>The value is a point in time, not a duration.</summary>
		DateTime = 11,

		/// <summary>Not a unit: the total of the durations.</summary>
		Total = 12,

		/// <summary>The unit is not known (yet).</summary>
		Unknown = 13,

		/// <summary>The unit could not be worked out.</summary>
		Error = 14,

		/// <summary>The value is no duration, so no unit applies.</summary>
		NotApplicable = 15,
	}
}
