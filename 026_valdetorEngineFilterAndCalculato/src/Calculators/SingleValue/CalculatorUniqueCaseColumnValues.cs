using Newtonsoft.Json;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Helpers;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.English;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.SingleValue
{
    /// <summary>
    /// This calculator returns the unique list of values for the given case Column
    /// </summary>
    public class CalculatorUniqueCaseColumnValues : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// The name is stored in every output so consumers can tell which calculator produced it;
        /// renaming the class changes this value.
        /// </summary>
        private const string CalculatorName = nameof (CalculatorUniqueCaseColumnValues);

        // --------------------------------------------------------------------

        /// <summary>
        /// Create a new CalculatorUniqueCaseColumnValues with the provided Column Name
        /// </summary>
        /// <param name="caseColumName">The name of the Case Column to generate the unique case column values for</param>
        public CalculatorUniqueCaseColumnValues (string caseColumName)
        {
            CaseColumnName = caseColumName;
        }

        /// <summary>
        /// The parameterless constructor is needed by JSON deserialization in LoadSettingsFromText
        /// and by ValidateAndSuggest, which builds a fresh instance and copies settings into it.
        /// </summary>
        public CalculatorUniqueCaseColumnValues ()
        {
        }

        /// <summary>
        /// The name of the case column to use to generate the list of unique values with
        /// </summary>
        public string CaseColumnName { get; set; }

        /// <summary>
        /// This event is implemented by the class and can be subscribed to by a class that will process it
        /// with a method of type CalculateProgressChangedEventHandler
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        // --------------------------------------------------------------------

        /// <summary>
        /// Check the valdetor.Engine.Model.Super.SuperCaseView and see if it is valid for the calculator to run.
        ///
        /// For the CalculatorUniqueCaseColumnValues it checks to see if the Column name has been set and that the Column
        /// exists in the log.
        /// </summary>
        /// <param name="caseView">valdetor.Engine.Model.Super.SuperCaseView to be checked</param>
        /// <returns>The model indicating if the calculation can run</returns>
        public CalculatorResult IsCaseViewValid (SuperCaseView caseView)
        {
            var result = new CalculatorResult (BlockResultTypeEnum.Success);

            // Checking for a null or empty name first keeps the lookup below from running with no
            // name. Each failure returns at once, so only one error message is ever added.
            if (string.IsNullOrEmpty (CaseColumnName))
            {
                result.AddErrorMessage ($"{nameof (CalculatorUniqueCaseColumnValues)} - {nameof (CaseColumnName)} is empty");
                return result;
            }

            // The column may be a case or an event column, since this looks it up on the whole
            // log. Calculate relies on that and falls back to the event table.
            if (caseView.Log.GetColumn (CaseColumnName) is null)
            {
                result.AddErrorMessage ($"{nameof (CalculatorUniqueCaseColumnValues)} - {nameof (CaseColumnName)} = {CaseColumnName} is not valid");
                return result;
            }

            return result;
        }

        public string ToEnglish (SuperCaseView caseView)
        {
            if (caseView is null)
            {
                return null;
            }

            // Every missing piece yields null rather than text, so callers must treat null as "no
            // description available".
            if (CaseColumnName is null)
            {
                return null;
            }

            // Only case table columns get a description, even though Calculate also accepts event
            // columns. For an event column this returns null.
            if (!caseView.CaseTable.HasColumn (CaseColumnName))
            {
                return null;
            }

            var column = caseView.CaseTable.GetColumn (CaseColumnName);
            if (column is null)
            {
                return null;
            }

            var columnText = ModelToEnglishHelper.ShowAttributeName (column);
            return $"show the number of distinct values for the {columnText} attribute";
        }

        /// <summary>
        /// Return the suggested setting for this operator useing the provided valdetor.Engine.Model.Super.SuperCaseView's log
        /// </summary>
        /// <param name="caseView">valdetor.Engine.Model.Super.SuperCaseView to be used to work on when generating the suggestion</param>
        /// <returns>A class indicating the suggested settings based on the given log.</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest (SuperCaseView caseView)
        {
            // An empty string passes this check and is left for the name suggestion helper to
            // handle.
            if (CaseColumnName is null)
            {
                return new ValidationAndSuggestionReturn (ValidationAndSuggestionResultEnum.InvalidSettings, "CaseColumnName can't be empty");
            }

            var result = new ValidationAndSuggestionReturn (ValidationAndSuggestionResultEnum.Success);

            // The suggestion is built on a copy made by a save and load round trip, so this
            // calculator's own settings are never changed by validation.
            var suggestedOperator = new CalculatorUniqueCaseColumnValues ();
            suggestedOperator.LoadSettingsFromText (SaveSettingsToString ());

            SuggestColumnName (caseView, suggestedOperator, result);

            result.SuggestedOperatorSettings = suggestedOperator.SaveSettingsToString ();
            return result;
        }

        private void SuggestColumnName (SuperCaseView caseView, CalculatorUniqueCaseColumnValues suggestedOperator, ValidationAndSuggestionReturn retVal)
        {
            var validColumn = GetValidColumns (caseView);
            // Only visible String, DateTime, Integer and Boolean columns are candidates, so a
            // column of another type is replaced or reported even if it exists.
            var suggestion = NameSuggestionHelper.SuggestColumn (CaseColumnName, validColumn, nameof (CaseColumnName));
            if (!suggestion.HasError)
            {
                if (suggestion.ValueWasChanged)
                {
                    retVal.AddChangedText (suggestion.SuggestionText);
                }

                suggestedOperator.CaseColumnName = suggestion.SuggestedItem.ColumnName;
            }
            else
            {
                // On a failed suggestion the copy keeps the original name, and the result carries
                // the helper's status and message.
                retVal.ChangeResult (suggestion.Result, suggestion.ErrorMessage);
            }
        }

        /// <summary>
        /// Calculate the case data using the provided valdetor.Engine.Model.Super.SuperCaseView
        /// </summary>
        /// <param name="caseView">The valdetor.Engine.Model.Super.SuperCaseView to calculate with</param>
        /// <returns>A valdetor.Engine.FilterAndCalculator.Calculators.SingleValue.CalculatorOutputBase with the calculated unique values.</returns>
        public CalculatorOutputBase Calculate (SuperCaseView caseView)
        {
            // These two checks throw instead of returning a failed result, because IsCaseViewValid
            // dereferences caseView.Log and would fail without a clear message.
            if (caseView is null)
            {
                throw new InvalidOperationException(
                    $"{nameof(CalculatorUniqueCaseColumnValues)} cannot run: case view is null. " +
                    "Verify that the parent block executed successfully and emitted a populated case view.");
            }

            if (caseView.Log is null)
            {
                throw new InvalidOperationException(
                    $"{nameof(CalculatorUniqueCaseColumnValues)} cannot run: case view has no Log reference. " +
                    "The parent block emitted an incomplete case view - re-run the parent block and verify it produced data.");
            }

            // An invalid setup returns an output with no value and the validation result attached,
            // rather than throwing.
            var valid = IsCaseViewValid (caseView);
            if (!valid.IsOk)
            {
                return new CalculatorOutputBase (CalculatorName, null, null)
                {
                    Result = valid
                };
            }

            var log = caseView.Log;
            // The case table is checked before the event table, so a name present in both is
            // counted per case.
            if (log.CaseTable.HasColumn(CaseColumnName ?? string.Empty))
            {
                // The count of distinct values is the number of rows in the frequency table, one
                // row per value. For example, values A, B, A give 2 rows and a result of 2.
                var caseFrequency = new CalculatorCaseFrequencyByCaseColumn(CaseColumnName ?? string.Empty, 0);
                var result = 0;
                var temp = caseFrequency.Calculate(caseView);
                // A missing output or table gives 0 rather than an error. An output whose table
                // list is empty still throws on the [0] index.
                if (temp?.Tables?[0] != null)
                {
                    result = temp.Tables[0].Rows.Count;
                }


                // A failing progress subscriber is only logged, so it cannot discard a result that
                // has already been computed.
                try
                {
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception error)
                {
                    valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
                }

                return new CalculatorOutputBase(CalculatorName, result, null);
            }
            else if (log.EventTable.HasColumn(CaseColumnName ?? string.Empty))
            {
                var eventFrequency = new CalculatorEventFrequencyByEventColumn(CaseColumnName ?? string.Empty, 0);
                var result = 0;
                var temp = eventFrequency.Calculate(caseView);
                if (temp?.Tables?[0] != null)
                {
                    result = temp.Tables[0].Rows.Count;
                }
                try
                {
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception error)
                {
                    valdetor.SuperLogging.Log.Error(error, error.Message ?? "");
                }

                return new CalculatorOutputBase(CalculatorName, result, null);
            }
            // This is reached only when the column is in the log but in neither table, and it
            // reports 0 with a successful result.
            return new CalculatorOutputBase(CalculatorName, 0, null);
        }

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
            // Null or unparseable-to-null text leaves the current name unchanged instead of
            // clearing it.
            var toLoad = JsonConvert.DeserializeObject<CalculatorUniqueCaseColumnValues> (text);

            if (toLoad != null)
            {
                CaseColumnName = toLoad.CaseColumnName;
            }
        }

        // --------------------------------------------------------------------

        /// <summary>
        /// Return the columns that can be used to generate the unique values
        /// </summary>
        /// <param name="caseView">The valdetor.Engine.Model.Super.SuperCaseView to use to get the columns from</param>
        /// <returns>An array of the columns</returns>
        public static SuperColumn[] GetValidColumns (SuperCaseView caseView) =>
             caseView.Log.GetAllColumns().Where(column => ((column.DataType == TypeEnum.String ||
                                                column.DataType == TypeEnum.DateTime ||
                                                column.DataType == TypeEnum.Int32 ||
                                                column.DataType == TypeEnum.Boolean) &&
                                               !column.Hidden ))
            .ToArray ();
    }
}
