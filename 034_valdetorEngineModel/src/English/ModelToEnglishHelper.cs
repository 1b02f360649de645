/*
 * Turns model items and raw values into short English display text. Activity and attribute names
 * pass through one shared trimming step, which in Precise mode wraps names containing spaces in
 * single quotes. Values are rendered by their runtime type, and "(Blank)" stands in for null or
 * unrenderable input. EnglishMode is static, so changing it affects every later call in the
 * process.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using valdetor.Engine.Model.Super;


namespace valdetor.Engine.Model.English
{
    public enum EnglishModeEnum
    {
        Precise = 1,
        Conversational = 2
    }

    public static class ModelToEnglishHelper
    {
        /// <summary>
        /// Defaults to Conversational, in which names are never quoted.
        /// </summary>
        public static EnglishModeEnum EnglishMode { get; set; } = EnglishModeEnum.Conversational;

        /// <summary>
        /// Throws on a null or empty value. It prefers the DisplayName found for the value in the
        /// log's activity list and falls back to the raw value. For example, in Precise mode a raw
        /// value Order Received with no display name comes back as 'Order Received'.
        /// </summary>
        public static string ShowActivityName(this SuperCaseView caseView, string activityValue)
        {
            ArgumentException.ThrowIfNullOrEmpty(activityValue);

            var activityName = activityValue;
            var info = caseView.Log.ActivityInfoList.FindInfo(activityValue);

            if (info?.DisplayName != null)
                activityName = info.DisplayName;

            return ConvertTextToDisplayText(activityName);
        }

        /// <summary>
        /// convert a text into a display formatted text
        /// </summary>
        private static string ConvertTextToDisplayText(string text)
        {
            if (text == null)
                return null;

            var displayText = text.Trim();
            // Text that is only whitespace trims to empty and yields null, the same as null input.
            if (displayText.Length > 0)
            {
                // see if we need to add quotes around the name
                if (displayText.Contains(" ") && EnglishMode == EnglishModeEnum.Precise)
                    return "'" + displayText + "'";

                return displayText;
            }

            return null;
        }



        public static string ShowAttributeName(this SuperColumn column)
        {
            if (column == null)
                return null;
            return ConvertTextToDisplayText(column.DisplayName ?? column.ColumnName);
        }


        public static string ShowAttributeNames(SuperColumn[] columns)
        {
            if (columns == null)
                return null;

            // Null columns are dropped first. If none remain the result is null rather than an
            // empty string; otherwise the names are joined with a comma and a space.
            var names = columns.Where(c => c != null).Select(ShowAttributeName).ToArray();
            if (!names.Any())
                return null;

            return names.Aggregate((s1, s2) => s1 + ", " + s2);
        }

        public static string ShowValue(this object compareValue)
        {
            if (compareValue == null)
                return "(Blank)";

            string result = null;
            // Types not listed here, such as decimal, fall through with a null result and show as
            // (Blank), as do strings that trim to nothing.
            switch (compareValue)
            {
                case string textValue:
                    result = ConvertTextToDisplayText(textValue);
                    break;
                case DateTime dateTimeValue:
                    // Always uses the invariant culture, giving a two-digit day, an abbreviated
                    // English month name and a four-digit year whatever the user's locale.
                    result = dateTimeValue.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case TimeSpan timeSpanValue:
                    result = ShowTimeSpanValue(timeSpanValue);
                    break;
                case Int64 int64Value:
                    result = int64Value.ToString();
                    break;
                case Int32 int32Value:
                    result = int32Value.ToString();
                    break;
                case Single singleValue:
                    // Single uses the current culture, so its decimal separator follows the user's
                    // locale.
                    result = singleValue.ToString(System.Globalization.CultureInfo.CurrentCulture);
                    break;
                case Double doubleValue:
                    result = ShowDouble(doubleValue);
                    break;
                case Guid guidValue:
                    result = guidValue.ToString();
                    break;
                case bool boolValue:
                    result = boolValue.ToString();
                    break;
            }

            return result ?? "(Blank)";
        }

        public static string ShowValues(object compareArray)
        {
            if (compareArray == null)
                return null;

            var result = new System.Text.StringBuilder();
            // The argument must be enumerable. Each element is rendered with ShowValue and
            // separated by a comma and a space, so an empty collection gives an empty string.
            foreach (var value in (IEnumerable)compareArray)
            {
                if (result.Length > 0)
                    result.Append(", ");

                result.Append(ShowValue(value));
            }

            return result.ToString();
        }

        private static string ShowDouble(double value)
        {
#pragma warning disable CA1305
            var result = value.ToString();
#pragma warning restore CA1305
            return result;
        }

        private static string ShowTimeSpanValue(TimeSpan span)
        {
            // Reports only the largest whole unit, rounded down: 36 hours gives 1 day, 90 minutes
            // gives 1 hour, and 150 seconds gives 2 minutes.
            if (span.TotalDays >= 1)
                return $"{Math.Floor(span.TotalDays)} {(Math.Floor(span.TotalDays) > 1 ? "days" : "day")}";
            if (span.TotalHours >= 1)
                return $"{Math.Floor(span.TotalHours)} {(Math.Floor(span.TotalHours) > 1 ? "hours" : "hour")}";
            if (span.TotalMinutes >= 1)
                return $"{Math.Floor(span.TotalMinutes)} {(Math.Floor(span.TotalMinutes) > 1 ? "minutes" : "minute")}";
            return $"{Math.Floor(span.TotalSeconds)} {(Math.Floor(span.TotalSeconds) > 1 ? "seconds" : "second")}";
        }

        /// <summary>
        /// Displays the number as a percentage value, where 1 is shown as 100% (i.e. 1.1 is shown as 110%).
        /// </summary>
        /// <param name="value"></param>
        /// <param name="numberOfDecimals">Number of decimals to be included in the result</param>
        public static string ShowPercent(double value, int numberOfDecimals)
        {
            // The standard P format multiplies by 100 and uses the current culture, so 0.256 with
            // one decimal gives 25.6 followed by the culture's percent sign.
            return value.ToString($"P{numberOfDecimals}");
        }
    }
}
