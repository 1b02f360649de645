/*
 * Reports how many accounts-payable invoices were paid after their due date, and by how much.
 * Calculate first fills the activity and column name fields when the log's process is
 * AccountsPayable, then reads them in every later step. IsCaseViewValid checks only the names that
 * are already set. Calculate returns summary rows, the late and on-time case views, and per-vendor
 * and per-currency tables built from the same late-row query.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
    public class CalculatorLatePayments : CalculatorBase, ICalculator<CalculatorOutputBase>
    {

        /// <summary>
        /// These names are null until Calculate sees an AccountsPayable log; a later call on
        /// another log keeps the earlier values.
        /// </summary>
        private string _payInvoiceActivityName;
        private string _currencyColumnName;
        private string _dueDateColumnName;
        private string _vendorColumnName;
        private string _totalAmountValueColumnName;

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

            // A fresh instance has null names, so validation skips the due-date and activity
            // checks until Calculate has run once.
            if (_dueDateColumnName != null)
                result.CheckForEventColumn(caseView.CaseTable.Log, _dueDateColumnName);

            if (_payInvoiceActivityName != null)
                result.CheckForActivity(caseView, _payInvoiceActivityName);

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
            // The names come from the process name on the log, so any other process leaves them
            // null or unchanged, and the late-payment results come out empty.
            if (caseView.Log.ProcessName == "AccountsPayable")
            {
                _payInvoiceActivityName = AccountsPayableStandardActivities.PayInvoice.Name;
                _currencyColumnName = AccountsPayableStandardAttributes.Currency.EventName;
                _dueDateColumnName = AccountsPayableStandardAttributes.DueDate.EventName;
                _vendorColumnName = AccountsPayableStandardAttributes.Vendor.EventName;
                _totalAmountValueColumnName = AccountsPayableStandardAttributes.TotalAmountValue.EventName;
            }

            var dataTable = new System.Data.DataTable("Main");
            dataTable.Columns.Add("Name", typeof(string));
            dataTable.Columns.Add("Value", typeof(System.Object));

            // Counts cases with at least one pay-invoice event; this count is the denominator of
            // the late percentage.
            var caseRowsPaid = caseView.Rows.Where(row => row.Events.Any(e => e.Activity == _payInvoiceActivityName));
            AddRow(dataTable, "Total number of invoices paid", caseRowsPaid.Count());

            // A case is late only when the whole-day part of the pay-to-due-date span is positive:
            // 23 hours gives Days 0 and is not counted, 1 day 5 hours gives 1 and is. The query is
            // deferred, so each Count, Select, Except and breakdown enumerates it again.
            var latePaymentCaseRows = caseView.Rows.Where(row =>
                _payInvoiceActivityName != null
                && _dueDateColumnName != null
                && row.ActivityAtributeHasValue(_payInvoiceActivityName, _dueDateColumnName)
                && row.DateDurationBetweenActivityAndColumn(_payInvoiceActivityName, _dueDateColumnName).Days > 0
            );

            // With no activity or due-date name set, the durations are an empty sequence rather
            // than a query.
            var durationsList = _payInvoiceActivityName != null && _dueDateColumnName != null
                ? latePaymentCaseRows.Select(row => row.DateDurationBetweenActivityAndColumn(_payInvoiceActivityName, _dueDateColumnName)) : Enumerable.Empty<TimeSpan>();

            AddRow(dataTable, "Total number of invoices paid late", latePaymentCaseRows.Count());
            // Example: 3 late of 8 paid gives 37.5, shown as the string "37.5%". With no paid
            // invoices the double division gives NaN instead of throwing.
            AddRow(dataTable, "Percentage of invoices paid late", $"{Math.Round((double)latePaymentCaseRows.Count() / (double)caseRowsPaid.Count() * 100, 2)}%");
            AddRow(dataTable, "Average number of days late", durationsList.Mean());
            AddRow(dataTable, "Latest late payment", durationsList.Max());
            AddRow(dataTable, "Standard Deviation", durationsList.Stdev(true));

            // RemovedCaseView holds every case that is not late, and LatePaymentsCaseView holds
            // the late ones.
            var result = new CalculatorLatePaymentsOutput()
            {
                OperatorName = "CalculatorLatePayments",
                Tables = new System.Data.DataTable[] { dataTable },
                RemovedCaseView = new SuperCaseView(caseView.CaseTable, caseView.Rows.Except(latePaymentCaseRows)),
                LatePaymentsCaseView = new SuperCaseView(caseView.CaseTable, latePaymentCaseRows),
                LatePaymentsBreakdownByVendor = CalculateLatePaymentsBreakdownByVendor(latePaymentCaseRows),
                LatePaymentsBreakdownByCurrency = CalculateLatePaymentsBreakdownByCurrency(latePaymentCaseRows)
            };

            // An exception from a progress handler is logged and swallowed, so the result is still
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
        /// Groups late cases by the vendor value on their first pay-invoice event and counts each
        /// group, largest count first.
        /// </summary>
        private DataTable CalculateLatePaymentsBreakdownByVendor(IEnumerable<SuperCaseRow> latePaymentCaseRows)
        {
            // Returns a table with no columns when the names it needs are missing.
            if (_payInvoiceActivityName == null || _vendorColumnName == null)
                return new DataTable();

            var latePaymentsGroupedByVendor = latePaymentCaseRows
                .GroupBy(row =>
                {
                    var eventRow = row.Events.Where(p => p.Activity == _payInvoiceActivityName).FirstOrDefault();
                    if (eventRow == null)
                    {
                        // Cases without a pay-invoice event fall into a null-key group, which
                        // string interpolation turns into an empty vendor label.
                        return null;
                    }
                    return eventRow.GetValue(_vendorColumnName);
                })
                .Select(latePaymentsGroupedByVendor => new
                {
                    Vendor = $"{latePaymentsGroupedByVendor.Key}",
                    Count = latePaymentsGroupedByVendor.Count()
                })
                .OrderByDescending(groupedByCount => groupedByCount.Count);

            var dataTable = new DataTable();
            // Columns added without a type are string columns, so the counts are stored as text.
            dataTable.Columns.Add("Vendor");
            dataTable.Columns.Add("Count");

            foreach (var item in latePaymentsGroupedByVendor)
            {
                var row = dataTable.NewRow();
                row[0] = item.Vendor;
                row[1] = item.Count;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Sums the total amount of late invoices per currency, taking both values from each case's
        /// first pay-invoice event.
        /// </summary>
        private DataTable CalculateLatePaymentsBreakdownByCurrency(IEnumerable<SuperCaseRow> latePaymentCaseRows)
        {
            if (_payInvoiceActivityName == null || _currencyColumnName == null || _totalAmountValueColumnName == null)
                return new DataTable();

            var latePaymentsGroupedByCurrency = latePaymentCaseRows
               .GroupBy(row =>
               {
                   // Uses the same grouping rule as the vendor breakdown, so cases without a pay
                   // event share a null-key group.
                   var eventRow = row.Events.Where(p => p.Activity == _payInvoiceActivityName).FirstOrDefault();
                   if (eventRow == null)
                   {
                       return null;
                   }

                   // Groups are sorted by currency key with the default comparer, which puts a
                   // null key first.
                   return eventRow.GetValue(_currencyColumnName);
               })
               .OrderBy(latePaymentsGroupedByCurrency => latePaymentsGroupedByCurrency.Key)
               .Select(latePaymentsGroupedByCurrency => new
               {
                   Currency = $"{latePaymentsGroupedByCurrency.Key}",
                    Sum = latePaymentsGroupedByCurrency.Sum(r => (decimal)(r.Events.Where(e => e.Activity == _payInvoiceActivityName).FirstOrDefault()?.GetValue(_totalAmountValueColumnName) ?? decimal.Zero))
                });

            // Example: two late EUR invoices of 100 and 50 give one row, EUR and 150. A missing
            // event or amount adds zero.
            var dataTable = new System.Data.DataTable();
            dataTable.Columns.Add("Currency");
            dataTable.Columns.Add("Sum");

            foreach (var item in latePaymentsGroupedByCurrency)
            {
                var row = dataTable.NewRow();
                row[0] = item.Currency;
                row[1] = item.Sum;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        /// <summary>
        /// Assumes a two-column table with the name at index 0 and the value at index 1.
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
            // Nothing is saved, because Calculate derives the names again from the log on each
            // run.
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
