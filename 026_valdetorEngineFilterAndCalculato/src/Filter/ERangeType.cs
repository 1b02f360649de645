namespace valdetor.Engine.FilterAndCalculator.Filter
{
	using System;

	/// <summary>
	/// Enum ERangeType
	/// </summary>
	public enum ERangeType
	{
		/// <summary>
		/// Numbering starts at 1, so a default value matches no range type.
		/// </summary>
		Duration = 1,
		EventCount = 2,
		Variant = 3
	}
}
