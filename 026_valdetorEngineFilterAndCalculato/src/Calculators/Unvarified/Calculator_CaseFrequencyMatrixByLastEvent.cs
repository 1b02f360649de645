using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
#nullable enable

namespace valdetor.Engine.FilterAndCalculator.Calculators.Unvarified
{
    /// <summary>
    /// A calculator that produces a frequency matrix of case by two attributes. Last event attributes are the rows, case attribute is the column and the count of cases is the count returned.
    /// It does not get the actual cases, just the number.
    /// For normal uses, we recommend using the filter and calculator option to populate a data table grid.
    /// </summary>
    public class Calculator_CaseFrequencyMatrixByLastEvent : CalculatorBase, ICalculator<TwoColumnFrequency[]>
    {
        /// <summary>
        /// Constructor that sets the last event attribute name
        /// </summary>
        /// <param name="lastEventName">The name of the last event attribute to group the calculation on.</param>
        public Calculator_CaseFrequencyMatrixByLastEvent(string lastEventName)
        {
            LastEventName = lastEventName;
        }

        /// <summary>
        /// The name of the last event attribute to group on
        /// </summary>
        public string LastEventName { get; set; }

        /// <summary>
        /// Notifies the client the percentage that the analysis has completed.  The percent value is between 0 and 100.
        /// </summary>
        public event CalculateProgressChangedEventHandler? ProgressEvent;

        /// <summary>
        /// Check to see if we can generate a valid output file.
        /// This work will vary greatly depending on the type of calculator.  Some calculators have rules about the current state
        /// the SuperLog must be in.  If these rules are not met, an error will be returned.
        /// </summary>
        /// <returns>Result of the validation including error messages if the calculator found a problem.</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);

        }

        public string? ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// The Calculate function for a given operator.  This is the core to the operator and does the actual computations against the SuperLog.
        /// </summary>
        /// <param name="logView"></param>
        /// <returns></returns>
        public TwoColumnFrequency[] Calculate(SuperCaseView logView)
        {
            // Calls Last() on each case's events, so a case with no events throws
            // InvalidOperationException.
            var list = logView.Rows.Select(t => new
            {
                t,
                lastEvent = t.Events.Last()
            }).GroupBy((a) => new
            {
                value1 = a.lastEvent.GetValue(this.LastEventName),
                value2 = a.lastEvent.Case?.CaseIdString
            }, a => a.t).Select(grp => new TwoColumnFrequency()
            {
                Value1 = grp.Key.value1,
                Value2 = grp.Key.value2,
                Count = grp.Count()
            }).OrderByDescending(p => p.Count).ToArray();

            // Sum of all group counts, which equals the number of cases in the view.
            var sum = list.Sum(p => p.Count);

            foreach (var result in list)
            {
                // Each share is a fraction of all cases. For example, 5 of 20 cases gives 0.25.
                result.Percent = result.Count / (double)sum;
            }

            // A subscriber failure is logged only, so the result is still returned.
            try
            {
                this.ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                Log.Error(error, error.Message ?? "");
            }

            return list;
        }
        #region Saving On Disk

        /// <summary>
        /// Serializes the calculator settings to JSON.
        /// </summary>
        /// <returns></returns>
        /// <summary>
        /// Reads back the settings that SaveSettingsToString wrote.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            Newtonsoft.Json.JsonConvert.PopulateObject(text, this);
        }

        public string SaveSettingsToString()
        {
            // Serializes this instance, so public settings such as LastEventName are included in
            // the output.
            return ValdetorJson.SerializeObject(this);
        }

        #endregion

    }


}
