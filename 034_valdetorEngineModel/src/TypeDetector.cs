/*
 * Guesses the narrowest type that a piece of text can be parsed as. DetectBestType tries the CanBe
 * checks in a fixed order, returns the first match and falls back to String. The number and date
 * checks use the format and style properties, and the TimeSpan check uses Culture. The
 * parameterless constructor sets all of these to invariant values.
 */
using System;
using System.Globalization;

namespace valdetor.Engine.Model
{
    public class TypeDetector
    {
        public TypeDetector()
        {
            UsedNumberFormatInfo = NumberFormatInfo.InvariantInfo;
            IntNumberStyles = NumberStyles.Integer;
            FloatNumberStyles = NumberStyles.Float;
            UsedDateTimeStyles = DateTimeStyles.None;
            UsedDateTimeFormatInfo = DateTimeFormatInfo.InvariantInfo;
            Culture = CultureInfo.InvariantCulture;
        }

        public NumberFormatInfo UsedNumberFormatInfo { get; set; }

        public NumberStyles IntNumberStyles { get; set; }

        public NumberStyles FloatNumberStyles { get; set; }

        public DateTimeStyles UsedDateTimeStyles { get; set; }

        public DateTimeFormatInfo UsedDateTimeFormatInfo { get; set; } = DateTimeFormatInfo.InvariantInfo;

        public CultureInfo Culture { get; set; }

        /// <summary>
        /// Lets callers replace all six parsing settings at once instead of taking the invariant
        /// defaults.
        /// </summary>
        public TypeDetector(NumberFormatInfo usedNumberFormatInfo, NumberStyles intNumberStyles, NumberStyles floatNumberStyles, DateTimeStyles usedDateTimeStyles, DateTimeFormatInfo usedDateTimeFormatInfo, CultureInfo culture)
        {
            UsedNumberFormatInfo = usedNumberFormatInfo;
            IntNumberStyles = intNumberStyles;
            FloatNumberStyles = floatNumberStyles;
            UsedDateTimeStyles = usedDateTimeStyles;
            UsedDateTimeFormatInfo = usedDateTimeFormatInfo;
            Culture = culture;
        }

        /// <summary>
        /// Order decides ties: "yes" becomes Boolean before any other test runs, and text that
        /// parses both as a number and as a date becomes a number. Null or unparsable text fails
        /// every check and returns String.
        /// </summary>
        public TypeEnum DetectBestType(string text)
        {
            if (CanBeBoolean(text))
            {
                return TypeEnum.Boolean;
            }
            // Double parsing gates all the numeric results. "42" passes long and int and becomes
            // Int32. "3000000000" passes long but not int and becomes Int64. "1.5" fails the
            // Integer style and becomes Single, or Double when float parsing fails.
            if (CanBeDouble(text))
            {
                if (CanBeLong(text))
                {
                    if (CanBeInt(text))
                    {
                        return TypeEnum.Int32;
                    }
                    return TypeEnum.Int64;
                }
                if (CanBeFloat(text))
                {
                    return TypeEnum.Single;
                }
                return TypeEnum.Double;
            }
            if (CanBeDateTime(text))
            {
                return TypeEnum.DateTime;
            }
            if (CanBeTimeSpan(text))
            {
                return TypeEnum.TimeSpan;
            }

            if (CanBeGuid(text))
            {
                return TypeEnum.Guid;
            }

            return TypeEnum.String;
        }

        public bool CanBeGuid(string text)
        {
            return Guid.TryParse(text, out _);
        }

        /// <summary>
        /// Uses Culture alone, unlike the date and number checks, which take the format info
        /// properties.
        /// </summary>
        public bool CanBeTimeSpan(string text)
        {
            return TimeSpan.TryParse(text, Culture, out _);
        }

        public bool CanBeDateTime(string text)
        {
            return DateTime.TryParse(text, UsedDateTimeFormatInfo, UsedDateTimeStyles, out _);
        }

        public bool CanBeLong(string text)
        {
            return long.TryParse(text, IntNumberStyles, UsedNumberFormatInfo, out _);
        }

        public bool CanBeInt(string text)
        {
            return int.TryParse(text, IntNumberStyles, UsedNumberFormatInfo, out _);
        }

        public bool CanBeFloat(string text)
        {
            return float.TryParse(text, FloatNumberStyles, UsedNumberFormatInfo, out _);
        }

        public bool CanBeDouble(string text)
        {
            return double.TryParse(text, FloatNumberStyles, UsedNumberFormatInfo, out _);
        }

        /// <summary>
        /// Accepts "yes" and "no" in any letter case, besides the true/false forms that
        /// bool.TryParse takes, so "1" is not Boolean.
        /// </summary>
        public bool CanBeBoolean(string text)
        {
            if (string.Compare(text, "no", true) == 0 || string.Compare(text, "yes", true) == 0)
            {
                return true;
            }
            return bool.TryParse(text, out _);
        }
    }
}
