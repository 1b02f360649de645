namespace valdetor.Engine.SuperMath
{
	/// <summary>
	/// How a group of values is aggregated into one value. The callers spell several functions in more
	/// than one way (Average, AVERAGE, Avg, Mean ...); those spellings are the same value.
	/// </summary>
	public enum EnumAggregateFunction
	{
		None = 0,
		NotDefined = None,
		UnDefined = None,
		Undefined = None,
		Unknown = None,

		/// <summary>The number of values.</summary>
		Count = 1,
		COUNT = Count,
		count = Count,
		CountAll = Count,

		/// <summary>The number of cases.</summary>
		CaseCount = 2,
		CASE_COUNT = CaseCount,
		CountCaseId = CaseCount,

		/// <summary>The number of events.</summary>
		EventCount = 3,
		EVENT_COUNT = EventCount,
		CountEvents = EventCount,
		CountEvent = EventCount,

		/// <summary>The number of distinct values.</summary>
		CountDistinct = 4,
		Count_Distinct = CountDistinct,
		DistinctCount = CountDistinct,
		CountUnique = CountDistinct,

		Average = 5,
		AVERAGE = Average,
		Avg = Average,
		avg = Average,
		Mean = Average,
		MEAN = Average,

		Median = 6,
		MEDIAN = Median,
		Med = Median,
		Media = Median,
		median = Median,

		Max = 7,
		MAX = Max,
		MAXIMUM = Max,
		Maximum = Max,
		max = Max,

		Min = 8,
		MIN = Min,
		MINIMUM = Min,
		Minimum = Min,

		Sum = 9,
		SUM = Sum,
		sum = Sum,
		Total = Sum,

		/// <summary>The number of empty values.</summary>
		CountOfEmptyValues = 10,
		NoneCount = CountOfEmptyValues,

		/// <summary>The number of values that are not empty.</summary>
		CountOfNotEmptyValues = 11,
		NotNoneCount = CountOfNotEmptyValues,

		/// <summary>The share of the cases, in percent.</summary>
		CasePercent = 12,
		PercentCases = CasePercent,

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
