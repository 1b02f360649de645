namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	using System;

	/// <summary>
	/// Enum DatePeriodEnum
	/// </summary>
	public enum DatePeriodEnum
	{
		/// <summary>
		/// The period day
		/// </summary>
		PeriodDay = 0,
		/// <summary>
		/// The period week
		/// </summary>
		PeriodWeek = 1,
		/// <summary>
		/// The period month
		/// </summary>
		PeriodMonth = 2,
		/// <summary>
		/// The period quarter
		/// </summary>
		PeriodQuarter = 3,
		/// <summary>
		/// The period year
		/// </summary>
		PeriodYear = 4
	}
}
