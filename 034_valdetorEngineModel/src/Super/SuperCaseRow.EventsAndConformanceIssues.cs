/*
 * Adds queries and edits to a case row's Events array and its conformance-issue list. The queries
 * get distinct column values, the first event for each value, a sequence without repeated
 * activities, an activity filter, and numeric values picked by a selection rule.
 * AddNewEventRowToEnd creates the row through the log's event table and then records its index on
 * this case. Conformance issues are kept in a private list that callers can add to, read and
 * clear.
 */
using valdetor.Engine.SuperMath;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Linq;
using static valdetor.Engine.Model.Super.SuperLog;

namespace valdetor.Engine.Model.Super {
	public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow> {

		/// <summary>
		/// Null counts as one distinct value unless removeNull is set, and values are compared by
		/// their default equality.
		/// </summary>
		public object[] GetDistinctColumnValues(string columnName, bool removeNull) {
			if (removeNull) {
				return Events.Where(p => p.GetValue(columnName) != null).Select(p => p.GetValue(columnName)).Distinct().ToArray();
			}
			return Events.Select(p => p.GetValue(columnName)).Distinct().ToArray();
		}

		/// <summary>
		/// GroupBy keeps groups in order of each key's first appearance, so each result is the
		/// earliest event holding that value. For example, events with values A, B, A give events 1
		/// and 2.
		/// </summary>
		public SuperEventRow[] GetFirstEventOfEachValue(string columnName, bool removeNull) {
			if (removeNull) {
				return Events.Select(e => new { e, value = e.GetValue(columnName) })
					.Where(a => (a.value != null))
					.GroupBy(a => a.value, a => a.e)
					.Select(grp => grp.FirstOrDefault())
					.ToArray();
			}
			return
				Events.Select(e => new { e, value = e.GetValue(columnName) })
				.GroupBy(a => a.value, a => a.e)
				.Select(grp => grp.FirstOrDefault())
				.ToArray();
		}

		/// <summary>
		/// The expected order is written only when the event table names an order column, a value
		/// is passed and the log has that column. In every other case the row is added without it.
		/// </summary>
		public SuperEventRow AddNewEventRowToEnd(string activityName, DateTime activityTime, int? expectedOrder) {
			var log = Table.Log;
			var table = log.EventTable;

			var row = table.AddActivity(this, activityName, activityTime);
			if (table.ExpectedOrderColumnName != null) {
				if (expectedOrder.HasValue) {
					if (log.HasColumn(table.ExpectedOrderColumnName)) {
						row.SetValue(table.ExpectedOrderColumnName, expectedOrder);
					}
				}
			}

			// Registers the new row's index with this case after the table has created it.
			AddEventRowIndex(row.RowIndex);
			return row;
		}

		/// <summary>
		/// Add a conformance issue associated with this case row
		/// </summary>
		public void AddConformanceIssue(SuperConformanceIssue issue) {
			_conformanceIssueList.Add(issue);
		}

		/// <summary>
		/// Duplicates are not filtered, so adding the same issue twice stores it twice.
		/// </summary>
		public void AddConformanceIssueRange(IEnumerable<SuperConformanceIssue> issues) {
			_conformanceIssueList.AddRange(issues);
		}

		public IEnumerable<SuperConformanceIssue> GetConformanceIssues() {
			// Returns the live list rather than a copy, so later adds or a clear are visible to
			// callers still holding it.
			return _conformanceIssueList;
		}

		public void ClearConformanceIssues() {
			_conformanceIssueList.Clear();
		}


		/// <summary>
		/// Returns an array of SuperEventRow objects with stuttering removed.
		/// Stuttering is defined as consecutive events with the same activity, which will be the case if you had an activity like Swap, and you expand it before you have this data.
		/// </summary>
		public SuperEventRow[] DeStutteredEvents() {
			var list = new List<SuperEventRow>();
			// With fewer than two events nothing can repeat, so the Events array itself is
			// returned.
			if (Events.Length < 2) {
				return Events;
			}
			string currentActivity = null;
			// Only consecutive repeats are dropped. For example, activities A, A, B, A give A, B,
			// A.
			foreach (var e in Events) {
				if (e.Activity != currentActivity) {
					list.Add(e);
					currentActivity = e.Activity;
				}
			}
			return list.ToArray();
		}

		public SuperEventRow[] SelectSpecificEvents(string activityName) {
			if (activityName != null) {
				return Events.Where(e => e.Activity == activityName).ToArray();
			}
			// A null activity name means no filter, and the Events array itself is returned.
			return Events;
		}

		/// <summary>
		/// Returns null when the column is absent, when no event matches, or when no matching event
		/// has a non-null value. It throws for a null column name or a column that is not numeric.
		/// </summary>
		public double[] SelectEventValues(string valueColumnName, EventSelectionType activitySelection, string activityName) {
			if (valueColumnName == null) {
				throw new ArgumentNullException("valueColumnName");
			}
			if (Table.Log.EventTable.HasColumn(valueColumnName) == false) {
				return null;
			}
			var dataType = Table.Log.EventTable.GetColumn(valueColumnName).DataType;
			switch (dataType) {
				case TypeEnum.Int32:
				case TypeEnum.Int64:
				case TypeEnum.Single:
				case TypeEnum.Double:
				break;
				default:
					throw new ArgumentException("The column must be of type Int32, Int64, Single or Double");
			}
			switch (activitySelection) {
				// First and Last each yield a one-element array holding the value of the earliest
				// or latest matching event. A null value gives null.
				case EventSelectionType.First:
					SuperEventRow row;
					if (activityName != null) {
						row = Events.FirstOrDefault(e => e.Activity == activityName);
					}
					else {
						row = Events.FirstOrDefault();
					}
					var value = row?.GetValue(valueColumnName);
					if (value != null) {
						return new double[] { Convert.ToDouble(value) };
					}
					return null;

				case EventSelectionType.Last:
					SuperEventRow rowLast;
					if (activityName != null) {
						rowLast = Events.LastOrDefault(e => e.Activity == activityName);
					}
					else {
						rowLast = Events.LastOrDefault();
					}
					var valueLast = rowLast?.GetValue(valueColumnName);
					if (valueLast != null) {
						return new double[] { Convert.ToDouble(valueLast) };
					}
					return null;

				case EventSelectionType.Sum:
				case EventSelectionType.Average:
				case EventSelectionType.Min:
				case EventSelectionType.Max:
					SuperEventRow[] events;
					if (activityName != null) {
						events = Events.Where(e => e.Activity == activityName).ToArray();
					}
					else {
						events = Events;
					}

					if ((events == null) || (events.Length == 0)) {
						return null;
					}
					// Null values are skipped before aggregating, so for values 2, null and 4 Sum
					// gives 6 and Average gives 3.
					var data = events.Select(c => new { c, value = c.GetValue(valueColumnName) }).Where(a => a.value != null).Select(a => (double)a.value).ToArray();
					if ((data == null) || (data.Length == 0)) {
						return null;
					}
					switch (activitySelection) {
						case EventSelectionType.Sum:
							return new double[] { SuperStatistics.Sum(data) };
						case EventSelectionType.Average:
							return new double[] { SuperStatistics.Mean(data) };
						case EventSelectionType.Min:
							return new double[] { SuperStatistics.Min(data) };
						case EventSelectionType.Max:
							return new double[] { SuperStatistics.Max(data) };
						default:
							return null;
					}
				case EventSelectionType.All:
					SuperEventRow[] eventsAll;
					if (activityName != null) {
						eventsAll = Events.Where(e => e.Activity == activityName).ToArray();
					}
					else {
						eventsAll = Events;
					}
					// Unlike the aggregate cases, All may return an empty array rather than null.
					return
						eventsAll.Select(c => new { c, value = c.GetValue(valueColumnName) })
						.Where(a => a.value != null)
						.Select(a => (double)a.value)
						.ToArray();
				default:
					// Reached only for enum values that none of the cases above handle.
					Log.Warning($"SelectEventValues: Unexpected EventSelectionType value {(int)activitySelection} - returning null");
					return null;
			}
		}
	}
}
