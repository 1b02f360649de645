using System.ComponentModel.DataAnnotations;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
	using System;

	/// <summary>
	/// Enum CompareMethodEnum
	/// </summary>
	public enum CompareMethodEnum
	{
		/// <summary>
		/// The unknown
		/// </summary>
		[Display(Name = "Unknown")]
		Unknown = 0,
		/// <summary>
		/// The equal
		/// </summary>
		[Display(Name = "Is")]
		Equal = 1,
		/// <summary>
		/// The greater than
		/// </summary>
		[Display(Name = "Is Greater Than")]
		GreaterThan = 2,
		/// <summary>
		/// The greater than or equal to
		/// </summary>
		[Display(Name = "Is Greater Than Or Equal To")]
		GreaterThanOrEqual = 3,
		/// <summary>
		/// The less than
		/// </summary>
		[Display(Name = "Is Less Than")]
		LessThan = 4,
		/// <summary>
		/// The less than or equal to
		/// </summary>
		[Display(Name = "Is Less Than Or Equal To")]
		LessThanOrEqual = 5,
		/// <summary>
		/// The day equal
		/// </summary>
		[Display(Name = "Date Is")]
		DayEqual = 6,
		/// <summary>
		/// The day greater than
		/// </summary>
		[Display(Name = "Date Is Greater Than")]
		DayGreaterThan = 7,
		/// <summary>
		/// The day greater than or equal to
		/// </summary>
		[Display(Name = "Date Is Greater Than Or Equal To")]
		DayGreaterThanOrEqual = 8,
		/// <summary>
		/// The day less than
		/// </summary>
		[Display(Name = "Date Is Less Than")]
		DayLessThan = 9,
		/// <summary>
		/// The day less than or equal to
		/// </summary>
		[Display(Name = "Date Is Less Than Or Equal To")]
		DayLessThanOrEqual = 10,
		/// <summary>
		/// The begins with
		/// </summary>
		[Display(Name = "Begins With")]
		BeginsWith = 11,
		/// <summary>
		/// The ends with
		/// </summary>
		[Display(Name = "Ends With")]
		EndsWith = 12,
		/// <summary>
		/// The contains
		/// </summary>
		[Display(Name = "Contains")]
		Contains = 13,
		/// <summary>
		/// The is one of
		/// </summary>
		[Display(Name = "Is One Of")]
		IsOneOf = 14,
		/// <summary>
		/// The between
		/// </summary>
		[Display(Name = "Is Between")]
		Between = 15,
		/// <summary>
		/// The not equal
		/// </summary>
		[Display(Name = "Is Not")]
		NotEqual = 16,

		[Display(Name = "Is Empty")]
		IsNull = 17,

		[Display(Name = "Is Same As Attribute")]
		AttributeCompare = 18
	}
}
