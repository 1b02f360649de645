using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
    /// <summary>
    /// The Calculate method bellow lists all vendors sorted(DESC) by sum of amounts on invoices for outgoing payments.
    /// </summary>
    public class CalculatorTopDollarInvoice : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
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

            // The column checks look at the log, while the activity check looks at the case view
            // itself.
            result.CheckForCaseColumn(caseView.CaseTable.Log, AccountsPayableStandardAttributes.TotalAmountValueBase.Name);
            result.CheckForCaseColumn(caseView.CaseTable.Log, AccountsPayableStandardAttributes.Vendor.Name);
            result.CheckForActivity(caseView, AccountsPayableStandardActivities.VendorInvoice.Name);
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
        /// Lists all vendors sorted(DESC) by sum of amounts on invoices for outgoing payments 
        /// </summary>
        /// <param name="caseView">case view to perform calculation on</param>
        /// <returns>Calculator output</returns>
        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var log = caseView.CaseTable.Log;
            // A case is counted only if it has a vendor, an amount and a vendor invoice event.
            // Every other case ends up in RemovedCaseView.
            var caseRows = caseView.Rows.Where(c => c.GetValue(AccountsPayableStandardAttributes.Vendor.Name) != null
                && c.GetValue(AccountsPayableStandardAttributes.TotalAmountValueBase.Name) != null
                && c.Events.Any(e => e.Activity == AccountsPayableStandardActivities.VendorInvoice.Name));

            // The raw vendor value is the grouping key. Example: two cases for one vendor with
            // amounts 100 and 250 give one row with 350.
            var groupedByVendorWithSum = caseRows
                .GroupBy(c => c.GetValue(AccountsPayableStandardAttributes.Vendor.Name))
                .Select(grp => new
                {
                    Vendor = $"{grp.Key}",
                    Sum = grp.Sum(p => (double)p.GetValue(AccountsPayableStandardAttributes.TotalAmountValueBase.Name))
                })
                .OrderByDescending(p => p.Sum);

            var returnTable = new System.Data.DataTable();
            returnTable.Columns.Add("Vendor", typeof(string));
            returnTable.Columns.Add("Total Amount", typeof(double));

            // The query is deferred, so filtering, grouping and sorting all run only when this
            // loop enumerates it.
            foreach (var item in groupedByVendorWithSum)
            {
                var row = returnTable.NewRow();
                row[0] = item.Vendor;
                row[1] = item.Sum;
                returnTable.Rows.Add(row);
            }

            var result = new CalculatorOutputBase()
            {
                OperatorName = "CalculatorTopDollarInvoice",
                Tables = new System.Data.DataTable[] { returnTable },
                RemovedCaseView = new SuperCaseView(caseView.CaseTable, caseView.Rows.Except(caseRows))
            };

            // A failing progress handler is logged and swallowed, so the computed result is still
            // returned.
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
