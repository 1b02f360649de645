namespace valdetor.Engine.FilterAndCalculator.Filter
{
	using System;

	/// <summary>
	/// Enum FollowMethodEnum
	/// </summary>
	public enum FollowMethodEnum
	{
		/// <summary>
		/// The directly follows
		/// </summary>
		DirectlyFollows = 1,
		/// <summary>
		/// The eventually follows
		/// </summary>
		EventuallyFollows = 2,
		/// <summary>
		/// The eventually follows first to last
		/// </summary>
		EventuallyFollowsFirstToLast = 3,
		/// <summary>
		/// The same times
		/// </summary>
		SameTimes = 4,
		/// <summary>
		/// The same dates
		/// </summary>
		SameDates = 5
	}
}
