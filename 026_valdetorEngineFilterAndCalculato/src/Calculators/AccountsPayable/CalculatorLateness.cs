/*
 * Computes accounts-payable lateness figures over a case view: how many invoices were paid and
 * paid late, lateness in days with summary statistics and a histogram, late versus due counts per
 * period, and late counts or amounts per vendor and currency. Calculate first resolves the
 * attribute names into fields and then builds deferred LINQ queries over the case rows. It passes
 * those queries to private helpers that each return a DataTable, and packs the tables and filtered
 * case views into a CalculatorLatenessOutput. The period used for the over-time table comes from
 * OverTimePeriod, which SelectDefaultPeriod can choose and the settings methods save and restore.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards.AccountsPayable;
using Newtonsoft.Json;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using SuperStatistics = valdetor.Engine.SuperMath.SuperStatistics;

namespace valdetor.Engine.FilterAndCalculator.Calculators.AccountsPayable
{
	public class CalculatorLateness : Calculator.CalculatorBase, ICalculator<CalculatorLatenessOutput>
	{
		/// <summary>
		/// Attribute names used to read row values. They are set only in Calculate, and only when
		/// the process name is "AccountsPayable"; otherwise they keep earlier values (null on a new
		/// instance). Every helper reads them, so Calculate must assign them before calling any
		/// helper.
		/// </summary>
		string _totalAmountValue;
		string _invoicePaidDate;
		string _paymentTimeliness;
		string _dueDate;
		string _vendor;
		string _currency;

		/// <summary>
		/// Chooses the grouping in CalculateLatePaymentsOverTime; a value that no switch case
		/// handles leaves that table without rows.
		/// </summary>
		public DatePeriodEnum OverTimePeriod { get; set; }

		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Returns early with an error when the view or its log is missing. Otherwise it lets the
		/// result check for the vendor-invoice and pay-invoice activities.
		/// </summary>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			var result = new CalculatorResult(true);

			if (caseView == null)
				return result.AddErrorMessage("caseView is null");

			if (caseView.CaseTable.Log == null)
				return result.AddErrorMessage("Log is null");

			result.CheckForActivity(caseView, AccountsPayableStandardActivities.VendorInvoice.Name);
			result.CheckForActivity(caseView, AccountsPayableStandardActivities.PayInvoice.Name);

			return result;
		}

		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		public CalculatorLatenessOutput Calculate(SuperCaseView caseView)
		{
			// The comparison is ordinal and case-sensitive.
			if (caseView.Log.ProcessName == "AccountsPayable")
			{
				_totalAmountValue = AccountsPayableStandardAttributes.TotalAmountValue.Name;
				_invoicePaidDate = AccountsPayableStandardAttributes.InvoicePaidDate.Name;
				_paymentTimeliness = AccountsPayableStandardAttributes.PaymentTimeliness.Name;
				_dueDate = AccountsPayableStandardAttributes.DueDate.Name;
				_vendor = AccountsPayableStandardAttributes.Vendor.Name;
				_currency = AccountsPayableStandardAttributes.Currency.Name;
			}

			// Reference date used to decide whether an unpaid invoice is already overdue.
			var curTime = caseView.Log.GetCompanyCurrentDate();

			var all = new DataTable();
			all.Columns.Add("Name", typeof(string));
			all.Columns.Add("Value", typeof(object));

			var cases = caseView.Rows;
			var count = cases.Count;

			// These queries are deferred, so each Count, Except or enumeration below runs them
			// over the rows again. A row counts as unpaid when its paid-date value is not a
			// DateTime, because the "as DateTime?" cast yields null for both null and non-date
			// values.
			var unpaidQuery = cases
				.Select(c => new { c, invoicePaidDate = c.GetValue(_invoicePaidDate) as DateTime? })
				.Where(p => p.invoicePaidDate == null)
				.Select(p => p.c);

			// Rows whose due date is a real DateTime. This set is the denominator for each period,
			// and rows outside it form RemovedCaseView.
			var allInvoicesWithDueDates = cases
				.Select(c => new { c, dueDate = c.GetValue(_dueDate) as DateTime? })
				.Where(a => a.dueDate.HasValue)
				.Select(a => a.c);

			var withDueDateQuery = cases
				.Select(c => new { c, paymentTimeliness = c.GetValue(_paymentTimeliness) })
				.Where(a => (a.paymentTimeliness != null) && (a.paymentTimeliness > 0))
				.Select(a => a.c);


			// Unlike unpaidQuery, this tests the paid-date value for null directly. It keeps rows
			// whose due date is strictly earlier than curTime.
			var overdueUnpaidQuery = cases
				.Where(c => c.GetValue(_invoicePaidDate) == null)
				.Select(c => new { c, dueDate = c.GetValue(_dueDate) as DateTime? })
				.Where(a => a.dueDate.HasValue && (curTime > a.dueDate.Value))
				.Select(a => a.c);


			// Numerator for the per-period table: invoices paid late plus invoices that are unpaid
			// and past due.
			var paidLateOverTimeQuery = withDueDateQuery.Concat(overdueUnpaidQuery);

			var paidLateView = new SuperCaseView(caseView.CaseTable, withDueDateQuery);
			// Row with the highest timeliness value, or null when the view has no rows.
			var latestPaymentCase = caseView.Rows.OrderByDescending(p => p.GetValue(_paymentTimeliness)).FirstOrDefault();

			// The unboxing cast requires timeliness stored as a double. For example, 2.5 becomes a
			// TimeSpan of 2 days 12 hours.
			var durations = withDueDateQuery.Select(p => TimeSpan.FromDays((double)p.GetValue(_paymentTimeliness))).ToArray();

			// Paid count is the total minus the unpaid count; for example, 10 rows with 3 unpaid
			// gives 7.
			AddRow(all, "Paid invoices", count - unpaidQuery.Count());

			AddRow(all, "Invoices paid late", withDueDateQuery.Count());
			AddRow(all, "Average lateness", SuperStatistics.Mean(durations));
			AddRow(all, "Latest payment", SuperStatistics.Max(durations));


			// Mean invoice amount of the late rows, skipping rows with no amount.
			var latePayment = CalculateLatePayment(withDueDateQuery);

			var lateStats = CalculateLateStats(durations);
			var histogramTable = CalculateHistogram(durations);
			var paidLateCount = paidLateOverTimeQuery.Count();
			var invoicesDueCount = allInvoicesWithDueDates.Count();
			var overTimeTable = CalculateLatePaymentsOverTime(paidLateOverTimeQuery, allInvoicesWithDueDates);
			var vendorTable = CalculateLatePaymentsByVendor(withDueDateQuery);
			var currencyTable = CalculateLatePaymentsByCurrency(withDueDateQuery);

			// Table order: summary, histogram, lateness statistics, over time, by vendor, by
			// currency.
			var result = new CalculatorLatenessOutput()
			{
				OperatorName = "CalulcatorLateness",
				Tables = new[] { all, histogramTable, lateStats, overTimeTable, vendorTable, currencyTable },
				RemovedCaseView = new SuperCaseView(caseView.CaseTable, caseView.Rows.Except(allInvoicesWithDueDates)),
				PaidInvoicesCaseView = new SuperCaseView(caseView.CaseTable, cases.Except(unpaidQuery)),
				PaidLateCaseView = paidLateView,
				LatestPaymentCaseRow = latestPaymentCase
			};

			// An exception from a subscriber is logged rather than thrown, so the computed result
			// is still returned.
			if (ProgressEvent != null)
			{
				try
				{
					ProgressEvent(100);
				}
				catch (Exception exc)
				{
					Log.Error(exc, exc.Message ?? "");
				}
			}

			return result;
		}

		/// <summary>
		/// All four statistics are in days, taken from each duration's TotalDays.
		/// </summary>
		private static DataTable CalculateLateStats(TimeSpan[] durations)
		{
			var result = new DataTable("LateStats")
			{
				Columns =
				{
					{"Name", typeof (string)},
					{"Value", typeof (double)}
				}
			};

			var data = durations.Select(p => p.TotalDays).ToArray();

			AddRow(result, "Average", SuperStatistics.Mean(data));
			AddRow(result, "Median", SuperStatistics.Median(data));
			AddRow(result, "Maximum", SuperStatistics.Max(data));
			AddRow(result, "Standard Deviation", SuperStatistics.StandardDeviation(data));

			return result;
		}

		/// <summary>
		/// Bins are upper bounds: 5 to 60 in steps of 5, 70 to 120 in steps of 10, then 180, 240,
		/// 365 and 730. The first row counts durations up to 5 days, each middle row counts values
		/// above the previous bound up to its own, and the last row counts values above 730. For
		/// example, 7.5 days falls in bin 10 because 5 &lt; 7.5 &lt;= 10.
		/// </summary>
		private static DataTable CalculateHistogram(TimeSpan[] durations)
		{
			var result = new DataTable("Histogram");
			result.Columns.Add("Bin", typeof(int));
			result.Columns.Add("Count", typeof(int));

			for (var i = 5; i <= 60; i += 5)
				AddRow(result, i, 0);

			for (var i = 70; i <= 120; i += 10)
				AddRow(result, i, 0);

			AddRow(result, 180, 0);
			AddRow(result, 240, 0);
			AddRow(result, 365, 0);
			AddRow(result, 730, 0);

			// The final row, labelled 0, is the open-ended row for durations above 730 days. It
			// must come last because the loop treats the last row that way.
			AddRow(result, 0, 0);

			for (var i = 0; i < result.Rows.Count; i++)
			{
				var row = result.Rows[i];
				if (i == 0)
				{
					row[1] = durations.Where(p => p.TotalDays <= (int)row[0]).Count();
				}
				else if (i == result.Rows.Count - 1)
				{
					var prevRow = result.Rows[i - 1];
					row[1] = durations.Where(p => p.TotalDays > (int)prevRow[0]).Count();
				}
				else
				{
					var prevRow = result.Rows[i - 1];
					row[1] = durations.Where(p => (p.TotalDays > (int)prevRow[0]) && (p.TotalDays <= (int)row[0])).Count();
				}
			}


			return result;
		}

		/// <summary>
		/// Calculate passes paidLateOverTimeQuery as unpaidQuery. Every row passed in needs a
		/// DateTime due date, because the unboxing casts below throw otherwise.
		/// </summary>
		private DataTable CalculateLatePaymentsOverTime(IEnumerable<SuperCaseRow> unpaidQuery, IEnumerable<SuperCaseRow> allInvoicesWithDueDates)
		{
			var result = new DataTable("PaymentsOverTime");
			result.Columns.Add("PeriodName", typeof(string));
			result.Columns.Add("PeriodDate", typeof(DateTime));
			result.Columns.Add("Invoices due", typeof(int));
			result.Columns.Add("Paid late", typeof(int));
			result.Columns.Add("Percent", typeof(double));

			var unpaidDates = unpaidQuery.Select(c => (DateTime)c.GetValue(_dueDate));
			var allInvoiceDates = allInvoicesWithDueDates.Select(c => (DateTime)c.GetValue(_dueDate));

			// Each case groups both date sets by the same key and walks the due-date groups in
			// ascending order. For each group it looks up the late count with the matching key (0
			// when there is none) and sets percent to late divided by due; for example, 2 late of
			// 8 due gives 0.25. Only periods that have due invoices produce rows.
			switch (OverTimePeriod)
			{
				case DatePeriodEnum.PeriodDay:
					{
						var unpaidDayGroups = unpaidDates.GroupBy(d => new { Date = d.Date }).Select(grp => new { grp.Key.Date, Count = grp.Count() }).ToArray();
						var allInvoiceDayGroups = allInvoiceDates.GroupBy(d => new { Date = d.Date }).Select(grp => new { grp.Key.Date, Count = grp.Count() }).OrderBy(p => p.Date).ToArray();

						for (var i = 0; i < allInvoiceDayGroups.Length; i++)
						{
							var day = allInvoiceDayGroups[i];

							var dayCount = 0;
							// Group keys are distinct, so at most one match exists; LastOrDefault
							// returns null when there is none.
							var lastCount = unpaidDayGroups.Where(p => p.Date == day.Date).LastOrDefault();
							if (lastCount != null)
								dayCount = lastCount.Count;

							double percent = 0;
							if (day.Count > 0)
								percent = (double)dayCount / (double)day.Count;
							// The label is year-month-day, with the month and day padded to two
							// digits.
							AddOverTimeRow(result, $"{day.Date.Year}-{day.Date.Month:00}-{day.Date.Day:00}", day.Date, day.Count, dayCount, percent);
						}
					}
					break;

				case DatePeriodEnum.PeriodWeek:
					{
						// The key pairs the date's calendar year with the week value from
						// WeekNumber, and the row date comes from GetWeekStartDate for that pair.
						var paidWeekGroups = unpaidDates.GroupBy(d => new { d.Year, Week = d.WeekNumber() }).Select(grp => new { grp.Key.Year, grp.Key.Week, Count = grp.Count() }).ToArray();
						var allInvoiceWeekGroups = allInvoiceDates.GroupBy(d => new { d.Year, Week = d.WeekNumber() }).Select(grp => new { grp.Key.Year, grp.Key.Week, Count = grp.Count() }).OrderBy(p => p.Year).ThenBy(p => p.Week).ToArray();

						for (var i = 0; i < allInvoiceWeekGroups.Length; i++)
						{
							var week = allInvoiceWeekGroups[i];

							var weekCount = 0;
							var lastCount = paidWeekGroups.Where(p => (p.Year == week.Year) && (p.Week == week.Week)).LastOrDefault();
							if (lastCount != null)
								weekCount = lastCount.Count;

							double percent = 0;
							if (week.Count > 0)
								percent = (double)weekCount / (double)week.Count;
							AddOverTimeRow(result, $"{week.Year}-{week.Week:00}", week.Year.GetWeekStartDate(week.Week),
								week.Count,
								weekCount,
								percent);
						}
					}
					break;

				case DatePeriodEnum.PeriodMonth:
					{
						var paidMonthGroups = unpaidDates.GroupBy(d => new { d.Year, d.Month }).Select(grp => new { grp.Key.Year, grp.Key.Month, Count = grp.Count() })
							.ToArray();

						var allInvoiceMonthGroups = allInvoiceDates.GroupBy(d => new { d.Year, d.Month }).Select(grp => new { grp.Key.Year, grp.Key.Month, Count = grp.Count() })
							.OrderBy(p => p.Year).ThenBy(p => p.Month).ToArray();

						for (var i = 0; i < allInvoiceMonthGroups.Length; i++)
						{
							var item = allInvoiceMonthGroups[i];

							var count = 0;
							var lastCount = paidMonthGroups.Where(p => (p.Year == item.Year) && (p.Month == item.Month)).LastOrDefault();
							if (lastCount != null)
								count = lastCount.Count;

							double percent = 0;
							if (item.Count > 0)
								percent = (double)count / (double)item.Count;
							AddOverTimeRow(result, $"{item.Year}-{item.Month:00}", new DateTime(item.Year, item.Month, 1), item.Count,
								count, percent);
						}
					}
					break;

				case DatePeriodEnum.PeriodQuarter:
					{
						var paidQuarterGroups = unpaidDates.GroupBy(d => new { d.Year, Quarter = d.GetQuarter() }).Select(grp => new { grp.Key.Year, grp.Key.Quarter, Count = grp.Count() })
							.ToArray();

						var allInvoiceQuarterGroups = allInvoiceDates.GroupBy(d => new { d.Year, Quarter = d.GetQuarter() }).Select(grp => new { grp.Key.Year, grp.Key.Quarter, Count = grp.Count() })
							.OrderBy(p => p.Year).ThenBy(p => p.Quarter).ToArray();

						for (var i = 0; i < allInvoiceQuarterGroups.Length; i++)
						{
							var item = allInvoiceQuarterGroups[i];

							var count = 0;
							var lastCount = paidQuarterGroups.Where(p => (p.Year == item.Year) && (p.Quarter == item.Quarter)).LastOrDefault();
							if (lastCount != null)
								count = lastCount.Count;

							double percent = 0;
							if (item.Count > 0)
								percent = (double)count / (double)item.Count;
							// The first month of quarter q is 3q-2, so q=2 gives April and q=4
							// gives October.
							AddOverTimeRow(result, $"{item.Year}-{item.Quarter:00}", new DateTime(item.Year, ((3 * item.Quarter) - 2), 1), item.Count,
								count, percent);
						}
					}
					break;

				case DatePeriodEnum.PeriodYear:
					{
						var paidYearGroups = unpaidDates.GroupBy(d => new { d.Year }).Select(grp => new { grp.Key.Year, Count = grp.Count() });
						var paidYearGroupsArray = paidYearGroups.ToArray();

						var allInvoiceYearGroups = allInvoiceDates.GroupBy(d => new { d.Year }).Select(grp => new { grp.Key.Year, Count = grp.Count() })
							.OrderBy(p => p.Year).ToArray();

						for (var i = 0; i < allInvoiceYearGroups.Length; i++)
						{
							var item = allInvoiceYearGroups[i];

							var count = 0;
							var lastCount = paidYearGroupsArray.Where(p => (p.Year == item.Year)).LastOrDefault();
							if (lastCount != null)
								count = lastCount.Count;

							double percent = 0;
							if (item.Count > 0)
								percent = (double)count / (double)item.Count;
							AddOverTimeRow(result, $"{item.Year}", new DateTime(item.Year, 1, 1), item.Count,
								count, percent);
						}
					}
					break;
			}

			// Trims sparse periods at both ends of the table.
			CleanupTable(result);

			return result;
		}

		/// <summary>
		/// Reads column 2 (invoices due) and sets the cutoff to the larger of mean-3·std and
		/// mean/20. It drops leading rows below the cutoff until the first row that is not, then
		/// does the same from the end; low rows in the middle stay. For example, counts 1, 40, 50,
		/// 2 have a mean of 23.25, so the cutoff is about 1.16 (mean-3·std is negative here). The
		/// first row is removed and the last is kept.
		/// </summary>
		private static void CleanupTable(DataTable table)
		{
			var removeRow = new List<DataRow>();

			var q = table.AsEnumerable().Select(p => p.Field<int>(2)).ToArray();
			var mean = q.Mean();
			var std = q.StandardDeviation(mean);

			var cutOff = Math.Max(mean - 3 * std, mean / 20.0);

			for (var i = 0; i < table.Rows.Count; i++)
			{
				var row = table.Rows[i];
				if ((int)row[2] < cutOff)
					removeRow.Add(row);
				else
					break;
			}

			// When every row is below the cutoff, both scans collect the whole table, so removeRow
			// holds each row twice. The catch absorbs the failure from removing a row a second
			// time.
			for (var i = table.Rows.Count - 1; i >= 0; i--)
			{
				var row = table.Rows[i];
				if ((int)row[2] < cutOff)
					removeRow.Add(row);
				else
					break;
			}

			foreach (var p in removeRow)
			{
				try
				{
					table.Rows.Remove(p);
				}
				catch
				{
					// ignored
				}
			}
		}

		/// <summary>
		/// Values are written by position and must follow the five-column order set in
		/// CalculateLatePaymentsOverTime.
		/// </summary>
		private static void AddOverTimeRow(DataTable table, string text, DateTime date, int totalCount, int lateCount, double percent)
		{
			var newRow = table.NewRow();
			newRow[0] = text;
			newRow[1] = date;
			newRow[2] = totalCount;
			newRow[3] = lateCount;
			newRow[4] = percent;
			table.Rows.Add(newRow);
		}

		/// <summary>
		/// Groups late rows by vendor value; formatting with "{0}" turns a null vendor into an
		/// empty string. Percentage is each vendor's share of late rows, so 3 of 12 gives 0.25.
		/// Groups are ordered by descending count, and the query runs again for both the Sum and
		/// the loop.
		/// </summary>
		private DataTable CalculateLatePaymentsByVendor(IEnumerable<SuperCaseRow> paidLateQuery)
		{
			var result = new DataTable("PaymentsByVendor");
			result.Columns.Add("Vendor", typeof(string));
			result.Columns.Add("Count", typeof(int));
			result.Columns.Add("Percentage", typeof(double));


			var latePaymentByVendorQuery = paidLateQuery.GroupBy(row => row.GetValue(_vendor))
				.Select(latePaymentsGroupedByVendor => new { Vendor = string.Format("{0}", latePaymentsGroupedByVendor.Key), Count = latePaymentsGroupedByVendor.Count() })
				.OrderByDescending(groupedByCount => groupedByCount.Count);


			var totalCount = latePaymentByVendorQuery.Sum(p => p.Count);
			foreach (var item in latePaymentByVendorQuery)
			{
				var newRow = result.NewRow();
				newRow[0] = item.Vendor;
				newRow[1] = item.Count;
				// When totalCount is 0 the Percentage cell is left as DBNull.
				if (totalCount > 0)
					newRow[2] = (double)item.Count / (double)totalCount;
				result.Rows.Add(newRow);
			}

			return result;
		}

		/// <summary>
		/// Groups late rows by currency, sorted by key, and sums the amount values that are not
		/// null. The cast requires each amount to be stored as a double.
		/// </summary>
		private DataTable CalculateLatePaymentsByCurrency(IEnumerable<SuperCaseRow> paidLateQuery)
		{
			var result = new DataTable("PaymentsByCurrency");
			result.Columns.Add("Currency", typeof(string));
			result.Columns.Add("Total value", typeof(double));


			var latePaymentByCurrencyQuery = paidLateQuery.GroupBy(row => row.GetValue(_currency))
				.OrderBy(latePaymentsGroupedByCurrency => latePaymentsGroupedByCurrency.Key)
				.Select(latePaymentsGroupedByCurrency => new
				{
					Currency = string.Format("{0}", latePaymentsGroupedByCurrency.Key),
					Sum = latePaymentsGroupedByCurrency.Where(c => (c.GetValue(_totalAmountValue) != null)).Select(c => (double)(c.GetValue(_totalAmountValue))).Sum()
				});

			foreach (var item in latePaymentByCurrencyQuery)
			{
				var newRow = result.NewRow();
				newRow[0] = item.Currency;
				newRow[1] = item.Sum;
				result.Rows.Add(newRow);
			}

			return result;
		}

		private double CalculateLatePayment(IEnumerable<SuperCaseRow> paidLateQuery)
		{
			var amounts = paidLateQuery.Where(c => c.GetValue(_totalAmountValue) != null).Select(c => (double)(c.GetValue(_totalAmountValue))).ToArray();

			var average = amounts.Mean();
			return average;
		}

		/// <summary>
		/// This overload fills Name/Value tables; the int overload below fills the histogram's
		/// Bin/Count rows.
		/// </summary>
		private static void AddRow(DataTable table, string name, object value)
		{
			var newRow = table.NewRow();
			newRow[0] = name;
			newRow[1] = value;
			table.Rows.Add(newRow);
		}

		private static void AddRow(DataTable table, int bin, int count)
		{
			var newRow = table.NewRow();
			newRow[0] = bin;
			newRow[1] = count;
			table.Rows.Add(newRow);
		}

		/// <summary>
		/// Serializes the whole instance, but LoadSettingsFromText restores only OverTimePeriod.
		/// </summary>
		public string SaveSettingsToString()
		{
			return ValdetorJson.SerializeObject(this);
		}

		public void LoadSettingsFromText(string text)
		{
			var result = JsonConvert.DeserializeObject<CalculatorLateness>(text);
			if (result != null)
			{
				OverTimePeriod = result.OverTimePeriod;
			}
		}

		public const string LateDurationPropertyName = "LateDuration";
		public const string DueDatePropertyName = "DueDate";
		public const string PaidDatePropertyName = "PaidDate";

		/// <summary>
		/// Aims for about 20 periods over the span from the earliest to the latest event. Each
		/// level replaces the current choice when its distance from 20 beats the previous level's
		/// distance. For example, 600 days gives weeks at 85.7 (beats days at 580), months at
		/// exactly 20 (distance 0), quarters at 6.6 (distance 13.4, not below 0) and years at 1.6
		/// (distance 18.4, not below 13.4), so the result is month.
		/// </summary>
		public static DatePeriodEnum SelectDefaultPeriod(SuperCaseView caseView)
		{
			var targetDays = 20;

			var orderedCase = caseView.GetAllEvents().OrderBy(p => p.Time);
			// First throws InvalidOperationException when the view has no events.
			var startTime = orderedCase.First().Time;
			var duration = orderedCase.Last().Time - startTime;


			var difference = Math.Abs(duration.TotalDays - targetDays);

			var result = DatePeriodEnum.PeriodDay;

			var weeks = duration.TotalDays / (double)7;
			var weekDifference = Math.Abs(weeks - targetDays);
			if (weekDifference < difference)
			{
				result = DatePeriodEnum.PeriodWeek;
			}

			var months = duration.TotalDays / (double)30;
			var monthDifference = Math.Abs(months - targetDays);
			if (monthDifference < weekDifference)
			{
				result = DatePeriodEnum.PeriodMonth;
			}

			var quarters = duration.TotalDays / 91.25;
			var quarterDifference = Math.Abs(quarters - targetDays);
			if (quarterDifference < monthDifference)
			{
				result = DatePeriodEnum.PeriodQuarter;
			}

			var year = duration.TotalDays / 365;
			var yearDifference = Math.Abs(year - targetDays);
			if (yearDifference < quarterDifference)
			{
				result = DatePeriodEnum.PeriodYear;
			}

			return result;
		}
	}
}
