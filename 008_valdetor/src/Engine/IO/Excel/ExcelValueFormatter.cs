using System;
using valdetor.Types.Formatters;

namespace valdetor.Engine.IO.Excel
{
    /// <summary>
    /// Maps a valdetor <see cref="DisplayFormat"/> to an Excel number-format string + format id.
    /// </summary>
    /// <remarks>
    /// Returning <c>(null, 0)</c> means the caller should either fall back to its own type-sniffing path or apply
    /// the Excel "General" format.
    /// </remarks>
    public static class ExcelValueFormatter
    {
        /// <summary>
        /// Returns the Excel number-format tuple for a given valdetor display format.
        /// </summary>
        /// <param name="displayFormat">The column or field display format selected in the dashboard.</param>
        /// <returns>
        /// A tuple containing (formatString, formatID). Both are null/0 when the display format has no direct Excel equivalent
        /// and the caller should fall back to its legacy behaviour.
        /// </returns>
        public static (string formatString, int formatID) MapDisplayFormatter(DisplayFormat? displayFormat)
        {
            // No selected format gives the same (null, 0) as an unmapped one.
            if (displayFormat == null)
                return (null, 0);

            switch (displayFormat.Value)
            {
                case DisplayFormat.AutoByDataType:
                case DisplayFormat.Text:
                    // No meaningful number format for these, let the caller decide.
                    return (null, 0);

                // Ids 201 to 211 stay clear of the ids below 164 that the spreadsheet format
                // reserves for built-in number formats. Each display format keeps its own id.
                case DisplayFormat.Number:
                    return ("0", 201);

                case DisplayFormat.Number1:
                    return ("0.0", 202);

                case DisplayFormat.Number2:
                    return ("0.00", 203);

                case DisplayFormat.Number3:
                    return ("0.000", 204);

                case DisplayFormat.Number4:
                    return ("0.0000", 205);

                case DisplayFormat.Number5:
                    return ("0.00000", 206);

                case DisplayFormat.Percentage:
                    return ("0.00%", 207);

                case DisplayFormat.DateAndTime:
                    return ("yyyy-mm-dd h:mm", 208);

                case DisplayFormat.ShortDate:
                    return ("yyyy-mm-dd", 209);

                case DisplayFormat.LongDate:
                    return ("dddd, mmmm dd, yyyy", 210);

                case DisplayFormat.Time:
                    return ("h:mm:ss AM/PM", 211);
            }

            // Unknown DisplayFormat value: caller's legacy path is the safest bet.
            return (null, 0);
        }
    }
}
