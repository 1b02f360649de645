/*
 * Estimates how much rework a process change would remove. Calculate picks the change and
 * purchase-order attribute names, checks that the event table has the change column, and builds a
 * one-table output whose rows hold a rework count per month for a window that ends just past the
 * latest event. CalculateAverageBefore then fills the before average, the before cost is derived
 * from it, and CalculateAfter scales each monthly count down by ReductionPercent to fill the after
 * columns and after stats. The two name fields are set on each Calculate call and read by
 * validation and by the monthly count, so they must be set first.
 */
using System;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.FilterAndCalculator.Calculator;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.WhatIf
{
    public class CalculatorWhatIfRework : CalculatorBase, ICalculator<CalculatorReworkWhatIfOutput>
    {private string _change;

        /// <summary>
        /// Attribute name used to group cases and rework events by purchase order; it is set
        /// together with the change attribute name at the start of Calculate.
        /// </summary>
        private string _purchaseOrderId;

        public string ToEnglish(SuperCaseView caseView)
        {
            // No English description is produced; callers get null.
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // We can't suggest anything
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorReworkWhatIfOutput Calculate(SuperCaseView caseView)
        {
            // ProcureToPay logs use the standard attribute names; any other process falls back to
            // the literal names Change and PurchaseOrderId.
            if (caseView.Log.ProcessName == "ProcureToPay")
            {
                _change = Standards.ProcureToPay.ProcureToPayStandardAttributes.Change.Name;
                _purchaseOrderId = Standards.ProcureToPay.ProcureToPayStandardAttributes.PurchaseOrderId.Name;
            }
            else
            {
                _change = "Change";
                _purchaseOrderId = "PurchaseOrderId";
            }

            var retVal = new CalculatorReworkWhatIfOutput();

            // Validation reads _change, so it must follow the name selection above; a failed check
            // returns the output with only Result set and no table.
            var validationResult = IsCaseViewValid(caseView);
            if (!validationResult.IsOk)
            {
                retVal.Result = validationResult;
                return retVal;
            }

            // Column order matters because the helpers below write by index: 0 is the month, 1 the
            // monthly rework count, 2 and 4 the before and after averages, and 3 the reduced
            // count.
            var dataTable = new DataTable("ReworkByMonth");
            dataTable.Columns.Add("Month", typeof(DateTime));
            dataTable.Columns.Add("ReworkCountBefore", typeof(int));
            dataTable.Columns.Add("AverageCountBefore", typeof(int));
            dataTable.Columns.Add("ReworkCountAfter", typeof(int));
            dataTable.Columns.Add("AverageCountAfter", typeof(int));

            retVal.Tables = new DataTable[] { dataTable };

            if (caseView == null)
            {
                FillWithDummyData(retVal, dataTable);
            }
            else
            {
                // Besides returning the monthly buckets, this fills the before stats for order
                // count, rework count and reworks per order.
                var reworkByMonth = CalculateReworkByMonthForPastMonths(retVal, caseView);
                ConvertToDataTable(reworkByMonth, dataTable);
            }

            CalculateAverageBefore(retVal, dataTable);

            // With the default settings, an average of 100 reworks a month gives 100 × 40 × 0.5
            // hours = 2000.
            retVal.BeforeStats.EstimatedReworkCost = retVal.BeforeStats.AverageReworkCount * AverageSalary * AverageChangeTime.TotalHours;

            CalculateAfter(retVal);

            try
            {
                // A failing progress handler is logged and swallowed, so the computed result is
                // still returned.
                ProgressEvent?.Invoke(100);
            }
            catch (Exception ex)
            {
                SuperLogging.Log.Error(ex, ex.Message ?? "");
            }

            return retVal;
        }

        /// <summary>
        /// Copies each month and its count into a new row; the average and after columns stay empty
        /// until the later steps fill them.
        /// </summary>
        private static void ConvertToDataTable(ReworkMonth[] reworkByMonth, DataTable dataTable)
        {
            for (var i = 0; i < reworkByMonth.Length; i++)
            {
                var rowIndex = reworkByMonth[i];
                DataRow newRow = dataTable.NewRow();

                newRow[0] = rowIndex.YearMonth;
                newRow[1] = rowIndex.ReworkCount;
                dataTable.Rows.Add(newRow);
            }
        }

        private ReworkMonth[] CalculateReworkByMonthForPastMonths(CalculatorReworkWhatIfOutput whatifOutput, SuperCaseView caseView)
        {
            // The latest event fixes the window: endTime is one month past it and startTime is
            // NumberOfMonth months before endTime, both passed through YearMonth. No events gives
            // an empty result and leaves the before stats untouched.
            var latestEvent = caseView.GetAllEvents().OrderBy(p => p.Time).LastOrDefault();
            if (latestEvent == null)
            {
                return Array.Empty<ReworkMonth>();
            }

            var endTime = latestEvent.Time.AddMonths(1).YearMonth();
            var startTime = endTime.AddMonths(-NumberOfMonth).YearMonth();

            // Keeps events whose change attribute is set and true and whose raw time falls in
            // [startTime, endTime); events that share the same raw time collapse to the first one,
            // so they count once.
            var reworkEvents = caseView.GetAllEvents()
                .Select(e => new { e, change = e.GetValue(_change) })
                .Where(a => a.change != null && a.change && a.e.TimeRaw >= startTime && a.e.TimeRaw < endTime)
                .Select(a => a.e)
                .GroupBy(e => e.TimeRaw)
                .Select(e => e.FirstOrDefault())
                .ToArray();

            // Number of distinct purchase-order values among the cases that have at least one
            // counted rework event.
            var reworkCount = reworkEvents.Where(e => e != null && e.Case != null).GroupBy(e => e.Case.GetValue(_purchaseOrderId)).Select(grp => grp).Count();

            // A case counts if its first or last event, in list order, lies in the window, or if
            // it starts before the window and ends after it; grouping by purchase order makes the
            // total a count of distinct orders, not cases.
            var casesGroupedByPO = from c in caseView.Rows
                                   let firstEvent = c.Events.FirstOrDefault()
                                   let lastEvent = c.Events.LastOrDefault()
                                   let firstTime = firstEvent?.TimeRaw
                                   let lastTime = lastEvent?.TimeRaw
                                   where firstTime.HasValue && lastTime.HasValue &&
                                         ((firstTime >= startTime && firstTime < endTime) ||
                                          (lastTime >= startTime && lastTime < endTime) ||
                                          (firstTime < startTime && lastTime >= endTime))
                                   group c by c.GetValue(_purchaseOrderId) into grp
                                   select grp;
            whatifOutput.BeforeStats.TotalPurchaseOrderCount = casesGroupedByPO.Count();

            whatifOutput.BeforeStats.TotalReworkCount = reworkEvents.Length;
            whatifOutput.BeforeStats.POsWithReworkCount = reworkCount;

            // For example, 30 rework events spread over 12 purchase orders gives 2.5.
            whatifOutput.BeforeStats.ReworksPerPO = (double)whatifOutput.BeforeStats.TotalReworkCount / reworkCount;

            // Months with no rework produce no row, so the average below is taken only over months
            // that had rework.
            var resultArray = reworkEvents.GroupBy(e => e.Time.YearMonth()).Select(grp => new ReworkMonth
            {
                YearMonth = grp.Key,
                ReworkCount = grp.Count()
            }).OrderBy(p => p.YearMonth).ToArray();

            return resultArray;
        }

        private static void CalculateAverageBefore(CalculatorReworkWhatIfOutput retVal, DataTable dataTable)
        {
            if (dataTable.Rows.Count == 0)
            {
                return;
            }

            double sum = 0;
            foreach (DataRow dataRow in dataTable.Rows)
            {
                sum += (int)dataRow[1];
            }

            // Monthly counts of 10, 20 and 30 give 20, which is then written into every row's
            // column 2.
            retVal.BeforeStats.AverageReworkCount = sum / dataTable.Rows.Count;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                dataRow[2] = retVal.BeforeStats.AverageReworkCount;
            }
        }

        private static void FillWithDummyData(CalculatorReworkWhatIfOutput retVal, DataTable dataTable)
        {
            // Used only when there is no case view: a fixed order count on both sides and twelve
            // monthly rows starting a year back.
            retVal.BeforeStats.TotalPurchaseOrderCount = 12321;
            retVal.AfterStats.TotalPurchaseOrderCount = 12321;

            var rand = new Random();
            var averageCount = 2000;
            var rowCount = 12;
            var date = DateTime.Now.AddYears(-1);
            for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                DataRow newRow = dataTable.NewRow();

                newRow[0] = date;
                // (NextDouble − 0.5) × 0.05 keeps each month within ±2.5% of 2000, so the count
                // moves by at most 50 either way.
                var monthlyCount = averageCount + (int)((rand.NextDouble() - .5) * 0.05 * averageCount);
                newRow[1] = monthlyCount;
                dataTable.Rows.Add(newRow);
                date = date.AddMonths(1);
            }
        }

        /// <summary>
        /// Calculates the rework counts and the rework cost after the change
        /// </summary>
        /// <param name="outputWhatIf"></param>
        public void CalculateAfter(CalculatorReworkWhatIfOutput outputWhatIf)
        {
            // Relies on Calculate having filled the first table's column 1 with int counts.
            var dataTable = outputWhatIf.GetFirstTable();

            double sum = 0;

            foreach (DataRow dataRow in dataTable.Rows)
            {
                var originalCount = (int)dataRow[1];
                // With ReductionPercent 0.20, a month of 150 reworks becomes 120; the row stores
                // the value truncated to int, while the sum uses the unrounded value.
                var afterCount = originalCount - ReductionPercent * originalCount;
                dataRow[3] = (int)afterCount;
                sum += afterCount;
            }

            // An empty table gives an average of zero, which carries into the after cost.
            outputWhatIf.AfterStats.AverageReworkCount = dataTable.Rows.Count == 0 ? 0 : sum / dataTable.Rows.Count;
            foreach (DataRow dataRow in dataTable.Rows)
            {
                dataRow[4] = outputWhatIf.AfterStats.AverageReworkCount;
            }

            // Uses the same cost formula as the before side, so the gap between the two costs is
            // the saving from ReductionPercent.
            outputWhatIf.AfterStats.EstimatedReworkCost = outputWhatIf.AfterStats.AverageReworkCount * AverageSalary * AverageChangeTime.TotalHours;
        }

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            var log = caseView.Log;
            // A null name means Calculate has not picked the attribute names yet, so the check
            // fails instead of looking up a null column.
            if (_change == null || !log.EventTable.HasColumn(_change))
            {
                var retVal = new CalculatorResult(false);
                retVal.AddErrorMessage("Current process don't have the activity attribute called " + _change + ".");
                return retVal;
            }

            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text)
        {
            // Only the four settings are copied from the parsed instance; a null result leaves the
            // current settings unchanged.
            var result = JsonConvert.DeserializeObject<CalculatorWhatIfRework>(text);

            if (result != null)
            {
                AverageChangeTime = result.AverageChangeTime;
                AverageSalary = result.AverageSalary;
                ReductionPercent = result.ReductionPercent;
                NumberOfMonth = result.NumberOfMonth;
            }
        }

        public string SaveSettingsToString()
        {
            // The serialized instance carries the four settings that LoadSettingsFromText reads
            // back.
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Constructs the ReworkWhatif calculator with default settings
        /// </summary>
        public CalculatorWhatIfRework()
        {
        }

        /// <summary>
        /// Average amount of time that it takes to remove rework.
        /// </summary>
        public TimeSpan AverageChangeTime { get; set; } = new TimeSpan(0, 30, 0);

        /// <summary>
        /// Average salary of all people doing the rework.
        /// </summary>
        public double AverageSalary { get; set; } = 40;

        /// <summary>
        /// What percentage of rework is reduced by this process change.
        /// </summary>
        public double ReductionPercent { get; set; } = .20;

        /// <summary>
        /// Number of month to plan for
        /// </summary>
        public int NumberOfMonth { get; set; } = 12;
    }
}
