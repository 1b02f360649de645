/*
 * Estimates how the average daily working capital would change if every invoice were paid a fixed
 * number of days later, by comparing a before pass and an after pass over the same months.
 * Calculate resolves the four column names, falling back to accounts payable or receivable
 * defaults. It then runs CalculateWorkingCapitalForPastMonths twice: once with the recorded paid
 * dates and once with each paid date moved by IncreaseLateDays. Each pass builds a per-day array,
 * lets AddContribution add or subtract each invoice's amount over its early or late days, and
 * averages the days per month. The before pass must run first, because CalculateAfter writes into
 * the rows that ConvertToDataTable created.
 */
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using valdetor.Engine.Standards.AccountsPayable;
using valdetor.Engine.Standards.AccountsReceivable;
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Helpers;
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculators.WhatIf
{
    /// <summary>
    /// Calculator to calculate and compare the working capital before and after paying invoices later.
    /// </summary>
    public class CalculatorWhatIfWorkingCapital : CalculatorBase, ICalculator<CalculatorWorkingCapitalWhatIfOutput>
    {
        /// <summary>
        /// Days added to every paid date in the after pass; the after average late days is also the
        /// before value plus this number.
        /// </summary>
        public int IncreaseLateDays { get; set; } = 2;

        /// <summary>
        /// Length of the window in months, counted back from the month-aligned end time.
        /// </summary>
        public int NumberOfMonth { get; set; } = 12;

        /// <summary>
        /// Column holding each invoice's late-days value; rows where it is null are skipped, and
        /// the rounded mean of the rest becomes the average late days.
        /// </summary>
        public string PaymentTimelinessAttribute { get; set; }

        public string DueDateAttribute { get; set; }

        public string InvoicePaidDateAttribute { get; set; }

        
        /// <summary>
        /// Amount column; only rows with a value above zero are counted, and the value is read as a
        /// double on every day it touches.
        /// </summary>
        public string TotalAmountValueBaseAttribute { get; set; }

        /// <summary>
        /// Sets the sign of each contribution: when false, a late day adds the amount and an early
        /// day subtracts it; when true, the signs flip. The receivables defaults set it to true.
        /// </summary>
        public bool PaidLateIsBad { get; set; }

        /// <summary>
        /// Raised only once, with 100, after both passes finish.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Returns a description of the calculation.
        /// </summary>
        /// <param name="caseView"></param>
        /// <returns></returns>
        public string ToEnglish(SuperCaseView caseView)
        {
            // Always returns null.
            return null;
        }

        /// <summary>
        /// This method will validate all filter filters against the current query and suggestion new columns that can be used.
        /// </summary>
        /// <param name="caseView">The super case view that will be filtered.</param>
        /// <returns></returns>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            // Always reports NotImplemented, whatever the case view holds.
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        /// <summary>
        /// This method is used to determine if the current filter can calculate the result based on the data
        /// in the current case view.  Normally this is used to check if the columns exist in the case view.
        /// If it returns false the UI can tell the analyst what columns need to be added to the data file for this
        /// filter / calculation to work.
        /// </summary>
        /// <param name="caseView">The case view to check to see if it can perform this calculation.</param>
        /// <returns></returns>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            // Reports every case view as valid; missing column names only show up as exceptions
            // thrown from Calculate.
            return new CalculatorResult(true);
        }

        /// <summary>
        /// This function calculates the working capital.
        /// </summary>
        /// <param name="caseView">The case table that we will calculate the result from.</param>
        /// <returns></returns>
        public CalculatorWorkingCapitalWhatIfOutput Calculate(SuperCaseView caseView)
        {
            try
            {
                var log = caseView.Log;
                // Defaults apply only when at least one name is missing, and they then overwrite
                // all four, including any that were set. A process name other than the two handled
                // leaves them unchanged, so the checks below throw.
                if (PaymentTimelinessAttribute == null || DueDateAttribute == null || InvoicePaidDateAttribute == null || TotalAmountValueBaseAttribute == null)
                {
                    if (log.ProcessName == "AccountsPayable")
                    {
                        PaymentTimelinessAttribute = AccountsPayableStandardAttributes.PaymentTimeliness.Name;
                        DueDateAttribute = AccountsPayableStandardAttributes.DueDate.Name;
                        InvoicePaidDateAttribute = AccountsPayableStandardAttributes.InvoicePaidDate.Name;
                        TotalAmountValueBaseAttribute = AccountsPayableStandardAttributes.TotalAmountValueBase.Name;
                    }

                    if (log.ProcessName == "AccountsReceivable")
                    {
                        PaymentTimelinessAttribute = AccountsReceivableStandardAttributes.PaymentTimeliness.Name;
                        DueDateAttribute = AccountsReceivableStandardAttributes.DueDate.Name;
                        InvoicePaidDateAttribute = AccountsReceivableStandardAttributes.InvoicePaidDate.Name;
                        TotalAmountValueBaseAttribute = AccountsReceivableStandardAttributes.TotalAmountValueBase.Name;
                        PaidLateIsBad = true;
                    }
                }

                if (PaymentTimelinessAttribute == null)
                {
                    throw new Exception("PaymentTimelinessAttribute is null");
                }

                if (DueDateAttribute == null)
                {
                    throw new Exception("DueDateAttribute is null");
                }

                if (InvoicePaidDateAttribute == null)
                {
                    throw new Exception("InvoicePaidDateAttributeis null");
                }

                if (TotalAmountValueBaseAttribute == null)
                {
                    throw new Exception("TotalAmountValueBaseAttribute is null");
                }

                // Column positions matter: the helpers write by index, with 0 the month, 1 before,
                // 2 the before average, 3 after and 4 the after average.
                var retVal = new CalculatorWorkingCapitalWhatIfOutput();

                var dataTable = new DataTable("WorkingCapital");
                dataTable.Columns.Add("Month", typeof(DateTime));
                dataTable.Columns.Add("WorkingCapitalBefore", typeof(double));
                dataTable.Columns.Add("AverageBefore", typeof(double));
                dataTable.Columns.Add("WorkingCapitalAfter", typeof(double));
                dataTable.Columns.Add("AverageAfter", typeof(double));
                retVal.Tables = new[] { dataTable };

                // Before pass, using the recorded paid dates; its average late days becomes the
                // baseline for the after stats.
                var byMonth = CalculateWorkingCapitalForPastMonths(caseView, out var averageLateDays);
                retVal.BeforeStats.AverageLateDays = averageLateDays;

                try
                {
                    ConvertToDataTable(byMonth, dataTable);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "CalculatorWorkingCapitalWhatIfOutput.Calculate.ConvertToDataTable - Error");
                    throw;
                }

                // Fills column 2 and BeforeStats from column 1, so it has to follow
                // ConvertToDataTable.
                try
                {
                    CalculateAverageBefore(retVal, dataTable);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "CalculatorWorkingCapitalWhatIfOutput.Calculate.CalculateAverageBefore - Error");
                    throw;
                }

                // The after pass writes into the rows added above, matching them by index.
                try
                {
                    CalculateAfter(caseView, retVal);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "CalculatorWorkingCapitalWhatIfOutput.Calculate.CalculateAfter - Error");
                    throw;
                }

                // A failing progress handler is logged but not rethrown, so the result is still
                // returned.
                try
                {
                    ProgressEvent?.Invoke(100);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, ex.Message ?? "");
                }

                return retVal;
            }
            catch (Exception e)
            {
                Log.Error(e, "CalculatorWorkingCapitalWhatIfOutput.Calculate - Error");
                throw;
            }
        }

        /// <summary>
        /// Adds one row per month in order and fills only the month and before columns; the other
        /// three stay empty until later steps set them.
        /// </summary>
        private static void ConvertToDataTable(WorkingCapitalMonth[] byMonth, DataTable dataTable)
        {
            for (var i = 0; i < byMonth.Length; i++)
            {
                var month = byMonth[i];
                var row = dataTable.NewRow();
                row[0] = month.YearMonth;
                row[1] = month.AverageWorkingCapital;
                dataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Returns one entry per calendar month in the window, holding the mean of that month's
        /// daily working capital; afterCalculation shifts every paid date by IncreaseLateDays.
        /// </summary>
        private WorkingCapitalMonth[] CalculateWorkingCapitalForPastMonths(SuperCaseView caseView, out int averageLateDays, bool afterCalculation = false)
        {
            // Events are sorted only so that the last one can fix the end of the window; with no
            // events, no months are returned and the average late days is 0.
            var events2 = caseView.GetAllEvents().OrderBy(p => p.Time);

            var lastEvent = events2.LastOrDefault();
            if (lastEvent == null)
            {
                averageLateDays = 0;
                return Array.Empty<WorkingCapitalMonth>();
            }

            var endTime = lastEvent.Time;

            // The end is capped at the company's current date, so future events cannot stretch the
            // window.
            var dateTime = caseView.Log.GetCompanyCurrentDateTime();
            if (dateTime < endTime)
            {
                endTime = dateTime;
            }
            //AP Report runs on monthly basis. We need align EndTime to the beginning day of the month
            endTime = endTime.YearMonth();
            // With NumberOfMonth 12, the start falls twelve months before the aligned end, and the
            // month that begins at endTime itself is outside the window.
            var startTime = endTime.AddMonths(-NumberOfMonth).YearMonth();

            // Keeps invoices with a timeliness value and a due date that are due or paid before
            // endTime, paid after startTime and with a positive amount; only these can touch a day in the
            // window. The same filter runs for the before and after passes, so both see the same
            // invoices.
            var cases = caseView.Rows.Select(c => new
                {
                    c,
                    dueDate = c.GetValue(DueDateAttribute),
                    paidDate = c.GetValue(InvoicePaidDateAttribute)
                })
                .Where(a => a.c.GetValue(PaymentTimelinessAttribute) is not null && a.dueDate is not null &&
                            (a.dueDate < endTime || a.paidDate < endTime) &&
                            a.paidDate > startTime &&
                            a.c.GetValue(TotalAmountValueBaseAttribute) > 0)
                .Select(a => a.c).ToArray();

            // Rounds the mean late days to the nearest whole number; for example, values 3, 4 and
            // 6 have a mean of 4.33 and give 4.
            averageLateDays = (int)Math.Round(SuperStatistics.Mean(cases.Select(p => (int)p.GetValue(PaymentTimelinessAttribute)).ToArray()));

            // One slot per day, from startTime inclusive to endTime exclusive; a twelve-month
            // window gives 365 or 366 slots, which the loop stamps with consecutive dates.
            var workingCapitals = new WorkingCapitalDay[(int)(endTime - startTime).TotalDays];
            var date = startTime;
            for (var time = 0; time < workingCapitals.Length; time++)
            {
                workingCapitals[time] = new WorkingCapitalDay() { Date = date };
                date = date.AddDays(1);
            }

            foreach (var item in cases)
            {
                AddContribution(item, workingCapitals, startTime, endTime, afterCalculation);
            }

            // Days are grouped by their month key, so each month's figure is the mean over its
            // days, not a sum.
            return workingCapitals.GroupBy(d => d.Date.YearMonth())
                .Select(grp => new WorkingCapitalMonth
                {
                    YearMonth = grp.Key,
                    AverageWorkingCapital = SuperStatistics.Mean(grp.Select(p => p.WorkingCapital).ToArray())
                }).ToArray();
        }

        /// <summary>
        /// Spreads one invoice's amount over the days between its paid date and due date, both
        /// clipped to the window, with the later bound excluded. An invoice paid on its due date
        /// adds nothing.
        /// </summary>
        private void AddContribution(SuperCaseRow item, WorkingCapitalDay[] workingCapitalDays, DateTime startTime, DateTime endTime, bool afterCalculation = false)
        {
            var dueDate = (DateTime)item.GetValue(DueDateAttribute);
            var invotiePaidDate = (DateTime)item.GetValue(InvoicePaidDateAttribute);
            if (afterCalculation)
            {
                // In the after pass, an invoice paid on time becomes IncreaseLateDays late, and an
                // early payment's window shrinks by the same number of days.
                invotiePaidDate = invotiePaidDate.AddDays(IncreaseLateDays);
            }
            if (invotiePaidDate > dueDate)
            {
                DateTime overdueFrom;
                if (dueDate > startTime)
                {
                    overdueFrom = dueDate;
                }
                else
                {
                    overdueFrom = startTime;
                }

                // Day index into the array; for example, with startTime as index 0, a due date at
                // index 10 and a paid date at index 13, the loop covers days 10, 11 and 12.
                var from = (int)(overdueFrom - startTime).TotalDays;
                DateTime overdueUntil;
                if (invotiePaidDate > endTime)
                {
                    overdueUntil = endTime;
                }
                else
                {
                    overdueUntil = invotiePaidDate;
                }

                // The minus one leaves out the paid day itself; if the due date falls after
                // endTime, from exceeds to and no day is changed.
                var to = (int)(overdueUntil - startTime).TotalDays - 1;
                for (var day = from; day <= to; day++)
                {
                    if (PaidLateIsBad)
                    {
                        var workingCapitalDay = workingCapitalDays[day];
                        workingCapitalDay.WorkingCapital -= (double)item.GetValue(TotalAmountValueBaseAttribute);
                    }
                    else
                    {
                        var workingCapitalDay = workingCapitalDays[day];
                        workingCapitalDay.WorkingCapital += (double)item.GetValue(TotalAmountValueBaseAttribute);
                    }
                }
            }
            else
            {
                // Early payment: the amount counts on each day from the paid date up to, but not
                // including, the due date, with the opposite sign to the late case.
                if (invotiePaidDate < dueDate)
                {
                    DateTime earlyFrom;
                    if (invotiePaidDate > startTime)
                    {
                        earlyFrom = invotiePaidDate;
                    }
                    else
                    {
                        earlyFrom = startTime;
                    }

                    var from = (int)(earlyFrom - startTime).TotalDays;
                    DateTime earlyUntil;
                    if (dueDate > endTime)
                    {
                        earlyUntil = endTime;
                    }
                    else
                    {
                        earlyUntil = dueDate;
                    }

                    // When the due date is clipped to endTime, the last day counted is the final
                    // slot of the array.
                    var to = (int)(earlyUntil - startTime).TotalDays - 1;
                    for (var day = from; day <= to; day++)
                    {
                        if (PaidLateIsBad)
                        {
                            var workingCapitalDay = workingCapitalDays[day];
                            workingCapitalDay.WorkingCapital += (double)item.GetValue(TotalAmountValueBaseAttribute);
                        }
                        else
                        {
                            var workingCapitalDay = workingCapitalDays[day];
                            workingCapitalDay.WorkingCapital -= (double)item.GetValue(TotalAmountValueBaseAttribute);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the mean of the monthly before figures in BeforeStats and repeats it in column 2
        /// of every row; with no rows it returns early and leaves BeforeStats unchanged.
        /// </summary>
        private static void CalculateAverageBefore(CalculatorWorkingCapitalWhatIfOutput retVal, DataTable dataTable)
        {
            try
            {
                if (dataTable.Rows.Count == 0)
                {
                    return;
                }

                double total = 0.0;
                foreach (DataRow row in dataTable.Rows)
                {
                    total += (double)row[1];
                }

                retVal.BeforeStats.AverageWorkingCapital = total / dataTable.Rows.Count;
                foreach (DataRow row in dataTable.Rows)
                {
                    row[2] = retVal.BeforeStats.AverageWorkingCapital;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CalculatorWorkingCapitalWhatIfOutput.Calculate.CalculateAverageBefore - Error");
                throw;
            }
        }

        /// <summary>
        /// Needs the table rows from the before pass and assumes the second pass returns the same
        /// months in the same order, since month i is written into row i.
        /// </summary>
        public void CalculateAfter(SuperCaseView caseView, CalculatorWorkingCapitalWhatIfOutput outputWhatIf)
        {
            // The late-days value from this pass is not used; the after figure is derived from the
            // before value instead.
            var byMonth = this.CalculateWorkingCapitalForPastMonths(caseView, out var averageLateDays, true);
            // For example, a before average of 4 late days with IncreaseLateDays 2 gives 6.
            outputWhatIf.AfterStats.AverageLateDays = outputWhatIf.BeforeStats.AverageLateDays + this.IncreaseLateDays;

            var total = 0.0;
            var table = outputWhatIf.GetFirstTable();
            for (var i = 0; i < byMonth.Length; i++)
            {
                var month = byMonth[i];
                table.Rows[i][3] = month.AverageWorkingCapital;
                total += month.AverageWorkingCapital;
            }

            // With no rows the after average is zero, like the before average.
            outputWhatIf.AfterStats.AverageWorkingCapital = table.Rows.Count == 0 ? 0 : total / table.Rows.Count;
            foreach (DataRow row in table.Rows)
            {
                row[4] = outputWhatIf.AfterStats.AverageWorkingCapital;
            }
        }

        /// <summary>
        /// Lists visible integer columns, Int32 or Int64, as the candidates for the late-days
        /// setting.
        /// </summary>
        public static SuperColumn[] GetValidPaymentTimelinessAttributes(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64) && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Lists visible DateTime columns, usable for both the due date and the paid date.
        /// </summary>
        public static SuperColumn[] GetValidDateAttributes(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.DateTime && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Lists visible Double columns as candidates for the amount.
        /// </summary>
        public static SuperColumn[] GetValidTotalAmountValueBaseAttribute(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double) && !column.Hidden).ToArray();
        }

        /// <summary>
        /// Unlike the fallback in Calculate, this overwrites all four names whenever the process
        /// matches. The payables branch leaves PaidLateIsBad as it was instead of clearing it.
        /// </summary>
        public void SetDefaultValues(SuperCaseView caseView)
        {
            if (caseView.Log.ProcessName == "AccountsPayable")
            {
                PaymentTimelinessAttribute = AccountsPayableStandardAttributes.PaymentTimeliness.Name;
                DueDateAttribute = AccountsPayableStandardAttributes.DueDate.Name;
                InvoicePaidDateAttribute = AccountsPayableStandardAttributes.InvoicePaidDate.Name;
                TotalAmountValueBaseAttribute = AccountsPayableStandardAttributes.TotalAmountValueBase.Name;
            }

            if (caseView.Log.ProcessName == "AccountsReceivable")
            {
                PaymentTimelinessAttribute = AccountsReceivableStandardAttributes.PaymentTimeliness.Name;
                DueDateAttribute = AccountsReceivableStandardAttributes.DueDate.Name;
                InvoicePaidDateAttribute = AccountsReceivableStandardAttributes.InvoicePaidDate.Name;
                TotalAmountValueBaseAttribute = AccountsReceivableStandardAttributes.TotalAmountValueBase.Name;
                PaidLateIsBad = true;
            }
        }

        /// <summary>
        /// Deserializes into a fresh instance and copies its seven settings, so keys missing from
        /// the text come back as the initializer defaults (2, 12, null, false). A null result
        /// leaves the current settings untouched.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var calculator = JsonConvert.DeserializeObject<CalculatorWhatIfWorkingCapital>(text);
            if (calculator != null)
            {
                IncreaseLateDays = calculator.IncreaseLateDays;
                NumberOfMonth = calculator.NumberOfMonth;
                PaymentTimelinessAttribute = calculator.PaymentTimelinessAttribute;
                DueDateAttribute = calculator.DueDateAttribute;
                InvoicePaidDateAttribute = calculator.InvoicePaidDateAttribute;
                TotalAmountValueBaseAttribute = calculator.TotalAmountValueBaseAttribute;
                PaidLateIsBad = calculator.PaidLateIsBad;
            }
        }

        /// <summary>
        /// The counterpart of LoadSettingsFromText; the text it returns is what that method reads
        /// back.
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
