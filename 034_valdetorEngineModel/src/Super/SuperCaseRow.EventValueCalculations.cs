/*
 * Computes per-case aggregates from the numeric or TimeSpan event columns of the case's events,
 * which are filtered by activity name. Both methods check first that the column exists on the
 * log's event table. A missing column gives null. A column of the wrong type throws. The
 * EventSelectionType then chooses the first value, the last value, an aggregate or, for TimeSpans
 * only, every value. Aggregates go through SuperStatistics, and an unknown selection value is
 * logged as a warning and returns null.
 */
using System;
using System.Linq;
using System.Runtime;
using System.Security.Principal;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Model.Super
{
	public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow>
	{
		/// <summary>
		/// Calculates a value of a numeric event column over the events whose activity is one of the given activity names
		/// </summary>
		public double? CalculateEventValue(string [] activityNames, string valueColumnName, EventSelectionType activitySelection)
		{
			// Null arguments throw, but an unknown column is not an error and yields null.
			if (valueColumnName == null)
				throw new ArgumentNullException(nameof(valueColumnName));

			if (activityNames == null)
				throw new ArgumentNullException(nameof(activityNames));

			if (!this.Table.Log.EventTable.HasColumn(valueColumnName))
				return null;

			// Values are later cast to double, so only these four numeric column types are
			// accepted.
			if (this.Table.Log.EventTable.GetColumn(valueColumnName).DataType != TypeEnum.Int32
						&& this.Table.Log.EventTable.GetColumn(valueColumnName).DataType != TypeEnum.Int64
						&& this.Table.Log.EventTable.GetColumn(valueColumnName).DataType != TypeEnum.Single
						&& this.Table.Log.EventTable.GetColumn(valueColumnName).DataType != TypeEnum.Double)
				throw new ArgumentException("The column must be of type Int32, Int64, Single or Double");

			switch (activitySelection)
			{
				case EventSelectionType.First:

					// Join keeps the order of Events and emits one pair per matching name, so
					// duplicate entries in activityNames repeat events. First returns the earliest
					// matching event whose value is non-null, so events without a value are
					// skipped rather than ending the search.
					return ((from a in Events.Join(activityNames, e => e.Activity, activityName => activityName,
									((e, activityName) => new
									{
										e,
										activityName
									}
									)).Select(a => new
									{
										a,
										value = a.e.GetValue(valueColumnName)
									}
									) where a.value != null
										 select a.value).FirstOrDefault());
				case EventSelectionType.Last:
					// With activities A, B, A holding values 2, null, 4 and activityNames {"A"},
					// Last gives 4 and First gives 2.
					return ((from a in Events.Join(activityNames, e => e.Activity, activityName => activityName,
								((e, activityName) => new
								{
									e,
									activityName
								}
								)).Select(a => new
								{
									a,
									value = a.e.GetValue(valueColumnName)
								}
								)
							 where a.value != null
							 select a.value).LastOrDefault());

				case EventSelectionType.Sum:
				case EventSelectionType.Average:
				case EventSelectionType.Min:
				case EventSelectionType.Max:
					// For that same A, B, A example, Sum gives 6 and Average gives 3. With
					// activityNames {"A","A"}, each A event appears twice, so Sum becomes 12 while
					// Average stays 3.
					double[] result = Events.Join(activityNames, e => e.Activity, activityName => activityName,
								((e, activityName) => new
								{
									e,
									activityName
								})
								).Select(a => new
								{
									a,
									value = a.e.GetValue(valueColumnName)

								}
								).Where(a => a.value != null).Select(a => (double)a.value)
								.ToArray();

					// If no matching event has a value, the result is null rather than zero.
					if (result.Length == 0)
						return null;

					switch (activitySelection)
					{
						case EventSelectionType.Sum:
							return SuperStatistics.Sum(result);

						case EventSelectionType.Average:
							return SuperStatistics.Mean(result);

						case EventSelectionType.Min:
							return SuperStatistics.Min(result);

						case EventSelectionType.Max:
							return SuperStatistics.Max(result);
					}
					return null;

				default:
					// The enum is logged as its integer so that undefined values are still shown.
					Log.Warning($"CalculateEventValue: Unexpected EventSelectionType value {(int) activitySelection} - returning null");
					return null;
			}
		}

		/// <summary>
		/// A null activityName selects all events. Each single-value selection comes back as a
		/// one-element array.
		/// </summary>
		public TimeSpan [] SelectEventTimeSpans(string valueColumnName, EventSelectionType activitySelection, string activityName)
		{
			if (valueColumnName == null)
				throw new ArgumentNullException(nameof(valueColumnName));

			if (!this.Table.Log.EventTable.HasColumn(valueColumnName))
				return null;

			if (this.Table.Log.EventTable.GetColumn(valueColumnName).DataType != TypeEnum.TimeSpan)
				throw new ArgumentException("The column must be of type TimeSpan");

			switch (activitySelection)
			{
			case EventSelectionType.First:
				SuperEventRow firstCase;
				// Unlike CalculateEventValue, this takes the first matching event itself. If that
				// event has no value, the result is null even when a later event has one.
				if (activityName != null)
					firstCase = Events.FirstOrDefault((e) => e.Activity == activityName);
				else
					firstCase = Events.FirstOrDefault();
				var firstValue = firstCase?.GetValue(valueColumnName);
				if (firstValue != null)
					return new TimeSpan[] { (TimeSpan) firstValue };
				return null;

			case EventSelectionType.Last:
				SuperEventRow lastCase;
				if (activityName != null)
					lastCase = Events.LastOrDefault((e) => e.Activity == activityName);
				else
					lastCase = Events.LastOrDefault();
				var lastValue = lastCase?.GetValue(valueColumnName);
				if (lastValue != null)
					return new TimeSpan[] { (TimeSpan) lastValue };
				return null;

			case EventSelectionType.Sum:
			case EventSelectionType.Average:
			case EventSelectionType.Min:
			case EventSelectionType.Max:
				SuperEventRow[] eventLog;
				if (activityName != null)
					eventLog = Events.Where((e) => e.Activity == activityName).ToArray();
				else
					eventLog = Events;

				if (eventLog == null || eventLog.Length == 0)
					return null;

				// The as TimeSpan? conversion drops null values, so aggregates use only the events
				// that carry a TimeSpan.
				TimeSpan[] result = eventLog.Select(c => new
				{
					c,
					value = c.GetValue(valueColumnName) as TimeSpan?
				}).Where(a => a.value.HasValue).Select(a => a.value.Value).ToArray();

				if (result == null || result.Length == 0)
					return null;

				switch (activitySelection)
				{
				case EventSelectionType.Sum:
					return new TimeSpan[] { SuperStatistics.Sum(result) };

				case EventSelectionType.Average:
					return new TimeSpan[] { SuperStatistics.Mean(result) };

				case EventSelectionType.Min:
					return new TimeSpan[] { SuperStatistics.Min(result) };

				case EventSelectionType.Max:
					return new TimeSpan[] { SuperStatistics.Max(result) };
				}
				return null;

			// All returns every TimeSpan value in event order. If none exist, the result is an
			// empty array rather than null.
			case EventSelectionType.All:
				if (activityName != null)
					eventLog = Events.Where((e) => e.Activity == activityName).ToArray();
				else
					eventLog = Events;

				result = eventLog.Select(c => new
				{
					c,
					value = c.GetValue(valueColumnName) as TimeSpan?
				}).Where(a => a.value.HasValue).Select(a => a.value.Value).ToArray();

				return result.ToArray();

			default:
				Log.Warning($"SelectEventTimeSpans: Unexpected EventSelectionType value {(int)activitySelection} - returning null");
				return null;
			}
		}

		/// <summary>
		/// This is the number of entries currently held in _conformanceIssueList.
		/// </summary>
		public int ConformanceIssueCount => _conformanceIssueList.Count;
	}
}
