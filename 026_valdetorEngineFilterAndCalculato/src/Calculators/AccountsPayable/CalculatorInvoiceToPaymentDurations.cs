using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculators.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
    /// <summary>
    /// Performs a calculation
    /// </summary>
    public class CalculatorInvoiceToPaymentDurations : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// The start and end activities are fixed. No settings are loaded, so every instance
        /// measures the same pair.
        /// </summary>
        private static readonly string _startActivityName = AccountsPayableStandardActivities.VendorInvoice.Name;
        private static readonly string _endActivityName = AccountsPayableStandardActivities.PayInvoice.Name;

        /// <summary>
        /// Progress percentage definition
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Checks if case view is valid for this calculation
        /// </summary>
        /// <param name="caseView">case view input to check</param>
        /// <returns>Calculator result that holds validity and issues if there are any</returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var result = new CalculatorResult(true);

            if (caseView == null)
                return result.AddErrorMessage("caseView is null");

            if (caseView.CaseTable.Log == null)
                return result.AddErrorMessage("Log is null");

            result.CheckForActivity(caseView, _startActivityName);
            result.CheckForActivity(caseView, _endActivityName);
            return result;
        }

        /// <summary>
        /// Described the operation to end user in a better way.
        /// Design to work regardless of the actual data so can be used for setup.
        /// </summary>
        /// <param name="caseView">case view to describe in english</param>
        /// <returns>english description of What will be performed if this operation is executed</returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Validates if the operation can be performed and suggest better options.
        /// Design to work regardless of the actual data so can be used for setup.
        /// </summary>
        /// <param name="caseView">case view to check if</param>
        /// <returns>Validation and suggestion enum</returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Performs a calculation
        /// </summary>
        /// <param name="caseView">case view to perform calculation on</param>
        /// <returns>Calculator output</returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {     
            var dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("Value", typeof(System.Object));

            // This counts every case with an invoice, whether it was paid or not.
            var startedCaseRows = caseView.Rows.Where(row => row.Events.Any(e => e.Activity == _startActivityName));
            AddRow(dataTable, "Total number of Invoices", startedCaseRows.Count());

            // A case is kept only if it has both activities and a non-negative duration, so
            // payments dated before the invoice are left out. Example: invoice on day 1 and
            // payment on day 31 give 30 days.
            var caseRows = caseView.Rows.Where(row => row.Events.Any(e => e.Activity == _startActivityName) && row.Events.Any(e => e.Activity == _endActivityName) && row.DateDuration(_startActivityName, _endActivityName) >= System.TimeSpan.Zero);
            // The sequence is deferred. Each statistic below enumerates it again and recomputes
            // the filter and every DateDuration.
            var durationsList = caseRows.Select(row => row.DateDuration(_startActivityName, _endActivityName));

            AddRow(dataTable, "Average (Mean)", durationsList.Mean());
            AddRow(dataTable, "Median", durationsList.Median());
            AddRow(dataTable, "Maximum", durationsList.Max());
            AddRow(dataTable, "Standard Deviation", durationsList.Stdev(true));

            var result = new CalculatorOutputBase()
            {
                OperatorName = "CalculatorInvoiceToPaymentDurations",
                Tables = new System.Data.DataTable[] { dataTable },
                RemovedCaseView = new SuperCaseView(caseView.CaseTable, caseView.Rows.Except(caseRows))
            };

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// The Value column is typed as object, so each row keeps the type of the statistic written
        /// into it, such as a count or a duration.
        /// </summary>
        private static void AddRow(System.Data.DataTable table, string name, object value)
        {
            var row = table.NewRow();
            row[0] = name;
            row[1] = value;
            table.Rows.Add(row);
        }

        /// <summary>
        /// saves calculator settings into a string.
        /// </summary>
        /// <returns>string that contains settings for the calculator</returns>
        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        /// <summary>
        ///  Loads calculator settings from string text.
        /// </summary>
        /// <param name="text">string text that contains settings recorded for this calculator</param>       
        public void LoadSettingsFromText(string text)
        {
        }
    }
}
