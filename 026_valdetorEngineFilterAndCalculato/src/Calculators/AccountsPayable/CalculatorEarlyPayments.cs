/*
 * Computes early-payment statistics for an accounts-payable case view. It produces a Name/Value
 * summary table, a per-vendor count table, a per-currency amount table, and the early and
 * remaining case subsets. Initialize must run first in both IsCaseViewValid and Calculate, because
 * it loads the attribute names that every GetValue call in the queries reads. Calculate builds
 * deferred LINQ queries over the rows, passes the early-payment query to both breakdown helpers
 * and fills summary rows through AddRow. ProgressEvent is raised once, with 100, after the output
 * is assembled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
    /// <summary>
    /// Calculator for analyzing early payments in AP processes.
    /// Identifies invoices paid before their due date and calculates early payment metrics.
    /// </summary>
    public class CalculatorEarlyPayments : Calculator.CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Attribute names used as keys for GetValue. Initialize sets them only when the log's
        /// process name is AccountsPayable; otherwise they keep their previous values, which are
        /// null on a fresh instance.
        /// </summary>
        private string _totalAmountValue;
        private string _invoicePaidDate;
        private string _paymentTimeliness;
        private string _dueDate;

        private void Initialize(SuperCaseView caseView)
        {
            // The null-conditional chain makes a null case view or log skip the assignments
            // instead of throwing, so IsCaseViewValid can call this before its own null check.
            if (caseView?.Log?.ProcessName == "AccountsPayable")
            {
                _totalAmountValue = Standards.AccountsPayable.AccountsPayableStandardAttributes.TotalAmountValue.Name;
                _invoicePaidDate = Standards.AccountsPayable.AccountsPayableStandardAttributes.InvoicePaidDate.Name;
                _paymentTimeliness = Standards.AccountsPayable.AccountsPayableStandardAttributes.PaymentTimeliness.Name;
                _dueDate = Standards.AccountsPayable.AccountsPayableStandardAttributes.DueDate.Name;
            }
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Validates that the case view has required AP data for early payment analysis
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            Initialize(caseView);
            var result = new CalculatorResult(true);

            // The checks stop at the first null so that later lines can dereference CaseTable;
            // after that, the due-date event column and the pay-invoice activity are both checked
            // against the same result object.
            if (caseView == null)
                return result.AddErrorMessage("caseView is null");

            if (caseView.CaseTable.Log == null)
                return result.AddErrorMessage("Log is null");

            result.CheckForEventColumn(caseView.CaseTable.Log, AccountsPayableStandardAttributes.DueDate.EventName);
            result.CheckForActivity(caseView, AccountsPayableStandardActivities.PayInvoice.Name);

            return result;
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        /// <summary>
        /// Does validation and returns a suggestion object that holds the suggestion
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            // Attribute names must be loaded before the queries below run, since each lambda reads
            // the fields only when it is enumerated.
            Initialize(caseView);

            var dataCharting = new DataTable();
            dataCharting.Columns.Add("Name", typeof(string));
            dataCharting.Columns.Add("Value", typeof(object));

            var caseRows = caseView.Rows;
            var totalCases = caseRows.Count;

            // Get all cases that have invoice paid date
            var casesWithInvoicePaidDate = caseRows
                .Select(c => new { row = c, invoicePaid = c.GetValue(_invoicePaidDate) as DateTime? })
                .Where(x => x.invoicePaid.HasValue)
                .Select(x => x.row);

            // Filter for cases with early payments
            var casesWithEarlyPayment = caseRows
                .Select(c => new { row = c, paymentTimeliness = c.GetValue(_paymentTimeliness) })
                .Where(x => x.paymentTimeliness != null && x.paymentTimeliness < 0)
                .Select(x => x.row);

            // Get early payments with due dates
            var earlyPaymentsWithDueDate = casesWithEarlyPayment
                .Select(row => new { row, dueDate = row.GetValue(_dueDate) as DateTime? })
                .Select(a => new { a.row, dueDate = a.dueDate, invoicePaid = a.row.GetValue(_invoicePaidDate) as DateTime? })
                .Where(a => a.dueDate.HasValue && a.invoicePaid.HasValue);

            // Calculate days early for each payment
            var daysEarly = earlyPaymentsWithDueDate
                .Select(a => a.dueDate.Value - a.invoicePaid.Value);

            // Build summary table
            AddRow(dataCharting, "Total number of invoices paid", casesWithInvoicePaidDate.Count());
            // The LINQ queries above are deferred, so each Count, both breakdowns, Except and the
            // case views all re-run the filter over the rows. A row counts as early when its
            // payment timeliness value is negative; it does not need a paid date.
            AddRow(dataCharting, "Total number of invoices paid early", casesWithEarlyPayment.Count());
            // Example: 3 early rows out of 8 gives 3 / 8 * 100 = 37.5, shown as "37.5%". The
            // denominator is all rows, not only paid ones; with no rows, 0.0 / 0 yields NaN, so
            // the cell reads "NaN%".
            AddRow(dataCharting, "Percentage of invoices paid early", Math.Round(((double)casesWithEarlyPayment.Count() / totalCases * 100), 2) + "%");
            // Each element is a TimeSpan of due date minus paid date, taken only from early rows
            // that carry both dates; an invoice due on the 10th and paid on the 7th contributes 3
            // days.
            AddRow(dataCharting, "Average number of days early", daysEarly.Mean());
            // The largest due-minus-paid gap marks the payment made furthest ahead of its due
            // date.
            AddRow(dataCharting, "Earliest early payment", daysEarly.Max());

            // Calculate standard deviation
            AddRow(dataCharting, "Standard Deviation", daysEarly.Stdev(true));

            // Build breakdown tables
            var earlyPaymentsBreakdownByVendorTable = CalculateEarlyPaymentsBreakdownByVendor(casesWithEarlyPayment);
            // Both breakdowns take the whole early-payment set, including rows that lack a due or
            // paid date.
            var earlyPaymentsBreakdownByCurrencyTable = CalculateEarlyPaymentsBreakdownByCurrency(casesWithEarlyPayment);

            // RemovedCaseView holds every row that is not early, computed with Except, which also
            // collapses duplicate rows; EarlyPaymentCaseView holds the early rows over the same
            // case table.
            var output = new CalculatorEarlyPaymentsOutput
            {
                OperatorName = "CalculatorEarlyPayments",
                Tables = new DataTable[]
                {
                    dataCharting,
                    earlyPaymentsBreakdownByVendorTable,
                    earlyPaymentsBreakdownByCurrencyTable
                },
                RemovedCaseView = new SuperCaseView(caseView.CaseTable, caseView.Rows.Except(casesWithEarlyPayment)),
                EarlyPaymentCaseView = new SuperCaseView(caseView.CaseTable, casesWithEarlyPayment),
                EarlyPaymentsBreakdownByVendor = earlyPaymentsBreakdownByVendorTable,
                EarlyPaymentsBreakdownByCurrency = earlyPaymentsBreakdownByCurrencyTable
            };

            try
            {
                // Handler exceptions are logged and swallowed, so a failing progress listener
                // cannot stop the computed output from being returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception error)
            {
                SuperLogging.Log.Error(error, error.Message ?? "");
            }

            return output;
        }

        /// <summary>
        /// Calculates early payments breakdown by vendor
        /// </summary>
        private static DataTable CalculateEarlyPaymentsBreakdownByVendor(IEnumerable<SuperCaseRow> earlyPaymentsCaseRows)
        {
            // Groups keep the order in which each vendor first appears, and OrderByDescending is
            // stable, so vendors with equal counts stay in that order. Interpolating the key turns
            // a null vendor into an empty string.
            var earlyPaymentsGroupedByVendor = earlyPaymentsCaseRows
                .GroupBy(row => row.GetValue(AccountsPayableStandardAttributes.Vendor.Name))
                .Select(earlyPaymentsGroupedByVendor => 
                    new 
                    { 
                        Vendor = $"{earlyPaymentsGroupedByVendor.Key}", 
                        Count = earlyPaymentsGroupedByVendor.Count() 
                    })
                .OrderByDescending(groupedByCount => groupedByCount.Count);

            var earlyPaymentBreakdown = new DataTable("EarlyPaymentsByVendor");
            
            // Create columns
            earlyPaymentBreakdown.Columns.Add("Vendor", typeof(string));
            earlyPaymentBreakdown.Columns.Add("Count", typeof(int));

            // Add rows
            foreach (var group in earlyPaymentsGroupedByVendor)
            {
                DataRow dr = earlyPaymentBreakdown.NewRow();
                // Cells are set by position, matching the Vendor then Count column order created
                // above.
                dr[0] = group.Vendor;
                dr[1] = group.Count;
                earlyPaymentBreakdown.Rows.Add(dr);
            }

            return earlyPaymentBreakdown;
        }

        /// <summary>
        /// Calculates early payments breakdown by currency
        /// </summary>
        private DataTable CalculateEarlyPaymentsBreakdownByCurrency(IEnumerable<SuperCaseRow> earlyPaymentsCaseRows)
        {
            // This helper is an instance method because the amount attribute name comes from a
            // field set by Initialize. Currencies are sorted on the raw key before it is formatted
            // to text.
            var earlyPaymentsGroupedByCurrency = earlyPaymentsCaseRows
                .GroupBy(row => row.GetValue(AccountsPayableStandardAttributes.Currency.Name))
                .OrderBy(earlyPaymentsGroupedByCurrency => earlyPaymentsGroupedByCurrency.Key)
                .Select(earlyPaymentsGroupedByCurrency => 
                    new 
                    { 
                        Currency = $"{earlyPaymentsGroupedByCurrency.Key}", 
                        Sum = earlyPaymentsGroupedByCurrency
                            .Where(c => c.GetValue(_totalAmountValue) != null)
                            .Select(c => (double)c.GetValue(_totalAmountValue)).Sum()
                    });

            // Each sum skips rows with a null amount, so a currency whose rows all lack amounts
            // sums to 0. Non-null amounts are unboxed directly to double, so the stored value must
            // be a boxed double or the cast throws InvalidCastException.
            var earlyPaymentBreakdownByCurrency = new DataTable("EarlyPaymentsByCurrency");
            
            // Create columns
            earlyPaymentBreakdownByCurrency.Columns.Add("Currency", typeof(string));
            earlyPaymentBreakdownByCurrency.Columns.Add("Sum", typeof(double));

            // Add rows
            foreach (var group in earlyPaymentsGroupedByCurrency)
            {
                DataRow dr = earlyPaymentBreakdownByCurrency.NewRow();
                dr[0] = group.Currency;
                dr[1] = group.Sum;
                earlyPaymentBreakdownByCurrency.Rows.Add(dr);
            }

            return earlyPaymentBreakdownByCurrency;
        }

        /// <summary>
        /// Helper method to add a row to a data table
        /// </summary>
        private static void AddRow(DataTable table, string name, object value)
        {
            var row = table.NewRow();
            // Writes by column index, so the table must have the name and value columns first, as
            // the summary table built in Calculate does.
            row[0] = name;
            row[1] = value;
            table.Rows.Add(row);
        }

        public string SaveSettingsToString()
        {
            return string.Empty;
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }

    /// <summary>
    /// Output class for Early Payments calculation
    /// </summary>
    public class CalculatorEarlyPaymentsOutput : CalculatorOutputBase
    {
        /// <summary>
        /// Gets or sets the case view containing early payment cases
        /// </summary>
        public SuperCaseView EarlyPaymentCaseView { get; set; }

        /// <summary>
        /// Gets or sets the breakdown of early payments by vendor
        /// </summary>
        public DataTable EarlyPaymentsBreakdownByVendor { get; set; }

        /// <summary>
        /// Gets or sets the breakdown of early payments by currency
        /// </summary>
        public DataTable EarlyPaymentsBreakdownByCurrency { get; set; }
    }
}
