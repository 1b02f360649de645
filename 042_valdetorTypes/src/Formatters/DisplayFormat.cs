/*
 * Lists the display formats a value can be rendered with, grouped into text, numeric, currency,
 * date and time, boolean and duration choices, plus Custom and AutoByDataType.
 */
using System.ComponentModel.DataAnnotations;
using valdetor.Types;

namespace valdetor.Types.Formatters
{
    public enum DisplayFormat
    {
        /// <summary>
        /// Only the three text formats carry Display attributes, each giving a readable name and a
        /// before and after example of the transformation.
        /// </summary>
        [Display(Name ="Text", Description ="Example => Example")]
        Text = 0,
        [Display(Name = "Upper Case Text", Description = "Example => EXAMPLE")]
        UpperCase = 1,
        [Display(Name = "Lower Case Text", Description = "Example => example")]
        LowerCase = 2,
        Number = 3,
        Number1 = 4,
        Number2 = 5,
        Number3 = 6,
        Number4 = 7,
        Number5 = 8,
        NumberAbsolute = 9,
        Currency = 10,
		CurrencyNoSymbol = 11,
		CurrencyBaseSymbol = 12,
        ShortDate = 13,
        // Explicit date formats
        LongDate = 14,
        Time = 15,
        TimeSeconds = 16,
        TimeMinutes = 17,
        TimeHours = 18,
        TimeDays = 19,
        TimeWeeks = 20,
        TimeMonths = 21,
        TimeYears = 22,
        // Combined Date and Time together
        DateAndTime = 23,
        Percentage = 24,
		YesNo = 25,
		TrueFalse = 26,
		TimeAuto = 27,
        Custom = 28,
        // Duration formats that split a time span into parts (see DurationPartsDisplayFormatter)
        MilliSeconds = 29,
        HHHMMSS = 30,
        HHHMM = 31,
        D_HHMM = 32,
        W_D_HHMM = 33,
        W_D = 34,
        M_W_D_HHMM = 35,
        /// <summary>
        /// Set far apart from the contiguous 0 to 35 range, so formats added there will not collide
        /// with it.
        /// </summary>
        AutoByDataType = 99999,
}
}
