namespace valdetor.Engine.FilterAndCalculator
{
	using System;

	/// <summary>
	/// Enum EnumTimePeriod
	/// </summary>
	public enum EnumTimePeriod
	{
		/// <summary>
		/// Starts at 1 and includes Quarter, which FilterPeriodEnum does not have.
		/// </summary>
		Day = 1,
		Week = 2,
		Month = 3,
		Quarter = 4,
		Year = 5
	}
}
