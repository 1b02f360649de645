namespace valdetor.Engine.FilterAndCalculator
{
	using System;

	/// <summary>
	/// Enum SortOrderEnum
	/// </summary>
	public enum SortOrderEnum
	{
		/// <summary>
		/// The unsorted
		/// </summary>
		Unsorted = 0,
		/// <summary>
		/// The ascending
		/// </summary>
		Ascending = 1,
		/// <summary>
		/// The descending
		/// </summary>
		Descending = -1
	}
}
