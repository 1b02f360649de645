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
		BetweenAndIncluding = 6,
		/// <summary>
		/// As After, but from the first occurrence of the activity instead of the last.
		/// </summary>
		AfterFirstOccurrenceOfActivity = 7,
		/// <summary>
		/// As Before, but up to the last occurrence of the activity instead of the first.
		/// </summary>
		BeforeLastOccurrenceOfActivity = 8,
		/// <summary>
		/// Keeps the whole cases (by case ID) in which ActivityName is followed later by ActivityName2.
		/// </summary>
		CaseIDBetweenActivities = 9,
		/// <summary>
		/// No selection applies: every event is kept.
		/// </summary>
		NotApplicable = 10
	}
}
