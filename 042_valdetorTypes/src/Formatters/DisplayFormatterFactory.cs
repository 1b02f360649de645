/*
 * Maps each DisplayFormat value to a freshly constructed formatter, or, for AutoByDataType, picks
 * one from a CLR type. CreateFormatter is the entry point. For AutoByDataType it calls
 * GetAutoFormatter, which asks GetValidFormats for the formats the type allows and recurses into
 * CreateFormatter with the first of them and a null type. GetValidFormats is public too, so the
 * order of each of its lists both offers the choices for a type and decides the automatic pick. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Types.Formatters.Boolean;
using valdetor.Types.Formatters.Currency;
using valdetor.Types.Formatters.Date;
using valdetor.Types.Formatters.Number;
using valdetor.Types.Formatters.Percentage;
using valdetor.Types.Formatters.Text;
using valdetor.Types.Formatters.Time;

namespace valdetor.Types.Formatters
{
    /// <summary>
    /// This factory class is designed to return the required display formatter that matches the requested formatter
    /// type. Specific format types and options need to be mapped here.
	/// </summary>
    public static class DisplayFormatterFactory
	{
        /// <summary>
        /// Only CurrencyBaseSymbol, ShortDate, LongDate and DateAndTime receive option, and only
        /// AutoByDataType reads dataType; every other case ignores both. Any value without its own
        /// case, including an undefined cast, yields a TextDisplayFormatter.
        /// </summary>
        public static IDisplayFormatter CreateFormatter(DisplayFormat displayFormat, DisplayFormatterOption option = null, System.Type dataType = null) 
		{
			switch (displayFormat)
			{
			    case DisplayFormat.Text:
				    return new TextDisplayFormatter();

			    case DisplayFormat.UpperCase:
				    return new UpperCaseTextDisplayFormatter();

			    case DisplayFormat.LowerCase:
				    return new LowerCaseTextDisplayFormatter();

			    case DisplayFormat.Number:
				    return new GeneralNumberDisplayFormatter();

			    case DisplayFormat.Number1:
				    return new OneDecimalNumberDisplayFormatter();

			    case DisplayFormat.Number2:
				    return new TwoDecimalNumberDisplayFormatter();

                case DisplayFormat.Number3:
                    return new ThreeDecimalNumberDisplayFormatter();

                case DisplayFormat.Number4:
                    return new FourDecimalNumberDisplayFormatter();

                case DisplayFormat.Number5:
                    return new FiveDecimalNumberDisplayFormatter();

                case DisplayFormat.NumberAbsolute:
				    return new AbsoluteNumberDisplayFormatter();

				case DisplayFormat.Currency:
				    return new SystemCurrencyDisplayFormatter();

                case DisplayFormat.CurrencyNoSymbol:
				    return new NoCurrencyDisplayFormatter();

			    case DisplayFormat.CurrencyBaseSymbol:
				    return new UserCurrencyDisplayFormatter(option);

			    case DisplayFormat.ShortDate:
				    return new ShortDateDisplayFormatter(option);

			    case DisplayFormat.LongDate:
				    return new LongDateDisplayFormatter(option);

			    case DisplayFormat.Time:
				    return new ShortTimeDisplayFormatter();

			    case DisplayFormat.TimeSeconds:
				    return new TimeInSecondsDisplayFormatter();

                case DisplayFormat.TimeMinutes:
                    return new TimeInMinutesDisplayFormatter();

                case DisplayFormat.TimeHours:
                    return new TimeInHoursDisplayFormatter();

                case DisplayFormat.TimeDays:
				    return new TimeInDaysDisplayFormatter();

                case DisplayFormat.TimeWeeks:
				    return new TimeInWeeksDisplayFormatter();

			    case DisplayFormat.TimeMonths:
				    return new TimeInMonthsDisplayFormatter();

			    case DisplayFormat.TimeYears:
				    return new TimeInYearsDisplayFormatter();

                case DisplayFormat.DateAndTime:
				    return new ShortDateShortTimeDisplayFormatter(option);

                case DisplayFormat.Percentage:
				    return new PercentageDisplayFormatter();

			    case DisplayFormat.YesNo:
				    return new YesNoDisplayFormatter();

            case DisplayFormat.TrueFalse:
                            return new TrueFalseDisplayFormatter();

			    case DisplayFormat.TimeAuto:
				    return new TimeAutoDisplayFormatter();

                // Each duration case differs only in the string handed unchanged to the
                // DurationPartsDisplayFormatter constructor.
                case DisplayFormat.MilliSeconds:
                    return new DurationPartsDisplayFormatter("S");

                case DisplayFormat.HHHMMSS:
                    return new DurationPartsDisplayFormatter("hms");

                case DisplayFormat.HHHMM:
                    return new DurationPartsDisplayFormatter("hm");

                case DisplayFormat.D_HHMM:
                    return new DurationPartsDisplayFormatter("dhm");

                case DisplayFormat.W_D_HHMM:
                    return new DurationPartsDisplayFormatter("wdhm");

                case DisplayFormat.W_D:
                    return new DurationPartsDisplayFormatter("wd");

                case DisplayFormat.M_W_D_HHMM:
                    return new DurationPartsDisplayFormatter("Mwdhm");

                        // This is the only case that consults dataType; AutoByDataType with a null
                        // type produces a TextDisplayFormatter.
                        case DisplayFormat.AutoByDataType:
                            return GetAutoFormatter(dataType, option);

                        default:
				    return new TextDisplayFormatter();
			}
        }



        /// <summary>
        /// Resolves a concrete formatter from the first entry GetValidFormats lists. For example,
        /// bool → YesNo, string → Text, decimal/double/float/short/int/long → Number, TimeSpan →
        /// TimeAuto, DateTime/DateTimeOffset → ShortDate, and any other type, such as Guid, → Text.
        /// </summary>
        private static IDisplayFormatter GetAutoFormatter(System.Type? dataType, DisplayFormatterOption? option = null)
        {
            if (dataType == null)
            {
                return new TextDisplayFormatter();
            }

            var validFormats = GetValidFormats(dataType);
            // Every path of GetValidFormats returns a non-empty list; these two checks make a null
            // or empty result fall back to Text as well.
            if (validFormats == null)
            {
                return new TextDisplayFormatter();
            }

            if (validFormats.Count == 0)
            {
                return new TextDisplayFormatter();
            }

            DisplayFormat targetFormat = validFormats.FirstOrDefault();
            // Keeps AutoByDataType from selecting itself; Text is used instead.
            if (targetFormat == DisplayFormat.AutoByDataType)
            {
                return new TextDisplayFormatter();
            }

	       // The type is passed as null so the recursive call cannot resolve from the type again.
	       // Option is forwarded so that a ShortDate pick still uses its culture.
	       return CreateFormatter(targetFormat, option, null);
        }



        /// <summary>
        /// Lists the formats offered for a type, with AutoByDataType last in every list. The first
        /// entry is what GetAutoFormatter picks, so reordering a list changes automatic formatting.
        /// A null type and any unlisted type get Text plus AutoByDataType.
        /// </summary>
        public static System.Collections.Generic.List<DisplayFormat> GetValidFormats(System.Type? type)
        {
            if (type is null)
            {
                return new List<DisplayFormat>(2) { DisplayFormat.Text, DisplayFormat.AutoByDataType };
            }

            if (type == typeof(bool))
            {
                return new List<DisplayFormat>(3) { DisplayFormat.YesNo, DisplayFormat.TrueFalse, DisplayFormat.AutoByDataType };
            }

            if (type == typeof(string))
            {
                return new List<DisplayFormat>(4) { DisplayFormat.Text, DisplayFormat.UpperCase, DisplayFormat.LowerCase, DisplayFormat.AutoByDataType };
            }

            // Floating-point and decimal types also get the currency and percentage formats; the
            // integer list below has only number formats.
            if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
            {
                return new List<DisplayFormat>(12)
                {
                    DisplayFormat.Number, DisplayFormat.Number1, DisplayFormat.Number2, DisplayFormat.Number3, DisplayFormat.Number4, DisplayFormat.Number5,
                    DisplayFormat.NumberAbsolute, DisplayFormat.Currency, DisplayFormat.CurrencyBaseSymbol, DisplayFormat.CurrencyNoSymbol, DisplayFormat.Percentage,
                    DisplayFormat.AutoByDataType
                };
            }

            if (type == typeof(TimeSpan))
            {
                return new List<DisplayFormat>(10) { DisplayFormat.TimeAuto, DisplayFormat.Time, DisplayFormat.TimeSeconds, DisplayFormat.TimeMinutes, DisplayFormat.TimeHours, DisplayFormat.TimeDays, DisplayFormat.TimeWeeks, DisplayFormat.TimeMonths, DisplayFormat.TimeYears, DisplayFormat.AutoByDataType };
            }

            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                return new List<DisplayFormat>(4) { DisplayFormat.ShortDate, DisplayFormat.LongDate, DisplayFormat.DateAndTime, DisplayFormat.AutoByDataType };
            }

            // Only short, int and long are matched here; other integral types such as byte or uint
            // fall through to the Text list.
            if (type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                return new List<DisplayFormat>(8) { DisplayFormat.Number, DisplayFormat.Number1, DisplayFormat.Number2, DisplayFormat.Number3, DisplayFormat.Number4, DisplayFormat.Number5, DisplayFormat.NumberAbsolute, DisplayFormat.AutoByDataType };
            }

            return new List<DisplayFormat>(2) { DisplayFormat.Text, DisplayFormat.AutoByDataType };

        }
    }
}
