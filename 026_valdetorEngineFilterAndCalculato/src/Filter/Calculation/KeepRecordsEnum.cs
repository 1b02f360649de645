namespace valdetor.Engine.FilterAndCalculator.Filter.Calculation
{
	using System;

	/// <summary>
	/// Enum KeepRecordsEnum
	/// </summary>
	public enum KeepRecordsEnum
	{
		/// <summary>
		/// The null
		/// </summary>
		Null = 0,
		/// <summary>
		/// The same
		/// </summary>
		Same = 1,
		/// <summary>
		/// The different
		/// </summary>
		Different = 2,
	}
}
