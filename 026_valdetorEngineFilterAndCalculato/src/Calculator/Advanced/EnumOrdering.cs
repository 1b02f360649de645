using System.ComponentModel.DataAnnotations;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Advanced
{
	using System;

	/// <summary>
	/// Enum EnumOrdering
	/// </summary>
	public enum EnumOrdering
	{
		/// <summary>
		/// The descending
		/// </summary>
		[Display(Name = "Descending")]
		Descending = 1,
		/// <summary>
		/// The ascending
		/// </summary>
		[Display(Name = "Ascending")]
		Ascending = 2,
		/// <summary>
		/// The slope descending
		/// </summary>
		[Display(Name = "SlopeDescending")]
		SlopeDescending = 3,
		/// <summary>
		/// The slope ascending
		/// </summary>
		[Display(Name = "SlopeAscending")]
		SlopeAscending = 4
	}
}
