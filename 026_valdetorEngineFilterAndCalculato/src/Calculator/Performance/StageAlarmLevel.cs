namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
	using System;

	/// <summary>
	/// Enum StageAlarmLevel
	/// </summary>
	public enum StageAlarmLevel
	{
		/// <summary>
		/// The normal
		/// </summary>
		Normal = 1,
		/// <summary>
		/// The medium
		/// </summary>
		Medium = 2,
		/// <summary>
		/// The high
		/// </summary>
		High = 3
	}
}
