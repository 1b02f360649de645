namespace valdetor.Engine.Types
{
    /// <summary>
    /// The display format of the data.
    /// </summary>
    public enum DisplayFormatEnum
    {
        /// <summary>
        /// The data is of unknown format.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The data is normal text.
        /// </summary>
        Text = 10,
        /// <summary>
        /// Converts the text to all upper case.
        /// </summary>
        UpperCase = 11,
        /// <summary>
        /// Converts the text to lower case.
        /// </summary>
        LowerCase = 12,
        /// <summary>
        /// The data is displayed as a number, formatting to the Tenant defined number formatting.
        /// </summary>
        Number = 20,
        /// <summary>
        /// The number formatted with 1 decimal place.
        /// </summary>
        Number1 = 21,
        /// <summary>
        /// The number formatted with 2 decimal places.
        /// </summary>
        Number2 = 22,
        /// <summary>
        /// The number formatted with 3 decimal places.
        /// </summary>
        Number3 = 23,
        /// <summary>
        /// The number formatted with 4 decimal places.
        /// </summary>
        Number4 = 24,
        /// <summary>
        /// The number formatted with 5 decimal places.
        /// </summary>
        Number5 = 25,
        /// <summary>
        /// The number is formatted as a Currency.
        /// </summary>
        Currency = 30,
        /// <summary>
        /// The number is formatted as a Currency without the symbol.
        /// </summary>
        CurrencyNoSymbol = 31,
        /// <summary>
        /// The number is formatted as a currency with no currency symbol, but the base value is converted to the
        /// base currency symbol for the tenant.
        /// </summary>
        CurrencyBaseSymbol = 32,
        /// <summary>
        /// Displayed as a short date string.
        /// </summary>
        ShortDate = 40,
        /// <summary>
        /// Displayed as a long date string.
        /// </summary>
        LongDate = 41,
        /// <summary>
        /// Displayed as a time string.
        /// </summary>
        Time = 42,
        /// <summary>
        /// Displayed as a date and time string.
        /// </summary>
        DateAndTime = 43,
        /// <summary>
        /// A percentage value with 2 decimal points.
        /// </summary>
        Percentage = 50,
        /// <summary>
        /// Converts the value to a displayable Yes or No string.
        /// </summary>
        YesNo = 60,
        /// <summary>
        /// Converts the values to a displayable True or False string.
        /// </summary>
        TrueFalse = 61,
        /// <summary>
        /// An displays a unit for a time span that will be calculated into seconds, minutes, hours, days, etc. The value can
        /// be an int, double, float or time span.
        /// </summary>
        TimeSpan = 70,
        /// <summary>
        /// The value displayed as a fraction of seconds.
        /// </summary>
        TimeSpanSeconds = 71,
        /// <summary>
        /// The value displayed as a fraction of minutes.
        /// </summary>
        TimeSpanMinutes = 72,
        /// <summary>
        /// The value displayed as a fraction of hours.
        /// </summary>
        TimeSpanHours = 73,
        /// <summary>
        /// The value displayed as a fraction of days.
        /// </summary>
        TimeSpanDays = 74,
        /// <summary>
        /// The value displayed as a fraction of weeks.
        /// </summary>
        TimeSpanWeeks = 75,
        /// <summary>
        /// The value displayed as a fraction of months.
        /// </summary>
        TimeSpanMonths = 76,
        /// <summary>
        /// The value displayed as a fraction of years.
        /// </summary>
        TimeSpanYears = 77,
        /// <summary>
        /// The value diaplayed as a URL.
        /// </summary>
        Url = 80
    }
}
