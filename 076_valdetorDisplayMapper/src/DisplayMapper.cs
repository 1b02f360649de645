/*
 * Translates an engine display format into the formatter library's display format with a single
 * switch and no shared state. Most engine members map to the formatter member of the same name.
 * Durations map to the Time* members, URLs fall back to plain text, and any engine value without a
 * case yields null.
 */
using System;
using valdetor.Engine.Types;
using valdetor.Types.Formatters;

namespace valdetor.DisplayMapper
{
    /// <summary>
    /// Holds no fields, so the mapping needs no setup before a call and keeps nothing between
    /// calls.
    /// </summary>
    public static class DisplayMapper
    {
        /// <summary>
        /// Returns a nullable result, so callers must check for a value before using it. Two inputs
        /// can give one output: both DisplayFormatEnum.Text and DisplayFormatEnum.Url return
        /// DisplayFormat.Text, so the result cannot be mapped back to the engine value.
        /// </summary>
        public static DisplayFormat? GetDisplayTypeFromEngineType(DisplayFormatEnum displayFormat)
        {
            switch (displayFormat) 
            {
                // The formats both enums declare map one-to-one by name; the conversion is by
                // member name, not by the underlying enum value.
                case DisplayFormatEnum.Text:
                    return DisplayFormat.Text;

                case DisplayFormatEnum.UpperCase:
                    return DisplayFormat.UpperCase;

                case DisplayFormatEnum.LowerCase:
                    return DisplayFormat.LowerCase;

                case DisplayFormatEnum.Number:
                    return DisplayFormat.Number;

                case DisplayFormatEnum.Number1:
                    return DisplayFormat.Number1;

                case DisplayFormatEnum.Number2:
                    return DisplayFormat.Number2;

                case DisplayFormatEnum.Number3:
                    return DisplayFormat.Number3;

                case DisplayFormatEnum.Number4:
                    return DisplayFormat.Number4;

                case DisplayFormatEnum.Number5:
                    return DisplayFormat.Number5;

                case DisplayFormatEnum.Currency:
                    return DisplayFormat.Currency;

                case DisplayFormatEnum.CurrencyNoSymbol:
                    return DisplayFormat.CurrencyNoSymbol;

                case DisplayFormatEnum.CurrencyBaseSymbol:
                    return DisplayFormat.CurrencyBaseSymbol;

                case DisplayFormatEnum.ShortDate:
                    return DisplayFormat.ShortDate;

                case DisplayFormatEnum.LongDate:
                    return DisplayFormat.LongDate;

                case DisplayFormatEnum.Time:
                    return DisplayFormat.Time;

                case DisplayFormatEnum.DateAndTime:
                    return DisplayFormat.DateAndTime;

                case DisplayFormatEnum.Percentage:
                    return DisplayFormat.Percentage;

                case DisplayFormatEnum.YesNo:
                    return DisplayFormat.YesNo;

                case DisplayFormatEnum.TrueFalse:
                    return DisplayFormat.TrueFalse;

                // A duration without a fixed unit picks its unit from the value; the fixed units
                // map to the matching Time* format.
                case DisplayFormatEnum.TimeSpan:
                    return DisplayFormat.TimeAuto;

                case DisplayFormatEnum.TimeSpanSeconds:
                    return DisplayFormat.TimeSeconds;

                case DisplayFormatEnum.TimeSpanMinutes:
                    return DisplayFormat.TimeMinutes;

                case DisplayFormatEnum.TimeSpanHours:
                    return DisplayFormat.TimeHours;

                case DisplayFormatEnum.TimeSpanDays:
                    return DisplayFormat.TimeDays;

                case DisplayFormatEnum.TimeSpanWeeks:
                    return DisplayFormat.TimeWeeks;

                case DisplayFormatEnum.TimeSpanMonths:
                    return DisplayFormat.TimeMonths;

                case DisplayFormatEnum.TimeSpanYears:
                    return DisplayFormat.TimeYears;

                // A URL is shown as its text.
                case DisplayFormatEnum.Url:
                    return DisplayFormat.Text;

                // Reached by any engine member with no case above and by integers cast to
                // DisplayFormatEnum that match no declared member, such as (DisplayFormatEnum)9999
                // where no member has that value. A new engine format therefore needs its own case
                // here, or it comes back as null.
                default:
                    return null;
            }
        }
    }
}
