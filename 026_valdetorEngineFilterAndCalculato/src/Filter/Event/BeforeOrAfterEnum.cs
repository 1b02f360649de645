namespace valdetor.Engine.FilterAndCalculator.Filter.Event
{
	using System;

	/// <summary>
	/// Enum BeforeOrAfterEnum
	/// </summary>
	public enum BeforeOrAfterEnum
	{
		/// <summary>
		/// Each direction has an exclusive and an inclusive member, numbered from 1.
		/// </summary>
		Before = 1,
		BeforeAndIncluding = 2,
		After = 3,
		AfterAndIncluding = 4,
		Between = 5,
		BetweenAndIncluding = 6
	}
}
