using System;
using System.Data;
using System.Diagnostics;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Process
{
	/// <summary>
	/// This calculator creates the @DirectlyFollows and @EventuallyFollows graphs. These two
	/// graphs are the basis for much of the traditional process mining analysis.
	/// </summary>
	public class CalculatorFollowsGraphs : CalculatorBase, ICalculator<FollowsGraphsOutput>
	{
		/// <summary>
		/// Event for progress updates during calculation (multi-threading support)
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// Executes the calculation to generate directly and eventually follows graphs
		/// </summary>
		/// <param name="caseView">The case view to analyze for follows relationships</param>
		/// <returns>Output containing the generated graph tables and statistics</returns>
		public FollowsGraphsOutput Calculate(SuperCaseView caseView)
		{
			// The total stopwatch times the pair counting first, then is restarted to time the
			// table filling separately.
			Stopwatch totalStopwatch = Stopwatch.StartNew();
			FollowsGraphsOutput result = new FollowsGraphsOutput();
			result.DirectlyFollowsList = new SuperPairFollowList();
			result.EventuallyFollowsList = new SuperPairFollowList();

			Stopwatch miniStopwatch = Stopwatch.StartNew();
			int caseCounter = 0;
			long calculationCounter = 0;

			// The work is quadratic in case length: a case with n events adds n-1 directly-follows
			// pairs and n(n-1)/2 eventually-follows pairs.
			foreach (var oneCaseRow in caseView.Rows)
			{
				// The bound is Length - 1, so a case with zero or one event adds no pairs.
				for (int i = 0; i < oneCaseRow.EndTimeOrderedEvents.Length - 1; i++)
				{
					var event1 = oneCaseRow.EndTimeOrderedEvents[i];
					var event2 = oneCaseRow.EndTimeOrderedEvents[i + 1];

					result.DirectlyFollowsList.AddEvents(event1, event2);
					calculationCounter++;
					// j starts at i + 1, so every eventually-follows pair also includes the
					// directly-follows pair; for events A, B, C the pairs are A-B, A-C and B-C.
					for (int j = i + 1; j < oneCaseRow.EndTimeOrderedEvents.Length; j++)
					{
						var event3 = oneCaseRow.EndTimeOrderedEvents[j];

						// Pairs only run forward in end-time order, never from an event back to
						// itself or to an earlier event.
						result.EventuallyFollowsList.AddEvents(event1, event3);
						calculationCounter++;
					}
				}
				// Progress is logged every 10,000 cases, and the mini stopwatch times only the
				// latest batch.
				caseCounter++;
						if (caseCounter % 10000 == 0)
						{
							Log.Debug($"{nameof(CalculatorFollowsGraphs)} - Case {caseCounter} of {caseView.Rows.Count}. Calculations: {calculationCounter} - {miniStopwatch.ElapsedMilliseconds} ms");
							miniStopwatch.Restart();
						}
			}

			// This reading covers only the pair loop; the value is taken before the restart below.
			var calculationInMs = totalStopwatch.ElapsedMilliseconds;
			totalStopwatch.Restart();

			var directlyFollowsTable = CreateAndFillDataTable("DirectlyFollows", result.DirectlyFollowsList);
			var eventuallyFollowsTable = CreateAndFillDataTable("EventuallyFollows", result.EventuallyFollowsList);
			var directlyFollowsIndeterminateTable = CreateAndFillIndeterminateDataTable("DirectlyFollows-Indeterminate", result.DirectlyFollowsList);
			var eventuallyFollowsIndeterminateTable = CreateAndFillIndeterminateDataTable("EventuallyFollows-Indeterminate", result.EventuallyFollowsList);
			// The fill time is read here, so it leaves out building the stats table itself.
			var statsTable = CreateStatsTable(calculationInMs, totalStopwatch.ElapsedMilliseconds, calculationCounter);

			// Callers depend on this table order: directly, eventually, the two indeterminate
			// tables, then stats.
			result.Tables = new DataTable[] { directlyFollowsTable, eventuallyFollowsTable, directlyFollowsIndeterminateTable, eventuallyFollowsIndeterminateTable, statsTable };

			this.ProgressEvent?.Invoke(100);
			return result;
		}

		private static DataTable CreateAndFillDataTable(string tableName, SuperPairFollowList followsList)
		{
			var dataTable = CreateDataTable(tableName);
			var followPairs = followsList.GetFollowPairs();

			foreach (var pair in followPairs)
			{
				DataRow row = dataTable.NewRow();
				// Key, Activity1 and Activity2 are taken straight from the pair list, so any
				// grouping of pairs is done inside that list.
				row["Key"] = pair.Key;
				row["Activity1"] = pair.Activity1;
				row["Activity2"] = pair.Activity2;
				row["Count"] = pair.EdgeCount;
				row["MeanDuration"] = pair.GetDurationValue(StatisticsCalculationType.MeanValue);
				row["MedianDuration"] = pair.GetDurationValue(StatisticsCalculationType.MedianValue);
				// Uses the sample-corrected standard deviation, which divides by n-1.
				row["StdevDuration"] = pair.GetDurationValue(StatisticsCalculationType.SampleCorrectedStandardDeviation);
				row["MinDuration"] = pair.GetDurationValue(StatisticsCalculationType.MinValue);
				row["MaxDuration"] = pair.GetDurationValue(StatisticsCalculationType.MaxValue);
				dataTable.Rows.Add(row);
			}

			return dataTable;
		}

		private DataTable CreateAndFillIndeterminateDataTable(string tableName, SuperPairFollowList followsList)
		{
			var dataTable = CreateIndeterminateDataTable(tableName);
			// Indeterminate pairs hold counts only and carry no duration statistics, so their
			// table has no duration columns.
			var followPairs = followsList.GetIndeterminatePairs();

			foreach (var pair in followPairs)
			{
				DataRow row = dataTable.NewRow();
				row["Key"] = pair.Key;
				row["Activity1"] = pair.Activity1;
				row["Activity2"] = pair.Activity2;
				row["Count"] = pair.PairCount;
				dataTable.Rows.Add(row);
			}

			return dataTable;
		}

		private DataTable CreateStatsTable(long calculationInMs, long fillTablesTimeInMs, long calculationCounter)
		{
			var table = new DataTable("Stats");
			table.Columns.Add(new DataColumn() { ColumnName = "CalculationTime", DataType = typeof(long), Caption = "CalculationTime (ms)" });
			table.Columns.Add(new DataColumn() { ColumnName = "FillTablesTime", DataType = typeof(long), Caption = "FillTablesTime (ms)" });
			table.Columns.Add(new DataColumn() { ColumnName = "Calculations", DataType = typeof(long), Caption = "Calculations" });

			DataRow row = table.NewRow();
			row["CalculationTime"] = calculationInMs;
			row["FillTablesTime"] = fillTablesTimeInMs;
			row["Calculations"] = calculationCounter;
			table.Rows.Add(row);

			return table;
		}

		private static DataTable CreateDataTable(string tableName)
		{
			var table = new DataTable(tableName);
			table.Columns.Add(new DataColumn() { ColumnName = "Key", DataType = typeof(string), Caption = "Key" });
			table.Columns.Add(new DataColumn() { ColumnName = "Activity1", DataType = typeof(string), Caption = "Activity1" });
			table.Columns.Add(new DataColumn() { ColumnName = "Activity2", DataType = typeof(string), Caption = "Activity2" });
			table.Columns.Add(new DataColumn() { ColumnName = "Count", DataType = typeof(int), Caption = "Count" });
			table.Columns.Add(new DataColumn() { ColumnName = "MeanDuration", DataType = typeof(TimeSpan), Caption = "MeanDuration" });
			table.Columns.Add(new DataColumn() { ColumnName = "MedianDuration", DataType = typeof(TimeSpan), Caption = "MedianDuration" });
			table.Columns.Add(new DataColumn() { ColumnName = "StdevDuration", DataType = typeof(TimeSpan), Caption = "StdevDuration" });
			table.Columns.Add(new DataColumn() { ColumnName = "MinDuration", DataType = typeof(TimeSpan), Caption = "MinDuration" });
			table.Columns.Add(new DataColumn() { ColumnName = "MaxDuration", DataType = typeof(TimeSpan), Caption = "MaxDuration" });
			return table;
		}

		private static DataTable CreateIndeterminateDataTable(string tableName)
		{
			var table = new DataTable(tableName);
			table.Columns.Add(new DataColumn() { ColumnName = "Key", DataType = typeof(string), Caption = "Key" });
			table.Columns.Add(new DataColumn() { ColumnName = "Activity1", DataType = typeof(string), Caption = "Activity1" });
			table.Columns.Add(new DataColumn() { ColumnName = "Activity2", DataType = typeof(string), Caption = "Activity2" });
			table.Columns.Add(new DataColumn() { ColumnName = "Count", DataType = typeof(int), Caption = "Count" });

			return table;
		}

		/// <summary>
		/// Validates whether the calculator can run on the provided case view.
		/// This calculator performs no validation and always returns success.
		/// </summary>
		/// <param name="caseView">The case view to validate</param>
		/// <returns>A successful calculator result</returns>
		public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
		{
			return new CalculatorResult(true);
		}

		/// <summary>
		/// Loads calculator settings from text. This calculator has no configurable settings.
		/// </summary>
		/// <param name="text">The text to load settings from (unused)</param>
		public void LoadSettingsFromText(string text)
		{
		}

		/// <summary>
		/// Saves calculator settings to a string. This calculator has no configurable settings.
		/// </summary>
		/// <returns>An empty string as there are no settings to save</returns>
		public string SaveSettingsToString()
		{
			return "";
		}

		/// <summary>
		/// Converts the calculator settings into an English statement.
		/// </summary>
		/// <param name="caseView">The case view</param>
		/// <returns>Null as this calculator has no settings to describe</returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			return null;
		}

		/// <summary>
		/// Validates calculator settings against a case view and suggests improvements.
		/// This calculator performs no validation and always returns success.
		/// </summary>
		/// <param name="caseView">The case view</param>
		/// <returns>A successful validation result</returns>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success);
		}
	}
}
