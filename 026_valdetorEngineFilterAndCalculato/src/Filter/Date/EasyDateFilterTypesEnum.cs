namespace valdetor.Engine.FilterAndCalculator.Filter.Date
{
	using System;

	/// <summary>
	/// Enum EasyDateFilterTypesEnum
	/// </summary>
	public enum EasyDateFilterTypesEnum
	{
		/// <summary>
		/// The yesterday
		/// </summary>
		Yesterday = 0,
		/// <summary>
		/// The today
		/// </summary>
		Today = 1,
		/// <summary>
		/// The last week
		/// </summary>
		LastWeek = 2,
		/// <summary>
		/// The last month
		/// </summary>
		LastMonth = 3,
		/// <summary>
		/// The last year
		/// </summary>
		LastYear = 4,
		/// <summary>
		/// The past week
		/// </summary>
		PastWeek = 5,
		/// <summary>
		/// The past month
		/// </summary>
		PastMonth = 6,
		/// <summary>
		/// The past year
		/// </summary>
		PastYear = 7,
		/// <summary>
		/// The after
		/// </summary>
		After = 8,
		/// <summary>
		/// The before
		/// </summary>
		Before = 9,
		/// <summary>
		/// The between
		/// </summary>
		Between = 10,
		/// <summary>
		/// The custom
		/// </summary>
		Custom = 11
	}
}
