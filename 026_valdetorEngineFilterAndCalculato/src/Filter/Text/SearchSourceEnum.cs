namespace valdetor.Engine.FilterAndCalculator.Filter.Text
{
	using System;

	/// <summary>
	/// Enum SearchSourceEnum
	/// </summary>
	public enum SearchSourceEnum
	{
		/// <summary>
		/// There is no Flags attribute; CasesAndEvent is its own value, though 3 equals 1 | 2.
		/// </summary>
		Cases = 1,
		Events = 2,
		CasesAndEvent = 3
	}
}
