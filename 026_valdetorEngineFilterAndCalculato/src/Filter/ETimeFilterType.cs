/*
 * Eight time filter types numbered 1 to 8; a default 0 matches none of them.
 */
namespace valdetor.Engine.FilterAndCalculator.Filter
{
	using System;

	/// <summary>
	/// Enum ETimeFilterType
	/// </summary>
	public enum ETimeFilterType
	{
		Contained = 1,
		Intersecting = 2,
		Started = 3,
		Completed = 4,
		Activity = 5,
		Attribute = 6,
		Active = 7,
		Events = 8
	}
}
