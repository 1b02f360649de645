using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    /// <summary>
    /// This counts the distinct values of an event column. It skips validation and suggestion and
    /// has no English description.
    /// </summary>
    public class CalculatorUniqueEventColumnValues : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// It starts as an empty string, not null, so Calculate always passes a string to the
        /// frequency calculator.
        /// </summary>
        public string EventColumnName { get; set; } = string.Empty;

        public CalculatorUniqueEventColumnValues (string eventColumName)
        {
            EventColumnName = eventColumName;
        }

        public CalculatorUniqueEventColumnValues ()
        {
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        // --------------------------------------------------------------------

        /// <summary>
        /// Check the valdetor.Engine.Model.Super.SuperCaseView and see if it is valid for the calculator to run.
        ///
        /// For the CalculatorUniqueEventColumnValues it doesn't check anything, so it always returns a CalculatorResult with a value BlockResultTypeEnum.Success.
        /// </summary>
        /// <param name="caseView">valdetor.Engine.Model.Super.SuperCaseView to be checked</param>
        /// <returns>The model indicating if the calculation can run</returns>
        public CalculatorResult IsCaseViewValid (SuperCaseView caseView)
        {
            return new CalculatorResult (BlockResultTypeEnum.Success);
        }

        public string ToEnglish (SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Return the suggested setting for this operator useing the provided valdetor.Engine.Model.Super.SuperCaseView's log
        /// </summary>
        /// <param name="caseView">valdetor.Engine.Model.Super.SuperCaseView to be used to work on when generating the suggestion</param>
        /// <returns>A class indicating the suggested settings based on the given log.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn (ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Calculate the case data using the provided valdetor.Engine.Model.Super.SuperCaseView
        /// </summary>
        /// <param name="caseView">The valdetor.Engine.Model.Super.SuperCaseView to calculate with</param>
        /// <returns>A valdetor.Engine.FilterAndCalculator.Calculators.SingleValue.CalculatorOutputBase with the calculated unique values.</returns>
        public CalculatorOutputBase Calculate (SuperCaseView caseView)
        {
            // No check is made that the column exists. What happens for an unknown or empty name
            // depends entirely on CalculatorEventFrequencyByEventColumn.
            var eventFrequency = new CalculatorEventFrequencyByEventColumn(EventColumnName, 0);
            var result = 0;
            var temp = eventFrequency.Calculate(caseView);
            // The distinct-value count is the row count of the frequency table. The first table is
            // used, and an empty table list would throw on the [0] index.
            if (temp?.Tables?[0] != null)
            {
                result = temp.Tables[0].Rows.Count;
            }
            // Progress is reported only once, at 100, after the work is done, and subscriber
            // errors are logged and swallowed.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
            }
            return new CalculatorOutputBase(nameof(CalculatorUniqueEventColumnValues), result, null);
        }

        // --------------------------------------------------------------------

        /// <summary>
        /// Return the columns that can be used to generate the unique values
        /// </summary>
        /// <param name="caseView">The valdetor.Engine.Model.Super.SuperCaseView to use to get the columns from</param>
        /// <returns>An array of the columns</returns>
        public static string [] GetValidEventColumns (SuperCaseView caseView) =>
            caseView.CaseTable.Log.EventTable.ColumnList.Where (column => ((column.DataType == TypeEnum.String ||
                                                column.DataType == TypeEnum.DateTime ||
                                                column.DataType == TypeEnum.Int32 ||
                                                column.DataType == TypeEnum.Boolean) &&
                                               !column.Hidden))
            .Select (column => column.ColumnName)
            .ToArray ();

        // --------------------------------------------------------------------
        /// <summary>
        /// Serialize this Calculator object to a JSON string
        /// </summary>
        /// <returns>The string serialized from the object this method was called on</returns>
        public string SaveSettingsToString ()
        {
            return ValdetorJson.SerializeObject(this);
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Deserialize the given JSON text to this calculator object
        /// </summary>
        /// <param name="text">The JSON string containing the serialized object</param>
        public void LoadSettingsFromText (string text)
        {
            var toLoad = JsonConvert.DeserializeObject<CalculatorUniqueEventColumnValues> (text);
            // Unlike the other calculators, text that deserializes to null throws here instead of
            // keeping the current settings.
            if (toLoad == null)
            {
                throw new ArgumentException ("Failed to deserialize CalculatorUniqueEventColumnValues settings");
            }
            EventColumnName = toLoad.EventColumnName;
        }
    }
}
