/*
 * Builds a one-line, human-readable description of a FilterAttribute for use as a title. The
 * filter is stored by the constructor and only read when GenerateTitle runs, so the text reflects
 * the filter's state at that moment. The title starts with a select or remove verb. It is followed
 * by the quoted column name and the lowercased display name of the compare method. The comparison
 * values come last, formatted by their kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.BlockViews;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Shared.Extensions;

namespace valdetor.FilterViews.Attribute.Attribute
{
	public class FilterAttributeTitleGenerator : ITitleGenerator
	{
		 

        public FilterAttributeTitleGenerator(FilterAttribute filter)
        {
            Filter = filter;
        }

		public String GenerateTitle()
		{
			// With no filter there is no title, so null is returned instead of text.
			if ( Filter == null)
				return null;

			var builder = new StringBuilder();
			if ( Filter.RemoveFilter)
				builder.Append("Remove cases in which ");
			else
				builder.Append("Select cases in which ");

            if ( Filter.ColumnName != null)
			    builder.Append($"'{Filter.ColumnName}' ");

			builder.Append($"{Filter.CompareMethod.GetDisplayName().ToLowerInvariant()} ");
            // Between uses the range form only when both bounds are set; otherwise it falls
            // through to the single-value branches below.
            if ( Filter.LowerValue != null && Filter.UpperValue != null && Filter.CompareMethod == CompareMethodEnum.Between)
            {
                if ( Filter.LowerValue.GetType() == typeof(DateTime))
				    builder.Append($"'{Filter.LowerValue.ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture)}' ");
                else
                    builder.Append($"'{Filter.LowerValue}' ");
                // Each bound already ends in a space, so two spaces appear before "and".
                builder.Append(" and ");
                if ( Filter.UpperValue.GetType() == typeof(DateTime))
                    builder.Append($"'{Filter.UpperValue.ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture)}' ");
                else
                    builder.Append($"'{Filter.UpperValue}' ");
            }
            else if ( Filter.CompareArray != null && Filter.CompareMethod == CompareMethodEnum.IsOneOf)
            {
                // Three or more values are summarized as a count, so five values give "5 selected
                // values"; one or two are listed in full.
                if ( Filter.CompareArray.Length > 2)
                    builder.Append($"{Filter.CompareArray.Length} selected values");
                else
                {
                    // Removes the space after the method name so the colon sits right after it.
                    if (builder[builder.Length - 1] == ' ')
                        builder.Length -= 1;
                    builder.Append(": ");
                    // The cast lets an array of any element type be walked as objects.
                    var list = (System.Collections.IEnumerable)Filter.CompareArray;
                    foreach ( var value in list )
                        builder.Append($"'{value}', ");
                    // Strips the final ", " after the last value; with an empty array this only
                    // removes the space after ": ", leaving a trailing colon.
                    if (builder[builder.Length - 1] == ' ')
                        builder.Length -= 1;
                    if (builder[builder.Length - 1] == ',')
                        builder.Length -= 1;
                }
            }

            else if ( Filter.CompareValue == null)
				builder.Append("'Blank'");
			else if (Filter.CompareValue is string )
			{
				// An empty string is shown as 'Blank', the same as a null value.
				if ( string.IsNullOrEmpty(Filter.CompareValue as string))
					builder.Append("'Blank'");
				else
					builder.Append($"'{Filter.CompareValue}'");
			}
			else if (Filter.CompareValue is DateTime)
				builder.Append($"'{Filter.CompareValue.ToString("MMM d yyyy", System.Globalization.CultureInfo.InvariantCulture)}'");
			else if ( Filter.CompareValue is TimeSpan)
			{
				var time = (TimeSpan)Filter.CompareValue;
				var text = "";
				// Converts the span to a count in the chosen unit, using fixed 7, 30 and 365 days
				// for weeks, months and years, so 60 days in Months gives "2 Months"; any other
				// unit leaves the number empty.
				switch ( Filter.TimeSpanUnits)
				{
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Seconds:
						text = time.TotalSeconds.ToString();
						break;
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Minutes:
						text = time.TotalMinutes.ToString();
						break;
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Hours:
						text = time.TotalHours.ToString();
						break;
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Days:
						text = time.TotalDays.ToString();
						break;
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Weeks:
						text = (time.TotalDays / 7).ToString();
						break;
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Months:
						text = (time.TotalDays / 30).ToString();
						break;
					case Engine.SuperMath.TimeSpanDurationTypeEnum.Years:
						text = (time.TotalDays / 365).ToString();
						break;
				}
				builder.Append($"'{text} {Filter.TimeSpanUnits}'");
			}
            else
				builder.Append($"'{Filter.CompareValue}'");

			return builder.ToString();
		}

		/// <summary>
		/// Set only by the constructor.
		/// </summary>
		private readonly FilterAttribute Filter;
	}
}
