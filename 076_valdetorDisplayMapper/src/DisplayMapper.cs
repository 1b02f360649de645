using System;
using valdetor.Engine.Types;
using valdetor.Types.Formatters;

namespace valdetor.DisplayMapper
{
    /// <summary>
    /// Stateless one-way translation from engine display codes to on-screen formats; there is no
    /// reverse mapping here.
    /// </summary>
    public static class DisplayMapper
    {
        /// <summary>
        /// Returns null rather than throwing when a code has no counterpart, so callers must check
        /// for null before using the result.
        /// </summary>
        public static DisplayFormat? GetDisplayTypeFromEngineType(DisplayFormatEnum displayFormat)
        {
            // Each case returns directly, so the order of cases does not matter and no case falls
            // through to the next.
            switch (displayFormat) 
            {
                // The text formats map one-to-one by name; the conversion is by member name, not
                // by the underlying enum value.
                case DisplayFormatEnum.String:
                    return DisplayFormat.String;

                case DisplayFormatEnum.MultilineString:
                    return DisplayFormat.MultilineString;

                case DisplayFormatEnum.Password:
                    return DisplayFormat.Password;

                case DisplayFormatEnum.Integer:
                    return DisplayFormat.Integer;

                case DisplayFormatEnum.Double:
                    return DisplayFormat.Double;

                case DisplayFormatEnum.Currency:
                    return DisplayFormat.Currency;

                case DisplayFormatEnum.Percent:
                    return DisplayFormat.Percent;

                case DisplayFormatEnum.IntegerSlider:
                    return DisplayFormat.IntegerSlider;

                case DisplayFormatEnum.PercentSlider:
                    return DisplayFormat.PercentSlider;

                case DisplayFormatEnum.Date:
                    return DisplayFormat.Date;

                case DisplayFormatEnum.DateTime:
                    return DisplayFormat.DateTime;

                case DisplayFormatEnum.Time:
                    return DisplayFormat.Time;

                case DisplayFormatEnum.Boolean:
                    return DisplayFormat.Boolean;

                case DisplayFormatEnum.Enable:
                    return DisplayFormat.Enable;

                case DisplayFormatEnum.Checkbox:
                    return DisplayFormat.Select;

                case DisplayFormatEnum.Radio:
                    return DisplayFormat.Radio;

                case DisplayFormatEnum.Select:
                    return DisplayFormat.Select;

                case DisplayFormatEnum.Range:
                    return DisplayFormat.Range;

                case DisplayFormatEnum.Multicheck:
                    return DisplayFormat.Multicheck;

                case DisplayFormatEnum.ListOfStrings:
                    return DisplayFormat.ListOfStrings;

                case DisplayFormatEnum.ReadOnly:
                    return DisplayFormat.ReadOnly;

                case DisplayFormatEnum.Hidden:
                    return DisplayFormat.Hidden;

                case DisplayFormatEnum.Grouping:
                    return DisplayFormat.Grouping;

                case DisplayFormatEnum.Tab:
                    return DisplayFormat.Tab;

                case DisplayFormatEnum.Button:
                    return DisplayFormat.Button;

                case DisplayFormatEnum.Info:
                    return DisplayFormat.Info;

                case DisplayFormatEnum.Special:
                    return DisplayFormat.Special;

                // Any code not listed above, including values cast from integers outside the
                // defined members, lands here and yields null. A new engine format therefore stays
                // unmapped until a case is added for it.
                default:
                    return null;
            }
        }
    }
}
