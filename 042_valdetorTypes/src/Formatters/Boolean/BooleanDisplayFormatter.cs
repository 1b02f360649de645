/*
 * Formats booleans for display. The abstract base checks a value passed as object, unboxes it and
 * hands it to the typed Format overload that each subclass supplies. Anything failing the check
 * goes to _defaultFormatter. Two subclasses render True/False and Yes/No.
 */
using System;
using System.Data.Common;

namespace valdetor.Types.Formatters.Boolean
{
	public abstract class BooleanDisplayFormatter : BaseDisplayFormatter, IDisplayFormatter<bool>
	{
		public abstract string Format(bool value);

		public override string Format(object value)
		{
			if (IsValidType(value))
			{
				var o = (bool)value;
				return Format(o);
			}
			return _defaultFormatter.Format(value);
		}

		/// <summary>
		/// Requires both the base check and an actual bool, so the unboxing cast in Format(object)
		/// cannot throw.
		/// </summary>
		public override bool IsValidType(object value) => base.IsValidType(value) && value is bool;
	}

	public class TrueFalseDisplayFormatter : BooleanDisplayFormatter
	{
		public override string Format(bool value)
		{
			if (value == false)
				return bool.FalseString;
			return bool.TrueString;
		}
	}

	public class YesNoDisplayFormatter : BooleanDisplayFormatter
	{
		public override string Format(bool value)
		{
			if (value == false)
				return "No";
			return "Yes";
		}
	}
}
