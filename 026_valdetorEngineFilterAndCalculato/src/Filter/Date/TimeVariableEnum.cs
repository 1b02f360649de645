namespace valdetor.Engine.FilterAndCalculator.Filter.Date
{
	using System;

	/// <summary>
	/// Enum TimeVariableEnum
	/// </summary>
	public enum TimeVariableEnum
	{
		/// <summary>
		/// The not used
		/// </summary>
		NotUsed = 0,
		/// <summary>
		/// The start of week
		/// </summary>
		StartOfWeek = 1,
		/// <summary>
		/// The start of month
		/// </summary>
		StartOfMonth = 2,
		/// <summary>
		/// The start of year
		/// </summary>
		StartOfYear = 3,
		/// <summary>
		/// The end of week
		/// </summary>
		EndOfWeek = 11,
		/// <summary>
		/// The end of month
		/// </summary>
		EndOfMonth = 12,
		/// <summary>
		/// The end of year
		/// </summary>
		EndOfYear = 13,
		/// <summary>
		/// The days
		/// </summary>
		Days = 21,
		/// <summary>
		/// The weeks
		/// </summary>
		Weeks = 22,
		/// <summary>
		/// The months
		/// </summary>
		Months = 23,
		/// <summary>
		/// The years
		/// </summary>
		Years = 24
	}
}
