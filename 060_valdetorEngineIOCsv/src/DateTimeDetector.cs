using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace valdetor.Engine.IO.Csv
{
    /// <summary>
    /// Static helpers for testing and parsing date/time text; every exact parse uses ParseStyles,
    /// so surrounding and inner whitespace is accepted.
    /// </summary>
    public class DateTimeDetector
    {
		private const DateTimeStyles ParseStyles = DateTimeStyles.AllowWhiteSpaces;

        /// <summary>
        /// Check if the text is a recognized DateTime.
        /// </summary>
        /// <param name="text">The text to check it is a DateTime.</param>
        /// <returns>Return true if the text is recognized as a DateTime.</returns>
        public static bool IsRecognizedDateTime(string text)
        {
            DateTime tempDateTime;
            // Uses the current thread culture and no format, so a column may pass here yet fail a
            // later exact parse.
            return DateTime.TryParse(text, out tempDateTime);
        }

        public static bool DoesThisFormatMatch(string text, string dateFormat, CultureInfo cultureInfo)
		{
			// Null, empty or whitespace-only text never matches any format.
			if (!String.IsNullOrWhiteSpace(text))
			{
                if (DateTime.TryParseExact(text, dateFormat, cultureInfo, ParseStyles, out var tempDateTime))
                    return true;
			}

			return false;
        }

        // check to see if the char is a number from 0 to 9
        private static bool IsNumber(char value)
        {
            return (value >= '0' && value <= '9');
        }

		// this removes anything after the 7th digit when it is a decimal
		private static string RemoveMoreThan7DigitsAfterDecimal(string dateTimeText)
		{
			int indexOfDecimal = dateTimeText.IndexOf('.');

			if (indexOfDecimal >= 0)
			{
				// found a decimal at index 'indexOfDecimal' so stip out the remaining stuff
				StringBuilder builder = new StringBuilder(dateTimeText.Substring(0, indexOfDecimal + 1));
				
				// Counts every kept character after the decimal, not just invalid ones, so
				// non-digits use up the seven-character allowance too.
				int countNumberOfInvalidCharacters = 0;

				// start at the first character AFTER the decimal
				for (int currentIndex = indexOfDecimal + 1; currentIndex < dateTimeText.Length; currentIndex++)
				{
					// we still want to end up with 'nondigit - digit' combinations so we can't just remove characters
					// without losing formatting details
					if (IsNumber(dateTimeText[currentIndex]) && countNumberOfInvalidCharacters < 7 || !IsNumber(dateTimeText[currentIndex]))
					{
						builder.Append(dateTimeText[currentIndex]);
						countNumberOfInvalidCharacters++;
					}
				}

				return builder.ToString();
			}

			// no decimal found so return the string unchanged
			return dateTimeText;
		}	

		// create the decimal formatting that we want with 7 digits
		// after the decimal pretty much the max that .NET will tolerate
		// but we make it absolutely positive that we have 7 digits
		private static string Force7DigitsAfterDecimal(string dateTimeText)
		{
			int indexOfDecimal = dateTimeText.IndexOf('.');
			if (indexOfDecimal >=0)
			{
				// dump all the text before the decimal out 
				string prefix = dateTimeText.Substring(0, indexOfDecimal+1); 
				// If the decimal is followed directly by a non-digit, this returns the decimal's
				// own index and digitText comes out empty, then padded to "0000000".
				int lastDigitIndex = FindLastDigitsIndexAfterDecimal(dateTimeText, indexOfDecimal);

				// get the text that is happening after the decimal, these are the digits we are focused on
				int firstDigitIndex = indexOfDecimal+1;
				// Only the first run of digits after the decimal is taken; later digits stay in
				// the suffix.
				string digitText = dateTimeText.Substring(firstDigitIndex, lastDigitIndex - firstDigitIndex + 1);
			
				// if there are too many digits cut it down to 7
				if (digitText.Length > 7)
				{
					// Truncates rather than rounds, so "12:00:00.123456789" becomes ".1234567".
					digitText = digitText.Substring(0, 7);
				}
				else if (digitText.Length < 7)
				{
					// there are not not enough digits so append 0s
					digitText += DateTimeDetector.RepeatCharacters('0', 7 - digitText.Length);
				}

				// create the suffix that represents the stuff after the decimal
				string suffix = null;
				// Whatever follows the digit run, such as " PM" or a zone offset, is kept
				// unchanged.
				int suffixFirstDigitIndex = lastDigitIndex +1;
				if (suffixFirstDigitIndex < dateTimeText.Length)
				{
					suffix = dateTimeText.Substring(suffixFirstDigitIndex, dateTimeText.Length - suffixFirstDigitIndex);					
				}
			
                // put the string back together, prefix + digits + suffix
				return prefix + digitText + suffix;
			}
		
			// return the string unchanged since we didn't find a decimal			
			return dateTimeText;
		}

		// make a string repeating the character passed in the number of times specified
		// in numberofCharacters.  
		public static string RepeatCharacters(char character, int numberofCharacters)
        {
			// A count of zero or less gives an empty string.
			StringBuilder builder = new StringBuilder();

			for (int index = 0; index < numberofCharacters; index++)
			{
				builder.Append(character);
			}

			return builder.ToString();
		}

		// find the last contiguous set of digits after a decimal
		// this function finds all digits after the decimal even the ones
		// we will eventually cut off
		private static int FindLastDigitsIndexAfterDecimal(string dateTimeText, int decimalIndex)
        {
			// for each character starting 1 character after the decimal
			for (int currentIndex = decimalIndex+1; currentIndex < dateTimeText.Length;  currentIndex++)
			{
				// if the charhatcer is not a digit then return the index of the last digit before the whitespace
				if (!IsNumber(dateTimeText[currentIndex]))
				{
					// Returns the index before the first non-digit; when that non-digit sits right
					// after the decimal, this is the decimal itself.
					return currentIndex -1;
				}
			}

			// if we didn't find anything return the result that the last digit is the last character, hence -1 off the length
			return dateTimeText.Length-1;
		}

		/// <summary>
        /// This function will force 7 digits after the decimal when the text contains exactly one decimal.
        /// </summary>
		public static string CleanDateTimeText(string dateTimeText)
        {
			// if we have 2 decimals we have parsing issures, make sure there is exactly 1 decimal
			if (dateTimeText.Where(p => p == '.').Count() == 1)
			{
				// force 7 digits after the decimal since that is all the information we really store.
				dateTimeText = DateTimeDetector.Force7DigitsAfterDecimal(dateTimeText);
			}

			// return a string which has exactly 7 digits after the decimal
			// so .NET can format it properly.
			return dateTimeText;
        }

        /// <summary>
        /// This function will convert the string to a DateTime object based on the specified date time format.
        /// The format is different from other implementations since this format
        /// allows using the 'y' character to specify a 2 digit year.  Seems to be more common
        /// that .NET supports
        /// </summary>
        /// <param name="textValue">The string value we should attempt to convert to a DateTime object</param>
        /// <param name="dateTimeFormat">The date time format that is used to convert the string.  The format is different from other
        /// implementations since this format allows using the 'y' character to specify a 2 digit year.  Seems to be more common
        /// that .NET supports</param>
        /// <param name="cultureInfo">The culture that we should be using to resolve the language issues when converting the file.  Examples
        /// are what month is in July, is Dec in December or Abril in April.</param>
        /// <returns>A Nullable DateTime value is returned.  This value is null if the DateTime value was unable to be parsed.</returns>
        public static DateTime? ConvertToDateTime(string textValue, string dateTimeFormat, CultureInfo cultureInfo)
        {
            // A null format means no parse is attempted; a null or empty textValue just fails the
            // TryParseExact calls below.
            if (dateTimeFormat == null)
                return null;

            // The order matters: the raw text is tried first so a value that already fits is never
            // rewritten by the cleanup steps.
            try
            {
                if (DateTime.TryParseExact(textValue, dateTimeFormat, cultureInfo, DateTimeDetector.ParseStyles, out var dt))
                    return dt;

                // Try with the sub-seconds forced to exactly 7 decimal places
                // .NET's ticks resolution (100 ns) cannot represent more than 7 fractional digits
                if (DateTime.TryParseExact(DateTimeDetector.CleanDateTimeText(textValue), dateTimeFormat, cultureInfo, DateTimeDetector.ParseStyles, out var dt2))
                    return dt2;

                // If the format has a fractional-seconds section, retry with that section
                // removed from the format against the ORIGINAL input.
                string clampedFormat = DateTimeDetector.StripFractionalSeconds(dateTimeFormat);
                // Only retried when the format actually had a fractional section, which avoids
                // repeating the first attempt.
                if (clampedFormat != dateTimeFormat)
                {
                    if (DateTime.TryParseExact(textValue, clampedFormat, cultureInfo, DateTimeDetector.ParseStyles, out var dt3))
                        return dt3;
                }
            }
            catch
            {
                // Any exception, such as an invalid format string, is reported as an unparseable
                // value rather than raised.
                return null;
            }

            return null;
        }

        // Remove the fractional-seconds section (".f", ".ff", ...) from a .NET format string.
        // Returns the format unchanged if there is no fractional-seconds section.
        private static string StripFractionalSeconds(string format)
        {
            // find the first ".f" - the decimal-seconds marker
            int decimalIndex = format.IndexOf(".f", StringComparison.Ordinal);
            // Only a literal ".f" counts; formats using "F" or another separator for sub-seconds
            // are left as they are.
            if (decimalIndex < 0)
                return format;

            // Starts at the first 'f' after the dot; e.g. "HH:mm:ss.fff tt" becomes "HH:mm:ss tt".
            int digitEnd = decimalIndex + 1;
            while (digitEnd < format.Length && format[digitEnd] == 'f')
                digitEnd++;

            return format.Substring(0, decimalIndex) + format.Substring(digitEnd);
        }

		/// <summary>
		/// Same first two attempts as ConvertToDateTime but without the stripped-fraction retry, so
		/// a value can convert yet fail this check.
		/// </summary>
		internal static bool IsCorrectFormat(string text, string dateFormat, CultureInfo cultureInfo)
		{
			try
			{
                // Try the text as it is first
                if (DateTime.TryParseExact(text, dateFormat, cultureInfo, DateTimeDetector.ParseStyles, out var dt))
                    return true;

                // Try with the sub-seconds forced to exactly 7 decimal places
                // .NET's ticks resolution (100 ns) cannot represent more than 7 fractional digits
                if (DateTime.TryParseExact(DateTimeDetector.CleanDateTimeText(text), dateFormat, cultureInfo, DateTimeDetector.ParseStyles, out dt))
                    return true;
			}
			catch
			{
				return false;
			}

			return false;
		}
	}
}
