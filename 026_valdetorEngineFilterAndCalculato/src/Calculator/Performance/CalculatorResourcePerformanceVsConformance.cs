using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Performance
{
	/// <summary>
	/// Calcualtes the performance of different resource withing an event log
	/// </summary>
	public class CalculatorResourcePerformanceVsConformance : CalculatorBase, ICalculator<CalculatorResourcePerformanceVsConformanceOutput>
	{
		/// <summary>
		/// The column name for the column holding the name of the value of the resource
		/// </summary>
		public string ResourceColumnName { get; set; }

		/// <summary>
		/// The name of the resource
		/// </summary>
		public const string Resource = "Resource";

		/// <summary>
		/// The count of cases with this resource
		/// </summary>
		public const string CaseCount = "CaseCount";

		/// <summary>
		/// The count of cases with this resource that conform
		/// </summary>
		public const string ConformanceCount = "ConformanceCount";

		/// <summary>
		/// The percentage of cases that conformance
		/// </summary>
		public const string ConformancePercent = "ConformancePercent";

		/// <summary>
		/// The performance for the cases with this resource
		/// </summary>
		public const string Performance = "Performance";

		/// <summary>
		/// The name of the column holding the performance value for each case 
		/// </summary>
		public string PerformanceColumnName { get; set; }

		/// <summary>
		/// The method use to aggregate the columns base performance into a single value
		/// </summary>
		public EnumAggregateFunction PerformanceAggregationMethod { get; set; } = EnumAggregateFunction.MEAN;

		/// <summary>
		/// The timespan duration type for the aggregated timespan value
		/// </summary>
		public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.SECOND;

		/// <summary>
		/// The column name holding the fact if the case conforms or not, must be bool type
		/// </summary>
		public string ConformanceColumnName { get; set; }

		/// <summary>
		/// Limit the max number of groups
		/// </summary>
		public int MaxGroups { get; set; } = 1000;

		/// <summary>
		/// Set the filter where our cases that do not meet the minimum count do not get included in the results
		/// </summary>
		public int MinimumCaseCount { get; set; } = 10;

		/// <summary>
		/// Additionally included in the CalculateProgressEvent(int complete) event.
		/// </summary>
		public event CalculateProgressChangedEventHandler ProgressEvent;

		/// <summary>
		/// If case view is valid the English description of this calculator will be returned.
		/// </summary>
		/// <param name="caseView">The case view to process, Dataset is the source event log dataset.</param>
		/// <returns>Returns Null if the case view is not valid.</returns>
		public string ToEnglish(SuperCaseView caseView)
		{
			var resourceColumnName = caseView.Log.GetColumnDisplayName (ResourceColumnName);

			// Without a resolvable resource column there is nothing to describe, so the result is
			// null.
			if (resourceColumnName == null)
				return null;

			var performanceColumnName = caseView.Log.GetColumnDisplayName (PerformanceColumnName);

			// The trailing space lets the template below read "... Name in ...". When the name is
			// null, the phrase reads "... in ..." with no gap left behind.
			if (performanceColumnName != null)
				performanceColumnName = performanceColumnName + " ";

			var aggregateFunctionString = this.PerformanceAggregationMethod.ToString();
			var timespanDurationTypeString = this.TimespanAggregateDurationType.ToString();
			// These defaults must match the property initializers, so that only non-default
			// settings are written into the text.
			var maximumGroupString = this.MaxGroups == 1000 ? "" : $", Max Groups is {this.MaxGroups}";
			// The same rule applies here: this default must match the MinimumCaseCount
			// initializer.
			var minimumCaseCountString = this.MinimumCaseCount == 10 ? "" : $", Minimum Case Count is {this.MinimumCaseCount}";

			var conformanceString = "";
			var conformanceColumnName = caseView.Log.GetColumnDisplayName (ConformanceColumnName);

			// The versus clause appears only when the conformance column resolves to a display
			// name.
			if (conformanceColumnName != null)
				conformanceString = this.ConformanceColumnName == null ? "" : " versus " + conformanceColumnName;

			return $"show {aggregateFunctionString} {performanceColumnName}in {timespanDurationTypeString} for {resourceColumnName}{conformanceString}{maximumGroupString}{minimumCaseCountString}";
		}

		/// <summary>
		/// Determines if the calculator can run against the dataset and provides a suggested setup for this dataset.
		/// </summary>
		/// <param name="caseView">The dataset to process, this includes the column attributes if present.</param>
		/// <returns>A list of settings to fileName in the this calculator that are suggested for this dataset.</returns>
		public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
		{
			return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
		}

		/// <summary>
		/// Runs the calculations for this calculator against the dataset. The dataset must be the full original dataset for this to run.
		/// </summary>
		/// <param name="caseView">The case view to process, Dataset is the source event log dataset.</param>
		/// <returns>Returns the results of the calculation in the form of a DateTable inside of a CalculatorResults.</returns>
		public CalculatorResourcePerformanceVsConformanceOutput Calculate (SuperCaseView caseView)
		{
			var table = CreateTable(caseView);
			var returnValue = new CalculatorResourcePerformanceVsConformanceOutput
			{
				Tables = new DataTable[] { table }
			};
			var output = returnValue;

			// Early returns give a table with its columns but no rows, with GroupInfos left unset
			// and no progress event raised.
			if (this.ResourceColumnName == null)
				return output;

			var resourceColumn = caseView.Log.GetColumn (this.ResourceColumnName);

			if (resourceColumn == null)
			{
				return output;
			}

			List<PerformanceVsPerfromanceGroupInfo> groupArray;
			// Case-level resources group case rows directly. Any other source groups all events
			// and then maps them back to their cases.
			if (resourceColumn.Source == SourceEnum.Case)
			{
				var caseTable = caseView.CaseTable;

				var groupInfos = caseView.Rows.Select(c => new { c, resource = GetValue(c, resourceColumn.DataType) })
					.GroupBy(a => a.resource, a => a.c)
					.Select(grp => new { grp, grpArray = grp.ToArray() })
					.Select(a => new { aig = a, caseCount = a.grpArray.Count() })
					.Where(a => a.caseCount >= this.MinimumCaseCount )
					.OrderByDescending(a => a.caseCount ).Take(MaxGroups)
					.Select(a => new PerformanceVsPerfromanceGroupInfo()
					{
						GroupName = a.aig.grp.Key,
						CaseCount = a.caseCount,
						ConformanceCount = CalculateConformanceCount(a.aig.grp.ToArray(), this.ConformanceColumnName),
						CaseView = new SuperCaseView(caseTable, a.aig.grpArray),
						Performance = CalculatePerformance(a.aig.grpArray, this.PerformanceAggregationMethod)
					}).ToList();
				foreach (var group in groupInfos)
				{
					// ConformancePercent is a fraction from 0 to 1, not 0 to 100. For example, 7
					// conforming cases out of 10 gives 0.7. CaseCount is never zero here, because
					// every group holds at least one row.
					group.ConformancePercent = (double)group.ConformanceCount / group.CaseCount;
				}

				groupArray = groupInfos;
			}
			else
			{
				var caseTable = caseView.CaseTable;

				var groupInfos = caseView.GetAllEvents().Select(e => new { e, resource = GetValue(e, resourceColumn.DataType) })
					.GroupBy(a => a.resource, a => a.e)
					.Select(grp => new { grp, grpArray = grp.ToArray() })
					.Select(a => new { aig = a, caseCount = a.grpArray.DistinctBy(x => x.InternalCaseId).Count() })
					.Where(a => a.caseCount >= this.MinimumCaseCount )
					.OrderByDescending(a => a.caseCount).Take(MaxGroups)
					.Select(a => new PerformanceVsPerfromanceGroupInfo()
					{
						GroupName = a.aig.grp.Key,
						CaseCount = a.caseCount,
						ConformanceCount = CalculateConformanceCount(a.aig.grp.ToArray(), this.ConformanceColumnName),
						CaseView = CreateCaseViewFromEvents(caseTable, a.aig.grp.ToArray()),
						Performance = CalculatePerformance(a.aig.grpArray, this.PerformanceAggregationMethod)
					}).ToList();
				foreach (var group in groupInfos)
				{
					group.ConformancePercent = (double)group.ConformanceCount / group.CaseCount;
				}

				groupArray = groupInfos;
			}

			output.GroupInfos = groupArray.ToArray();

			FillTable(table, groupArray.ToArray());

			// Progress is reported once, at 100, and only after a full run.
			ProgressEvent?.Invoke (100);
			return output;
		}

		string GetValue(SuperEventRow eventRow, TypeEnum dataType)
		{
			// The `as` cast yields null for a value that is not a string, so that row falls into
			// the blank group.
			if (dataType == TypeEnum.String)
				return eventRow.GetValue (this.ResourceColumnName) as string;

			// Numbers become strings through interpolation, which formats them with the current
			// culture. For example, 1.5 may group as "1,5" under some cultures.
			if (dataType == TypeEnum.Double)
				return $"{eventRow.GetValue(this.ResourceColumnName)}";

			return null;
		}


		string GetValue(SuperCaseRow caseRow, TypeEnum dataType)
		{
			if (dataType == TypeEnum.String)
				return caseRow.GetValue (this.ResourceColumnName) as string;
			if (dataType == TypeEnum.Double)
				return $"{caseRow.GetValue(this.ResourceColumnName)}";

			return null;
		}

		TimeSpan CalculatePerformance(SuperEventRow[] grpArray, EnumAggregateFunction performanceAggregationMethod)
		{
			// The performance column is a case column, so it is read once from each case of the
			// events; events without a case row are dropped.
			return CalculatePerformance(grpArray.DistinctBy(x => x.InternalCaseId).Select(e => e.Case).Where(c => c != null).ToArray(), performanceAggregationMethod);
		} // method

		TimeSpan CalculatePerformance(SuperCaseRow[] grpArray, EnumAggregateFunction performanceAggregationMethod)
		{
			// Values that are not TimeSpan, including nulls, are skipped rather than counted as
			// zero.
			var timeSpanArray = grpArray.Select(grp => new { grp, duration = grp.GetValue(this.PerformanceColumnName) as TimeSpan? }).Where(a => a.duration.HasValue).Select(a => a.duration.Value).ToArray();

			if (timeSpanArray != null)
			{
				// Any aggregation method not listed here falls through to TimeSpan.Zero.
				switch (performanceAggregationMethod)
				{
					case EnumAggregateFunction.SUM:
						return SuperStatistics.Sum(timeSpanArray);
					case EnumAggregateFunction.MEAN:
						return SuperStatistics.Mean(timeSpanArray);
					case EnumAggregateFunction.MAXIMUM:
						return SuperStatistics.Max(timeSpanArray);
					case EnumAggregateFunction.MINIMUM:
						return SuperStatistics.Min(timeSpanArray);
					case EnumAggregateFunction.MEDIAN:
						return SuperStatistics.Median(timeSpanArray);
				} // switch
			}

			return TimeSpan.Zero;
		}

		void FillTable (DataTable table, PerformanceVsPerfromanceGroupInfo[] groupArray)
		{
			foreach (var group in groupArray)
			{
				var row = table.NewRow ();

				// Null group keys show as "(Blank)". Such keys come from missing values, from
				// values that do not match the column type, or from resource columns that are
				// neither String nor Number.
				if (group.GroupName != null)
					row [Resource] = group.GroupName;
				else
					row [Resource] = "(Blank)";
				row [CaseCount] = group.CaseCount;
				row[ConformanceCount] = group.ConformanceCount;
				row[ConformancePercent] = group.ConformancePercent;
				row [Performance] = RoundToFullSecond(group.Performance);
				row ["CaseView"] = group.CaseView;

				table.Rows.Add (row);
			}
		}

		TimeSpan RoundToFullSecond(TimeSpan performance)
		{
			// This truncates toward zero rather than rounding. For example, 90.7 s becomes 90 s,
			// and -1.5 s becomes -1 s.
			return TimeSpan.FromSeconds((int)performance.TotalSeconds);
		}

		SuperCaseView CreateCaseViewFromEvents(SuperCaseTable caseTable, SuperEventRow[] eventRows)
		{
			// Events without a case row are dropped, and each case appears once in the resulting
			// view.
			var caseRows = eventRows.DistinctBy(x => x.InternalCaseId).Select(e => e.Case).Where(c => c != null).Cast<SuperCaseRow>().ToArray();
			if (caseRows.Length > 0)
				return new SuperCaseView(caseTable, caseRows);
			return null;
		}

		private int CalculateConformanceCount(SuperEventRow[] eventRows, string conformanceColumnName)
		{
			if (conformanceColumnName == null)
				return 0;

			// Events are narrowed to one per case before the case's flag is read. Without this, a
			// conforming case would be counted once per event.
			return eventRows.Where(e => e.Case != null && conformanceColumnName != null)
				.DistinctBy(e => e.InternalCaseId)
				.Select(e => new { e, conforms = e.Case.GetValue(conformanceColumnName) as bool? })
				.Where(a => a.conforms != null && a.conforms == true)
				.Select(a => a.e)
				.Count();
		}

		private int CalculateConformanceCount(SuperCaseRow[] caseRows, string conformanceColumnName)
		{
			if (conformanceColumnName == null)
				return 0;

			// Values that are not bool, or are null, count as not conforming.
			return caseRows.Select(c => new { c, conforms = c.GetValue(conformanceColumnName) as bool?})
				.Where(a => a.conforms != null && a.conforms == true)
				.Select(a => a.c )
				.Count();
		}

		DataTable CreateTable(SuperCaseView caseView)
		{
			var log = caseView.Log;
			var conformanceColumnDisplayName = this.ConformanceColumnName;
			
			// The caption falls back to the raw column name when the column is not found or has no
			// display name.
			if (this.ConformanceColumnName != null && log.CaseTable.HasColumn(this.ConformanceColumnName))
			{
				var conformanceColumn = log.CaseTable.GetColumn(this.ConformanceColumnName);

				if (conformanceColumn.DisplayName != null)
					conformanceColumnDisplayName = conformanceColumn.DisplayName;
			}

			var performanceColumnDiplayName = this.PerformanceColumnName;

			// The same fallback applies to the performance caption.
			if (this.PerformanceColumnName != null && log.CaseTable.HasColumn(this.PerformanceColumnName))
			{
				var performanceColumn = log.CaseTable.GetColumn(this.PerformanceColumnName);

				if (performanceColumn.DisplayName != null)
					performanceColumnDiplayName = performanceColumn.DisplayName;
			}

			var table = new DataTable("Pair Performance")
			{
				Columns = {
					new DataColumn(){ColumnName = Resource, DataType = typeof(String), Caption = Resource},
					new DataColumn(){ColumnName = CaseCount, DataType = typeof(int), Caption = "Case Count"},
					new DataColumn(){ColumnName = ConformanceCount, DataType = typeof(int), Caption = "Conformance Count"},
					new DataColumn(){ColumnName = ConformancePercent, DataType = typeof(float), Caption = $"{conformanceColumnDisplayName} Percent" },
					new DataColumn(){ColumnName = Performance, DataType = typeof(TimeSpan), Caption = performanceColumnDiplayName}
				}
			};

			// This column carries each group's case view alongside its row. It is flagged Hidden
			// so that it stays out of the visible columns.
			var eventHiddenColumn = new DataColumn () { ColumnName = "CaseView", DataType = typeof(object), Caption = "CaseView" };
			eventHiddenColumn.ExtendedProperties.Add ("Hidden", true);
			table.Columns.Add (eventHiddenColumn);

			return table;
		}

		/// <summary>
		/// Returns all of the columns that contain performance values (TimeSpan)
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public static SuperColumn[] GetValidPerformanceColumns(SuperCaseView caseView)
		{
			// Only visible TimeSpan case columns are offered, matching the `as TimeSpan?` read in
			// CalculatePerformance.
			return caseView.CaseTable.ColumnList.Where(column => !column.Hidden && column.DataType == TypeEnum.TimeSpan).ToArray();
		}

		/// <summary>
		/// Return all valid columns that represent a valid resource.
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public static SuperColumn[] GetValidResourceColumns(SuperCaseView caseView)
		{
			// Only String and Number columns are offered, because GetValue turns every other type
			// into a null group.
			return caseView.CaseTable.ColumnList.Where(column => !column.Hidden && (column.DataType == TypeEnum.String || column.DataType == TypeEnum.Double)).ToArray();
		}

		/// <summary>
		/// Return all valid columns that represent (TRUE | FALSE) conformance values.
		/// </summary>
		/// <param name="caseView"></param>
		/// <returns></returns>
		public static SuperColumn[] GetValidConformanceColumns(SuperCaseView caseView)
		{
			// Only Boolean columns are offered, because conformance is read with `as bool?`.
			return caseView.CaseTable.ColumnList.Where(column => !column.Hidden && column.DataType == TypeEnum.Boolean).ToArray();
		}

		/// <summary>
		/// Return all valid aggregate methods to be used when aggregating the performance values.
		/// </summary>
		/// <returns></returns>
		public static EnumAggregateFunction[] GetValidAggregateMethods()
		{
			// These are the methods CalculatePerformance handles. Any method added here needs a
			// matching case there, or it silently yields zero.
			var list = new List<EnumAggregateFunction> ()
			{
				EnumAggregateFunction.MEAN,
				EnumAggregateFunction.MEDIAN,
				EnumAggregateFunction.MAXIMUM,
				EnumAggregateFunction.MINIMUM,
				EnumAggregateFunction.SUM
			};
			return list.ToArray();
		}

		#region Implementation of ICalculator<CalculatorResourcePerformanceVsConformanceOutput>

		/// <summary>
		/// Defines if the case view is valid for charting on this calculator.
		/// </summary>
		/// <param name="caseView">The caseView to validate against.</param>
		/// <returns>Returns TRUE if the case View is valid for this calculator, otherwise returns FALSE.</returns>
		public CalculatorResult IsCaseViewValid (SuperCaseView caseView)
		{
			return new CalculatorResult (true);
		}

		#endregion

		#region Implementation of IGenericCalculator

		/// <summary>
		/// Loads this calculator off the passed in string that represents the saved calculator in JSON format.
		/// </summary>
		/// <param name="text">JSON string that represents the calculator</param>
		public void LoadSettingsFromText (string text)
		{
			// Only the settings properties are copied across, so event subscribers on this
			// instance are kept. Invalid JSON throws from the deserializer.
			var savedCalculator = Newtonsoft.Json.JsonConvert.DeserializeObject<CalculatorResourcePerformanceVsConformance> (text);

			// A null result, for example from the text "null", leaves the current settings
			// unchanged.
			if (savedCalculator != null)
			{
				this.ResourceColumnName = savedCalculator.ResourceColumnName;
				this.PerformanceColumnName = savedCalculator.PerformanceColumnName;
				this.ConformanceColumnName = savedCalculator.ConformanceColumnName;
				this.PerformanceAggregationMethod = savedCalculator.PerformanceAggregationMethod;
				this.TimespanAggregateDurationType = savedCalculator.TimespanAggregateDurationType;
				this.MinimumCaseCount = savedCalculator.MinimumCaseCount;
				this.MaxGroups = savedCalculator.MaxGroups;
			} // if
		} // method

		/// <summary>
		/// Saves this calculator to a JSON string and returns it.
		/// </summary>
		/// <returns>JSON string represending the calculator.</returns>
		public string SaveSettingsToString ()
		{
			return ValdetorJson.SerializeObject(this);
		} // method

		#endregion
	} // class
} // namespace
