/*
 * Collects the outcome of a CSV conversion: error and warning messages, timing messages that also
 * go to the debug log, the resulting SuperLog and a success flag. HasErrors and HasWarnings are
 * derived from the list counts. Success is stored separately and must be set by the caller.
 */
using System.Collections.Generic;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.IO.Csv
{
    public class ConvertCsvReturn
    {
        // |---------- Error Messages (how did this happen or why did it fail) -----------|

        public List<string> ErrorMessageList { get; }

        public List<string> WarningMessageList { get; }

        public List<string> SpeedList { get; set; } = new List<string>();

        public ConvertCsvReturn()
        {
            ErrorMessageList = new List<string>();
            WarningMessageList = new List<string>();
        }

        public bool HasErrors => ErrorMessageList.Count > 0;

        public bool HasWarnings => WarningMessageList.Count > 0;

        public void AddRowError(int rowCounter, string message)
        {
            // Adds a row prefix, so AddRowError(12, "bad date") stores "Row 12: bad date" in
            // ErrorMessageList.
            var fullMessage = $"Row {rowCounter}: {message}";
            AddErrorMessage(fullMessage);
        }

        public void AddRowWarning(int rowCounter, string message)
        {
            var fullMessage = $"Row {rowCounter}: {message}";
            AddWarningMessage(fullMessage);
        }

        /// <summary>
        /// Adds an Error message to show why this parsing failed.
        /// </summary>
        public ConvertCsvReturn AddErrorMessage(string message)
        {
            ErrorMessageList.Add(message);

            // Returning this lets callers chain calls such as
            // AddErrorMessage(a).AddErrorMessage(b).
            return this;
        }

        public ConvertCsvReturn AddWarningMessage(string message)
        {
            WarningMessageList.Add(message);

            return this;
        }

        public void AddSpeedLog(string speedMessage)
        {
            // The message is both kept for the caller and written to the debug log.
            SpeedList.Add(speedMessage);
            Log.Debug(speedMessage);
        }

        public SuperLog EventLog { get; set; }

        /// <summary>
        /// This is not derived from HasErrors, so a result can hold errors while Success is still
        /// true.
        /// </summary>
        public bool Success { get; set; }
    }
}
