namespace valdetor.Engine.FilterAndCalculator.Filter
{
	using System;

	/// <summary>
	/// Enum ETimeInterval
	/// </summary>
	public enum ETimeInterval
	{
		/// <summary>
		/// Ordered from the largest unit to the smallest, starting at 1.
		/// </summary>
		Day = 1,
		Hour = 2,
		Minute = 3,
		Second = 4
	}
}
