/*
 * Counts how often each value of one column occurs across a case view and returns the counts as
 * frequency items. Calculate finds the column in the view's log and rejects Int32, Single and
 * TimeSpan columns. Case-level columns group case rows by their non-null value, ordered most
 * frequent first. Other columns gather events from every case row, group them by value and keep
 * the events' owning cases, with no ordering. Each item gets a share of a total, and items below a
 * minimum count from MinCasePercent and MinCaseCount are dropped; ColumnName must be set before
 * calling.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Calculator.AI
{
	public class FrequencyHelper
	{
		public string? ColumnName { get; set; }

		/// <summary>
		/// Fraction of the total that sets the percent-based minimum count; the default 0.001 means
		/// one in a thousand.
		/// </summary>
		public double MinCasePercent { get; set; } = 0.001;

		/// <summary>
		/// Absolute lower bound on an item's count; the larger of this and the percent-based
		/// minimum is applied.
		/// </summary>
		public double MinCaseCount { get; set; }

		public FrequencyItem[] Calculate(SuperCaseView caseView)
		{
			if (ColumnName == null)
			{
				throw new ArgumentNullException(nameof (ColumnName));
			}
			SuperColumn column = caseView.Log.GetColumn (ColumnName);
			if (column == null)
			{
				throw new ArgumentException ("Column '" + ColumnName + "' not found in log");
			}
			// Only these three numeric and duration types are rejected; every other data type
			// falls through to default.
			switch (column.DataType)
			{
				case TypeEnum.Int32:
				case TypeEnum.Single:
				case TypeEnum.TimeSpan:
					throw new ArgumentException ($"Calculator_Frequency - Not a valid column type: {column.ColumnName}, Source: {column.Source}");

				default:
					if (column.Source == SourceEnum.Case)
					{
						var stopwatch0 = Stopwatch.StartNew();

						// Rows whose value is null are left out, so they count toward neither an
						// item nor totalCount.
						var frequencyItems0 = from a in
							(from c in caseView.Rows
								select new
								{
									c,
									value = c.GetValue (ColumnName)
								}).Where (a => (a.value != null))
							group a.c by a.value into grp
							select new FrequencyItem
							{
								Value = grp.Key,
								Count = grp.Count (),
								Cases = grp.ToArray ()
							} into p
							orderby p.Count descending
							select p;

						var frequencyItems = frequencyItems0.ToArray ();
						Trace.WriteLine ($"{ColumnName} - Frequency by Query. Frequencies: {frequencyItems.Length} - {stopwatch0.ElapsedMilliseconds} ms");
						// The total is the sum of item counts, not the row count, so the percents
						// of all items add up to 1 here.
						var totalCount = frequencyItems.Sum (p => p.Count);
						foreach (var frequencyItem in frequencyItems)
						{
							frequencyItem.Percent = frequencyItem.Count / (double)totalCount;
						}

						// Rounds half up: with a total of 2500 and 0.001, 2.5 + 0.5 = 3.0 gives a
						// minimum of 3.
						var min0 = (int)(0.5 + totalCount * MinCasePercent);
						var minCount = Math.Max (MinCaseCount, min0);

						// Filtering comes after Percent is set, so kept items keep their share of
						// all values rather than of the survivors.
						return frequencyItems.Where (row => row.Count >= minCount).ToArray ();
					}
					else
					{
						var stopwatch = Stopwatch.StartNew();

						// Events come from GetFirstEventOfEachValue on every case row; null events
						// are dropped and the rest are grouped by their value in this column.
						var frequencyItems00 = from a in
							(from e in caseView.Rows.SelectMany (p => p.GetFirstEventOfEachValue (ColumnName, true))
								select new
								{
									e,
									value = e.GetValue (ColumnName)
								}).Where (a => (a.e != null))
							group a.e by a.value into grp
							select new FrequencyItem
							{
									Value = grp.Key,
									Count = grp.Count (),
									Cases = grp.Select (p => p.Case).Where (c => c != null).ToArray ()
								};
						var events = frequencyItems00.ToArray ();
						Trace.WriteLine ($"{column.ColumnName} - Get caseArray for {events.Length} event frequencies. {stopwatch.ElapsedMilliseconds} ms");

						// Unlike the case path, the denominator is the number of case rows in the
						// view, so the percents need not add up to 1.
						var totalCount = caseView.Rows.Count;
						foreach (var frequencyItem in events)
						{
							frequencyItem.Percent = frequencyItem.Count / (double) totalCount;
						}

						var min0 = (int)(0.5 + totalCount * MinCasePercent);
						var minCount = Math.Max (MinCaseCount, min0);
						// This path applies no ordering; items keep grouping order.
						return events.Where (row => row.Count >= minCount).ToArray ();
					}
			}
		}
	}
}
