namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// The unit a duration (TimeSpan) is expressed in when it is turned into a number, or how it is kept.
	/// The callers spell several units in more than one way (Day, Days, days ...); those spellings are
	/// the same value, so a unit set under one spelling is read the same under another.
	/// Within a value the spellings stand in the order that makes ToString() give the main one
	/// (Days, Average ...), which is what the text shown to users and saved settings carry.
	/// </summary>
	public enum TimeSpanDurationTypeEnum
	{
		/// <summary>No unit chosen.</summary>
		NotSet = None,
		None = 0,

		Second = Seconds,
		seconds = Seconds,
		Seconds = 1,
		SECOND = Seconds,
		TIMESPANDURATIONTYPE_TOTALSECONDS = Seconds,

		Minute = Minutes,
		minutes = Minutes,
		TotalMinutes = Minutes,
		Minutes = 2,

		Hour = Hours,
		hours = Hours,
		Hours = 3,
		TotalHours = Hours,

		Day = Days,
		Days = 4,
		days = Days,

		Week = Weeks,
		Weeks = 5,
		weeks = Weeks,

		/// <summary>A month as a twelfth of a year.</summary>
		Month = Months,
		Months = 6,
		months = Months,
		CalendarMonths = Months,

		Year = Years,
		years = Years,
		Years = 7,

		Milliseconds = 8,
		Millisecond = Milliseconds,

		/// <summary>The duration is kept as a TimeSpan, not turned into a number.</summary>
		duration = TimeSpan,
		Duration = TimeSpan,
		Time = TimeSpan,
		TimeSpan = 9,
		TimeDays = TimeSpan,
		Raw = TimeSpan,
		Standard = TimeSpan,

		/// <summary>The unit is picked from the values themselves.</summary>
		Auto = Automatic,
		Default = Automatic,
		Automatic = 10,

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
