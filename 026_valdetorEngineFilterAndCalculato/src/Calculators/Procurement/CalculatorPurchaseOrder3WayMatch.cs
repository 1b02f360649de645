/*
 * Runs a three-way match on purchase order lines, comparing what each case's create (or update),
 * receive and invoice events record for line value and line quantity. Calculate first calls
 * IsCaseViewValid, which sets the instance fields holding activity and column names for the log's
 * process; every later step reads those fields, so validation must run before any conversion. Only
 * cases containing all three activities are kept, and each case gives one value row and one
 * quantity row. Rows that don't match are sorted and added up per mismatch kind into summary
 * arrays and two DataTables, and a single progress event at 100 is raised at the end.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.FilterAndCalculator.Calculators.Advanced;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.Procurement;
using valdetor.Engine.Standards.ProcureToPay;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators.Procurement
{
    /// <summary>
    /// Compare the Create, Receive and Invoice using value and quantity
    /// Return the data useful infering correct and wrong matches
    /// </summary>
    public class CalculatorPurchaseOrder3WayMatch : CalculatorBase, ICalculator<ThreeWayMatchResult>
    {
        /// <summary>
        /// Raised once at the end of Calculate with 100; an exception thrown by a handler is logged
        /// and not passed on to the caller.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        // Stores column names depending on ProcureToPay or procurement
        private string _createActivity = string.Empty;
        /// <summary>
        /// The update activity is only read together with the create activity, so an update event
        /// can replace the ordered value or quantity of a line.
        /// </summary>
        private string _updateActivity = string.Empty;
        private string _receiveActivity = string.Empty;
        private string _invoiceActivity = string.Empty;
        /// <summary>
        /// The ProcureToPay branch of Initialize takes these two names from its standard
        /// attributes, while the other branch uses fixed column names.
        /// </summary>
        private string _quantityColumnName = string.Empty;
        private string _valueColumnName = string.Empty;

        /// <summary>
        /// Return a Case View only containing the Cases containing the activity as specified in ActivityValue
        /// </summary>
        /// <param name="caseView"></param>
        /// <param name="ActivityValue"></param>
        /// <returns></returns>
        public static SuperCaseView FilterOutCasesWithMissingActivity(SuperCaseView caseView, dynamic ActivityValue)
        {
            // The new view uses the same case table but starts empty, so only the matching rows
            // added below end up in it.
            var row = new SuperCaseView(caseView.CaseTable);
            // A case is kept if any of its events has the given activity; when none match, an
            // empty view is returned instead of null.
            var activities = caseView.Rows.Where(c => c.Events.Where(p => p.Activity == ActivityValue).Any());
            if (activities.Any())
            {
                row.Rows.AddRange(activities.ToArray());
            }

            return row;
        }

        /// <summary>
        /// Initializes ProcureToPay and Procurement activity and attribute names
        /// </summary>
        /// <param name="caseView"></param>
        private void Initialize(SuperCaseView caseView)
        {
            // Any process name other than ProcureToPay falls through to the Procurement names, so
            // an unknown process is treated as Procurement.
            if (caseView.Log.ProcessName == "ProcureToPay")
            {
                _createActivity = ProcureToPayStandardActivities.CreatePurchaseOrderLine.Name;
                _updateActivity = ProcureToPayStandardActivities.UpdatePurchaseOrderLine.Name;
                _receiveActivity = ProcureToPayStandardActivities.ReceivePurchaseOrderLine.Name;
                _invoiceActivity = ProcureToPayStandardActivities.PostInvoiceLine.Name;
                _quantityColumnName = ProcureToPayStandardAttributes.Quantity.EventName;
                _valueColumnName = ProcureToPayStandardAttributes.TotalLineValue.EventName;
            }
            else
            {
                _createActivity = ProcurementStandardActivities.CreatePurchaseOrderLine.Name;
                _updateActivity = ProcurementStandardActivities.UpdatePurchaseOrderLine.Name;
                _receiveActivity = ProcurementStandardActivities.ReceivePurchaseOrderLine.Name;
                _invoiceActivity = ProcurementStandardActivities.PostInvoiceLine.Name;
                _quantityColumnName = "Quantity_Activity";
                _valueColumnName = "TotalLineValue_Activity";
            }
        }

        /// <summary>
        /// Sets the activity and column names for the log's process, then checks that the
        /// quantity and value columns are on the events and that the three activities occur.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // The result starts as OK, and each check below can add an error message to it; the
            // two null checks return at once, so Initialize never runs on a missing view or log.
            var result = new CalculatorResult(true);
            if (caseView == null)
                return result.AddErrorMessage("caseView is null");
            if (caseView.CaseTable.Log == null)
                return result.AddErrorMessage("Log is null");

            // Initialize has to run before the checks because the column and activity names they
            // test are only set by this call.
            Initialize(caseView);
            result.CheckForEventColumn(caseView.CaseTable.Log, _quantityColumnName);
            result.CheckForEventColumn(caseView.CaseTable.Log, _valueColumnName);
            // The update activity isn't checked, since a case can match without ever being
            // updated.
            result.CheckForActivity(caseView, _createActivity);
            result.CheckForActivity(caseView, _receiveActivity);
            result.CheckForActivity(caseView, _invoiceActivity);
            return result;
        }

        /// <summary>
        /// ToEnglish not implemented
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// Compares the Create, Receive, Invoice attributes of the case view
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public ThreeWayMatchResult Calculate(SuperCaseView caseView)
        {
            var result = new ThreeWayMatchResult();
            // When validation fails, the returned result carries only the failed CalculatorResult,
            // and its row arrays and tables stay unset.
            var result1 = IsCaseViewValid(caseView);
            if (!result1.IsOk)
            {
                result.Result = result1;
                return result;
            }

            // Filtering three times in a row keeps only the cases that contain create, receive and
            // invoice events; a case missing any of them is dropped, not reported as a mismatch.
            caseView = FilterOutCasesWithMissingActivity(caseView, _createActivity);
            caseView = FilterOutCasesWithMissingActivity(caseView, _receiveActivity);
            caseView = FilterOutCasesWithMissingActivity(caseView, _invoiceActivity);

            var valueCompare1 = new List<ThreeWayRow>();
            var quantityCompare1 = new List<ThreeWayRow>();

            // Each case is compared twice, once on value and once on quantity, so a case can show
            // up in one list, in both lists or in neither.
            foreach (var c in caseView.Rows)
            {
                var row = ConvertCaseTo3WayRowValue(c);
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    valueCompare1.Add(row);
                }

                var row1 = ConvertCaseTo3WayRowQuantity(c);
                if (row1.WrongIndex != ThreeWayCompareEnum.Same)
                {
                   quantityCompare1.Add(row1);
                }
            }

            // Sorting is on the signed difference, so large positive differences come first and
            // large negative ones come last; for example, an invoice 10 below the order gives -10
            // and lands near the end.
            result.WrongQuantities = quantityCompare1.OrderByDescending(p => p.WrongValue).ToArray();
            result.WrongValues = valueCompare1.OrderByDescending(p => p.WrongValue).ToArray();

            // Initialize the summary info
            for (int i = 0; i < result.SummaryQuantities.Length; i++)
            {
                // Slot i of the summary array matches the enum value with integer i, which is what
                // lets the counting loops below index by casting WrongIndex to int.
                result.SummaryQuantities[i].WrongIndex = (ThreeWayCompareEnum) i;
                result.SummaryQuantities[i].WrongText = GetWrongText(result.SummaryQuantities[i].WrongIndex);
            }

            for (int i = 0; i < result.SummaryValues.Length; i++)
            {
                result.SummaryValues[i].WrongIndex = (ThreeWayCompareEnum) i;
                result.SummaryValues[i].WrongText = GetWrongText(result.SummaryValues[i].WrongIndex);
            }

            // Count the number of wrong per index
            foreach (var row in result.WrongQuantities)
            {
                // Both lists were built without Same rows, so this test always passes here.
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    int index = (int) row.WrongIndex;
                    // Absolute amounts are added, so a negative invoice line adds to the total
                    // instead of cancelling a positive one.
                    result.SummaryQuantities[index].AbsSummaryCreate += Math.Abs(row.ValueCreate);
                    result.SummaryQuantities[index].AbsSummaryReceive += Math.Abs(row.ValueReceive);
                    result.SummaryQuantities[index].AbsSummaryInvoice += Math.Abs(row.ValueInvoice);
                    result.SummaryQuantities[index].AbsDifferenceSummary += Math.Abs(row.WrongValue);
                    result.SummaryQuantities[index].Count++;
                }
            }

            foreach (var row in result.WrongValues)
            {
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    int index = (int) row.WrongIndex;
                    result.SummaryValues[index].AbsSummaryCreate += Math.Abs(row.ValueCreate);
                    result.SummaryValues[index].AbsSummaryReceive += Math.Abs(row.ValueReceive);
                    result.SummaryValues[index].AbsSummaryInvoice += Math.Abs(row.ValueInvoice);
                    result.SummaryValues[index].AbsDifferenceSummary += Math.Abs(row.WrongValue);
                    result.SummaryValues[index].Count++;
                }
            }

            // Summarize the results in a table
            DataTable valueSummary = new DataTable("Value Summary");
            // The last three columns are named after the activities of the current process, so the
            // column names differ between ProcureToPay and Procurement logs.
            valueSummary.Columns.Add("Wrong Text", typeof(string));
            valueSummary.Columns.Add("Case Count", typeof(int));
            valueSummary.Columns.Add("Difference Total", typeof(double));
            valueSummary.Columns.Add(_createActivity, typeof(double));
            valueSummary.Columns.Add(_receiveActivity, typeof(double));
            valueSummary.Columns.Add(_invoiceActivity, typeof(double));

            foreach (var row in result.SummaryValues)
            {
                var newRow = valueSummary.NewRow();
                // A row is still added for the Same slot, but its cells are never set, so the
                // table keeps one row per summary slot in enum order.
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    newRow[0] = GetWrongText(row.WrongIndex);
                    newRow[1] = row.Count;
                    newRow[2] = row.AbsDifferenceSummary;
                    newRow[3] = row.AbsSummaryCreate;
                    newRow[4] = row.AbsSummaryReceive;
                    newRow[5] = row.AbsSummaryInvoice;
                }

                valueSummary.Rows.Add(newRow);
            }

            // The quantity table repeats the layout of the value table, with its rows filled from
            // SummaryQuantities.
            var quantitySummary = new DataTable("Quantity Summary");
            quantitySummary.Columns.Add("Wrong Text", typeof(string));
            quantitySummary.Columns.Add("Case Count", typeof(int));
            quantitySummary.Columns.Add("Difference Total", typeof(double));
            quantitySummary.Columns.Add(_createActivity, typeof(double));
            quantitySummary.Columns.Add(_receiveActivity, typeof(double));
            quantitySummary.Columns.Add(_invoiceActivity, typeof(double));
            foreach (var row in result.SummaryQuantities)
            {
                var newRow = quantitySummary.NewRow();
                if (row.WrongIndex != ThreeWayCompareEnum.Same)
                {
                    newRow[0] = GetWrongText(row.WrongIndex);
                    newRow[1] = row.Count;
                    newRow[2] = row.AbsDifferenceSummary;
                    newRow[3] = row.AbsSummaryCreate;
                    newRow[4] = row.AbsSummaryReceive;
                    newRow[5] = row.AbsSummaryInvoice;
                }

                quantitySummary.Rows.Add(newRow);
            }

            // Callers find the value summary at index 0 and the quantity summary at index 1.
            result.Tables = new System.Data.DataTable[2];
            result.Tables[0] = valueSummary;
            result.Tables[1] = quantitySummary;

            try
            {
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message ?? "");
            }

            return result;
        }

        /// <summary>
        /// Convert the Case to the Create, Receive, Invoice Value
        /// </summary>
        /// <param name="caseRow"></param>
        /// <returns></returns>
        private ThreeWayRow ConvertCaseTo3WayRowValue(SuperCaseRow caseRow)
        {
            // Get the aggregate amount
            var createLine = GetCreateValue(caseRow.Events.Where(p => p.Activity == _createActivity || p.Activity == _updateActivity));
            // Create reads the last defined value, while receive and invoice add up every event,
            // so a line received in two parts of 40 and 60 compares as 100 against an order of
            // 100.
            var receiveLine = GetValue(caseRow.Events.Where(p => p.Activity == _receiveActivity));
            var invoiceLine = GetValue(caseRow.Events.Where(p => p.Activity == _invoiceActivity));

            var result = new ThreeWayRow(caseRow, createLine, receiveLine, invoiceLine);
            // The arguments are passed in the order create, receive, invoice, which is the order
            // GetWrongIndex uses to decide which activity is wrong.
            result.WrongIndex = GetWrongIndex(createLine, receiveLine, invoiceLine, out var value);
            result.WrongTextName = GetWrongText(result.WrongIndex);
            result.WrongValue = value;
            return result;
        }

        /// <summary>
        /// Convert the Case to the Create, Receive, Invoice quantity
        /// </summary>
        /// <param name="caseRow"></param>
        /// <returns></returns>
        private ThreeWayRow ConvertCaseTo3WayRowQuantity(SuperCaseRow caseRow)
        {
            // Get the aggregate amount
            var createLine = GetCreateQuantity(caseRow.Events.Where(p => p.Activity == _createActivity || p.Activity == _updateActivity));
            // Quantities are gathered the same way as values: the last defined amount for create
            // and update, and sums for receive and invoice.
            var receiveLine = GetQuantity(caseRow.Events.Where(p => p.Activity == _receiveActivity));
            var invoiceLine = GetQuantity(caseRow.Events.Where(p => p.Activity == _invoiceActivity));

            var result = new ThreeWayRow(caseRow, createLine, receiveLine, invoiceLine);
            result.WrongIndex = GetWrongIndex(createLine, receiveLine, invoiceLine, out var value);
            result.WrongTextName = GetWrongText(result.WrongIndex);
            result.WrongValue = value;
            return result;
        }

        /// <summary>
        /// Compute the total quantity amount of the event list
        /// </summary>
        /// <param name="events"></param>
        /// <returns></returns>
        private double GetQuantity(IEnumerable<SuperEventRow> events)
        {
            // A case with no events of this activity, or with the column empty on all of them,
            // gives 0.
            double result = 0;
            foreach (var evt in events)
            {
                var qty = evt.GetValue(_quantityColumnName);
                // Events where the column has no value are skipped, so they neither add to the sum
                // nor cause an error.
                if (qty != null)
                {
                    result += qty;
                }
            }

            return result;
        }

        /// <summary>
        /// Get the last defined quantity of the event list
        /// </summary>
        /// <param name="events"></param>
        /// <returns></returns>
        private double GetCreateQuantity(IEnumerable<SuperEventRow> events)
        {
            // We only want the last defined;
            double result = 0;
            // Events are read in the order the case holds them, and each defined quantity replaces
            // the one before; with a create of 10 and an update of 12, the result is 12.
            foreach (var evt in events)
            {
                var qty = evt.GetValue(_quantityColumnName);
                if (qty != null)
                {
                    result = qty;
                }
            }

            return result;
        }

        /// <summary>
        /// Compute the total value amount of the event list
        /// </summary>
        /// <param name="events"></param>
        /// <returns></returns>
        private double GetValue(IEnumerable<SuperEventRow> events)
        {
            // Adds up the value column over all the events given, the same way GetQuantity adds up
            // quantities.
            double result = 0;
            foreach (var evt in events)
            {
                var value = evt.GetValue(_valueColumnName);
                if (value != null)
                {
                    result += value;
                }
            }

            return result;
        }

        /// <summary>
        /// Get the last defined value of the event list
        /// </summary>
        /// <param name="events"></param>
        /// <returns></returns>
        private double GetCreateValue(IEnumerable<SuperEventRow> events)
        {
            // Like GetCreateQuantity, the last event that has a value wins, so a later update
            // replaces the value of the create.
            double result = 0;
            foreach (var evt in events)
            {
                var value = evt.GetValue(_valueColumnName);
                if (value != null)
                {
                    result = value;
                }
            }

            return result;
        }

        /// <summary>
        /// The calculator has no settings, so it saves an empty string and LoadSettingsFromText
        /// ignores its text.
        /// </summary>
        public string SaveSettingsToString()
        {
            return "";
        }

        /// <summary>
        /// Determine if three values are the same. 
        /// </summary>
        /// <remarks>
        /// A tolerance of 1 cent is used to determine same
        /// </remarks>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        private static bool IsSame(double v1, double v2)
        {
            // The check is strict, so 100.00 and 100.005 count as the same, while 100.00 and
            // 100.02 do not.
            if (Math.Abs(v1 - v2) < 0.01) // A cent tolerance
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determine which of the three values is different. Set the diff value for that one
        /// </summary>
        /// <remarks>
        /// If all three are different, the average of the absolute differences is provided
        /// </remarks>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="diffValue"></param>
        /// <returns></returns>
        private static ThreeWayCompareEnum GetWrongIndex(double value0, double value1, double value2, out double diffValue)
        {
            // x compares create with receive, y compares create with invoice, and z compares
            // receive with invoice.
            var x = IsSame(value0, value1);
            var y = IsSame(value0, value2);
            var z = IsSame(value1, value2);


            if (x && y && z)
            {
                diffValue = 0;
                return ThreeWayCompareEnum.Same;
            }

            // The cases are tested in order and the first match wins; for create 90, receive 100
            // and invoice 100, only create is off, so the result is ActivityWrong1 with a
            // difference of 100 - 90 = 10.
            if (!x && z)
            {
                diffValue = value2 - value0;
                return ThreeWayCompareEnum.ActivityWrong1;
            }

            // When create matches invoice but not receive, receive is the odd one out, and the
            // difference is measured from create.
            if (!x && y)
            {
                diffValue = value1 - value0;
                return ThreeWayCompareEnum.ActivityWrong2;
            }

            // For create 100, receive 100 and invoice 90, the invoice is off, and the difference
            // is 90 - 100 = -10.
            if (!y && x)
            {
                diffValue = value2 - value0;
                return ThreeWayCompareEnum.ActivityWrong3;
            }

            // All three are different
            diffValue = Math.Abs(value2 - value1);
            diffValue += Math.Abs(value2 - value0);
            diffValue += Math.Abs(value1 - value0);
            // Any pattern not caught above ends here; for create 100, receive 80 and invoice 90,
            // the sum is 10 + 10 + 20 = 40, which averages to about 13.33.
            diffValue /= 3;
            return ThreeWayCompareEnum.AllWrong;
        }

        /// <summary>
        /// Given the wrong index, provide a string description of the problem
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private string GetWrongText(ThreeWayCompareEnum index)
        {
            // The texts use the names of the current process's activities, so they read
            // differently for ProcureToPay and Procurement logs.
            switch (index)
            {
                case ThreeWayCompareEnum.Same:
                    return string.Empty;
                case ThreeWayCompareEnum.ActivityWrong1:
                    return "Wrong " + _createActivity;
                case ThreeWayCompareEnum.ActivityWrong2:
                    return "Wrong " + _receiveActivity;
                case ThreeWayCompareEnum.ActivityWrong3:
                    return "Wrong " + _invoiceActivity;
                case ThreeWayCompareEnum.AllWrong:
                    return "All Different";
            }

            // Any enum value not handled above throws, which would also stop the summary setup in
            // Calculate if it reached such a slot.
            throw new ArgumentException(null, nameof(index));
        }

        // Return the set of ALL possible values for each activities
        public static DataTable GetValidActivityValues(SuperCaseView caseView)
        {
            // Runs the activity frequency calculator on the view and returns its first table, or a
            // new empty table when that result has no tables.
            var thr = new CalculatorActivityFrequency();
            var valuesTable = thr.Calculate(caseView);
            return valuesTable.Tables?[0] ?? new DataTable();
        }

        public void LoadSettingsFromText(string text)
        {
        }
    }
}
