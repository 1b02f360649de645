namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// How a group of values is aggregated into one value. The callers spell several functions in more
	/// than one way (Average, AVERAGE, Avg, Mean ...); those spellings are the same value.
	/// Within a value the spellings stand in the order that makes ToString() give the main one
	/// (Days, Average ...), which is what the text shown to users and saved settings carry.
	/// </summary>
	public enum EnumAggregateFunction
	{
		NotDefined = None,
		UnDefined = None,
		Undefined = None,
		None = 0,
		Unknown = None,

		/// <summary>The number of values.</summary>
		COUNT = Count,
		count = Count,
		Count = 1,
		CountAll = Count,

		/// <summary>The number of cases.</summary>
		CASE_COUNT = CaseCount,
		CountCaseId = CaseCount,
		CaseCount = 2,

		/// <summary>The number of events.</summary>
		EVENT_COUNT = EventCount,
		CountEvents = EventCount,
		CountEvent = EventCount,
		EventCount = 3,

		/// <summary>The number of distinct values.</summary>
		Count_Distinct = CountDistinct,
		DistinctCount = CountDistinct,
		CountUnique = CountDistinct,
		CountDistinct = 4,

		AVERAGE = Average,
		Avg = Average,
		avg = Average,
		Average = 5,
		Mean = Average,
		MEAN = Average,

		MEDIAN = Median,
		Median = 6,
		Med = Median,
		Media = Median,
		median = Median,

		Max = 7,
		MAX = Max,
		MAXIMUM = Max,
		Maximum = Max,
		max = Max,

		MIN = Min,
		MINIMUM = Min,
		Minimum = Min,
		Min = 8,

		SUM = Sum,
		sum = Sum,
		Total = Sum,
		Sum = 9,

		/// <summary>The number of empty values.</summary>
		NoneCount = CountOfEmptyValues,
		CountOfEmptyValues = 10,

		/// <summary>The number of values that are not empty.</summary>
		NotNoneCount = CountOfNotEmptyValues,
		CountOfNotEmptyValues = 11,

		/// <summary>The share of the cases, in percent.</summary>
		PercentCases = CasePercent,
		CasePercent = 12,

		/// <summary>The number of rows, empty or not.</summary>
		RowCount = 13,
		DistinctCountOfNotEmptyValues = 14,
		CountDistinctWithActivity = 15,
		StandardDeviation = 16,
		First = 17,
		Last = 18,
		AnyValue = 19,
		AbsoluteFrequency = 20,
		ExistsInGroup = 21,
		CalculationValueTypeCount = 22,
		DependantValue = 23,
		Label = 24,
		UserList = 25,
	}
}
