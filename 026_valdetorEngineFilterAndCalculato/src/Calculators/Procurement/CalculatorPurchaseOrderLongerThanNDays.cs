/*
 * Counts the cases whose events span at least NumberOfDays days, grouped by the vendor value on
 * each case's first event, and returns a two-column DataTable sorted by count, highest first.
 * Calculate runs IsCaseViewValid and throws if that fails. It also throws if the vendor event
 * column is absent, then fills the table, reports progress 100 and wraps the table in a
 * CalculatorOutputBase. Settings round-trip through JSON, but loading copies back only
 * NumberOfDays.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Procurement
{
    public class CalculatorPurchaseOrderLongerThanNDays : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// The number of days that the case has to span at least
        /// </summary>
        public double NumberOfDays { get; set; } = 30;

        /// <summary>
        /// This event attribute is checked during validation, used as the grouping key and used as
        /// the name of the output's first column.
        /// </summary>
        private readonly string _vendorColumnName = "Vendor_Activity";

        /// <summary>
        /// Checks to see if the calculator will work for this case view.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // A null case view or a null log returns early with an error message, so the column
            // check below only runs when a log exists.
            CalculatorResult result = new CalculatorResult(true);
            if (caseView == null)
                return result.AddErrorMessage($"caseView is null");
            if (caseView.CaseTable.Log == null)
                return result.AddErrorMessage($"Log is null");

            result.CheckForEventColumn(caseView.CaseTable.Log, _vendorColumnName);

            return result;
        }

        /// <summary>
        /// Write to english. 
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }
        /// <summary>
        /// Validates and creates Suggestions
        /// </summary>
        /// <param name="caseView"></param>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }
 
        /// <summary>
        /// Runs the calculator and produces the Calculator Ouput
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var validationResult = IsCaseViewValid(caseView);
            if (validationResult.IsOk == false)
                throw new ArgumentException(validationResult.GetFullMessage());

            var attributeExists = caseView.CaseTable.Log.IsEventColumn(_vendorColumnName);
            // The span is the last event's time minus the first event's time in list order, and
            // the comparison is inclusive. With the default of 30, events on day 1 and day 31
            // qualify, while a 29.5-day span does not. Cases with no events are skipped, which
            // keeps First and Last from throwing.
            var cases = from c in caseView.Rows where c.Events.Any() && (c.Events.Last().Time - c.Events.First().Time).TotalDays >= NumberOfDays select c;
            var table = new DataTable();

            table.Columns.Add(_vendorColumnName, typeof(string));
            table.Columns.Add("Case Count", typeof(int));

            if (attributeExists)
            {
                // A case is grouped by its first event's vendor value only. The descending sort is
                // stable, so vendors with equal counts keep the order in which they first appear.
                var groups = from c in cases group c by c.Events.First().GetValue(_vendorColumnName) into grp orderby grp.Count() descending select new { Name = grp.Key, Count = grp.Count() };

                foreach (var group in groups)
                {
                    var row = table.NewRow();
                    row[0] = group.Name;
                    row[1] = group.Count;
                    table.Rows.Add(row);
                }
            }
            else
            {
                // The attribute was not found, so the method throws instead of returning an empty
                // table.
                throw new ArgumentException("The attribute: " + _vendorColumnName + " doesn't exist");
            }


            // An exception from a progress subscriber is logged and swallowed, so the finished
            // table is still returned.
            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message ?? "");
            }

            return new CalculatorOutputBase(GetType().ToString(), null, table);
        }

        /// <summary>
        /// Saves the calculator Settings to text
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Loads the calculator settings from text
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            // The text is deserialized into a throwaway instance, and only NumberOfDays is copied
            // to this one. JSON text of null yields a null result, which is rejected below.
            var settings = JsonConvert.DeserializeObject<CalculatorPurchaseOrderLongerThanNDays>(text);
            if (settings == null)
            {
                throw new ArgumentException("Failed to deserialize CalculatorPurchaseOrderLongerThanNDays settings");
            }
            NumberOfDays = settings.NumberOfDays;
        }
    }
}
