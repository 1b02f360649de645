using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.FilterAndCalculator.Helpers
{
	public class AggregationHelper
	{
		public EnumAggregateFunction Function { get; set; } = EnumAggregateFunction.Count;

		public SuperColumn ValueColumn { get; set; }

		public TimeSpanDurationTypeEnum TimespanAggregateDurationType { get; set; } = TimeSpanDurationTypeEnum.Days;

		public EventSelectionType ActivitySelection { get; set; } = EventSelectionType.All;

		public string ValueActivityName { get; set; }

		/// <summary>
		/// Aggregates case or event values over the given cases. A null list, a missing value
		/// column or an unsupported unit or function yields 0 rather than an error.
		/// </summary>
		public double AggregateData(List<SuperCaseRow> caseRows)
		{
			if (caseRows == null)
			{
				return 0;
			}

			// Count and CountEvent need no value column, so they are answered before the column
			// checks.
			if (Function == EnumAggregateFunction.Count)
			{
				return caseRows.Count;
			}
			else
			if (Function == EnumAggregateFunction.CountEvent)
			{
				return caseRows.Sum(p => p.Events.Length);
			}

			if (ValueColumn == null)
			{
				return 0;
			}

			if (ValueColumn.ColumnName == null)
			{
				return 0;
			}

			double[] data = null;
			// Case columns hold per-case values. Any other source is read from events and
			// reduced to one value per case first.
			if (ValueColumn.Source == SourceEnum.Case)
			{
				data = GetCaseValues(caseRows, ValueColumn);
			}
			else
			{
				data = GetEventColumnValues(caseRows, ValueColumn);
			}

			if (data == null)
			{
				return 0;
			}

			switch (Function)
			{
			case EnumAggregateFunction.Sum:
				return SuperStatistics.Sum(data);

			case EnumAggregateFunction.Average:
				return SuperStatistics.Mean(data);

			case EnumAggregateFunction.Max:
				return SuperStatistics.Max(data);

			case EnumAggregateFunction.Min:
				return SuperStatistics.Min(data);

				case EnumAggregateFunction.Median:
					return SuperStatistics.Median(data);


				default:
					return 0;
			}
		}

		private double[] GetCaseValues(List<SuperCaseRow> caseRows, SuperColumn column)
		{
			double[] doubles;

			//if we have a timespan column, we need to convert to double based on the timespan type before we return it
			if (column.DataType == TypeEnum.TimeSpan)
			{
				var timespans = caseRows.Select(c => new
					{
						c,
						value = c.GetValue(column.ColumnName) as TimeSpan?,
					})
					.Where(a => a.value != null)
					.Select(a => a.value.Value)
					.ToArray();

				return GetTimeSpanValuesAsDouble(timespans);
			}

			// Null values are skipped, so Average and Median use only the cases that have a value.
			// The cast assumes non-null values are boxed doubles.
			doubles = caseRows.Select(c => new
				{
					c,
					value = c.GetValue(column.ColumnName),
				})
				.Where(a => a.value != null)
				.Select(a => (double)a.value)
				.ToArray();

			return doubles;
		}

		private double[] GetEventColumnValues(List<SuperCaseRow> caseRows, SuperColumn column)
		{
			if (column.ColumnName == null)
			{
				return null;
			}

			//if we have a timespan column, we convert to double based on the timespan type before we aggregate them
			if (column.DataType == TypeEnum.TimeSpan)
			{
				// Events are first reduced to one value per case according to ActivitySelection,
				// then converted to the chosen unit.
				var tempData = caseRows.Select(c => new
					{
						c,
						value = GetEventValue(c, column.ColumnName) as TimeSpan?,
					})
					.Where(a => a.value != null)
					.Select(a => a.value.Value)
					.ToArray();

				return GetTimeSpanValuesAsDouble(tempData);
			}

			var data = caseRows.Select(c => new
				{
					c,
					value = GetEventValue(c, column.ColumnName),
				})
				.Where(a => a.value != null)
				.Select(a => (double)a.value)
				.ToArray();

			return data;
		}

		/// <summary>
		/// With a value activity named, the value is read on that activity's event (or the event
		/// before or after it); otherwise the case's events are reduced by ActivitySelection.
		/// </summary>
		private object GetEventValue(SuperCaseRow caseRow, string columnName)
		{
			return string.IsNullOrEmpty(ValueActivityName)
				? caseRow.AggregateEventValues(columnName, ActivitySelection)
				: caseRow.GetEventValue(columnName, ValueActivityName, ActivitySelection);
		}

		/// <summary>
		/// Converts durations to the chosen unit. An unlisted unit yields null, which AggregateData
		/// turns into 0.
		/// </summary>
		private double[] GetTimeSpanValuesAsDouble(TimeSpan[] timespans)
		{
			switch (TimespanAggregateDurationType)
			{
			case TimeSpanDurationTypeEnum.Seconds:
				return timespans.Select(c => c.TotalSeconds).ToArray();

			case TimeSpanDurationTypeEnum.Minutes:
				return timespans.Select(c => c.TotalMinutes).ToArray();

			case TimeSpanDurationTypeEnum.Hours:
				return timespans.Select(c => c.TotalHours).ToArray();

			case TimeSpanDurationTypeEnum.Days:
				return timespans.Select(c => c.TotalDays).ToArray();

				case TimeSpanDurationTypeEnum.Weeks:
					return timespans.Select(c => c.TotalDays / 7).ToArray();

				case TimeSpanDurationTypeEnum.Months:
					return timespans.Select(c => c.TotalDays / 365 * 12).ToArray();

				case TimeSpanDurationTypeEnum.Year:
					return timespans.Select(c => c.TotalDays / 365).ToArray();

				default:
				return null;
			}
		}
	}
}
