using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.ProcessMap
{
    /// <summary>
    /// Calculator for a click on a single process-map node: counts the cases and the events that
    /// have the chosen activity.
    /// </summary>
    public class CalculatorNodeClick : Calculator.CalculatorBase, ICalculator<CalculatorNodeClickOutput>
    {
        public string ActivityName { get; set; } = string.Empty;

        /// <summary>
        /// Generates a string in plain English that describes to the user wha the calculator should do
        /// Used to automate calculators and provide a simple to understand description of a calculator
        /// </summary>
        /// <param name="caseView">CaseView of the calculator</param>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validates the calculator can run with the views you have provided.  Also provides suggestions on options
        /// to fix or activities you can connect to the calculator using Ids.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorNodeClickOutput Calculate(SuperCaseView caseView)
        {
            var settingsCheck = IsCaseViewValid(caseView);
            if (settingsCheck.IsOk == false)
                throw new System.ArgumentException(settingsCheck.ToString());

            // A case counts once however many times the activity occurs in it, while the event
            // count includes every occurrence. For example, one case that visits the activity
            // three times gives 1 and 3.
            var filteredCases = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityName).Any());
            var events = caseView.GetAllEvents().Where(e => e.Activity == ActivityName);

            var returnValue = new CalculatorNodeClickOutput();

            DataTable frequency = new DataTable("Frequency");
            frequency.Columns.Add("Name", typeof(string));
            frequency.Columns.Add("Value", typeof(object));

            AddRowValue(frequency, "Case count", filteredCases.Count());
            AddRowValue(frequency, "Activity count", events.Count());

            // Only a frequency table is produced, so Tables has one entry, unlike the edge
            // calculator's two.
            returnValue.Tables = new DataTable[1];
            returnValue.Tables[0] = frequency;

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return returnValue;
        }

        private static void AddRowValue(DataTable table, string name, object value)
        {
            var row = table.NewRow();
            row[0] = name;
            row[1] = value;
            table.Rows.Add(row);
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// The only check is that ActivityName is set. START and END are not treated specially
        /// here.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            if (String.IsNullOrEmpty(ActivityName))
            {
                var returnValue = new CalculatorResult(false);
                returnValue.AddErrorMessage("ActivityName must be set");
                return returnValue;
            }

            return new CalculatorResult(true);
        }

        /// <summary>
        /// Copies only ActivityName from the JSON. If the text deserializes to null, the current
        /// setting is kept.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settings = JsonConvert.DeserializeObject<CalculatorNodeClick>(text);
            if (settings != null)
            {
                ActivityName = settings.ActivityName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
