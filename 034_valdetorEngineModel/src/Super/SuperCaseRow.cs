using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.SuperMath;
using valdetor.Types;

namespace valdetor.Engine.Model.Super;

/// <summary>
/// A case row in the SuperTable system.
/// A case row can have many events in a time series. The CaseRow contains the
/// links to the events.
/// </summary>
public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow>
{

	#region CaseTable fixed columns

	public const string CaseStartTimeColumnName = "~calc~CaseStart";

	public const string CaseEndTimeColumnName = "~calc~CaseEnd";

	public const string CaseStartYearName = "~calc~CaseStartYear";

	public const string CaseStartQuarterName = "~calc~CaseStartQuarter";

	public const string CaseStartMonthName = "~calc~CaseStartMonth";

	public const string CaseStartMonthNumberName = "~calc~CaseStartMonthNumber";

	public const string CaseStartDayNumberName = "~calc~CaseStartDayNumber";

	public const string CaseDurationName = "~calc~CaseDuration";

	public const string NumberOfActivitiesName = "~calc~NumberOfActivities";

	public const string NumberOfDistinctActivitiesName = "~calc~NumberOfDistinctActivities";

	/// <summary>
	/// The string containing the list of all the activities used in this case.  This is used for
	/// activity selection in cases if we only want to include/exclude all cases with certain activities.
	/// </summary>
	public string ActivitiesUsed
	{
		get
		{
			if (_activitiesUsed == null)
			{
				CalculateVariant();
			}

			if (_activitiesUsed == null)
				return "";

			return _activitiesUsed;
		}
	}

	/// <summary>
	/// All distinct activity names sorted alphabetically, as a strongly-typed array.
	/// </summary>
	public string[] ActivitiesUsedArray
	{
		get
		{
			if (_activitiesUsed == null)
			{
				CalculateVariant();
			}

			return _activitiesUsedArray;
		}
	}

	public const string ActivitiesUsedName = "~calc~ActivitiesUsed";

	public const string FirstResourcesName = "~calc~FirstResource";

	public const string LastResourcesName = "~calc~LastResource";

	public const string NumberOfResourcesName = "~calc~NumberOfResources";

	public const string CaseWithRepetitionName = "~calc~CaseWithRepetition";

	/// <summary>
	/// Start activity of the variant
	/// </summary>
	public const string CaseStartActivity = "~calc~StartActivity";

	/// <summary>
	/// The ending activity in the variant
	/// </summary>
	public const string CaseEndActivity = "~calc~EndActivity";

	/// <summary>
	/// The full text of the variant for this case.
	/// </summary>
	public const string VariantFullText = "~calc~Variant";

	/// <summary>
	/// The name of this variant.  Alpha,Beta...
	/// </summary>
	public const string VariantNameColumn = "~calc~VariantName";


	/// <summary>
	/// The group to which this case belongs to.  Normal, Deviation...
	/// </summary>
	public const string VariantGroupNameColumn = "~calc~VariantGroupName";

	public const string VariantDeviationNoteColumn = "~calc~VariantDeviationNote";

	/// <summary>
	/// The colapsed variant for this case.  This version does not contain the repeat events, just the sequence.
	/// </summary>
	public const string VariantColapsed = "~calc~VariantColapsed";

	/// <summary>
	/// The run-length encoded variant based on activity names only (e.g. Create|Edit(6)|Done).
	/// Adjacent events with the same activity name are collapsed across activity-ID boundaries.
	/// </summary>
	public const string VariantRLEColumn = "~calc~VariantRLE";

	public const string ConformanceIssueName = "~calc~ConformanceIssue";

	public const string ConformanceIssueCountName = "~calc~ConformanceIssueCount";

	public const string ConformanceIssueSeverityName = "~calc~ConformanceIssueSeverity";
	public const string ConformanceVariant = "~calc~ConformanceVariant";

	public const string ConformanceVariantGroup = "~calc~ConformanceVariantGroup";

	public const string LongDurationColumnName = "~calc~LongDuration";


	#endregion

	/// <summary>
	/// initialize the SuperCaseRow, nothing special. rowIndex is the location in the
	/// SuperTable's row list.
	/// </summary>
	public SuperCaseRow(SuperTable table, int rowIndex) : base(table, rowIndex)
	{
		_eventRowIndexList = new List<int>();
		_events = null;
	}

	/// <summary>
	/// Gives you the index into the EventTable for the given events in the case.
	/// This should be a sorted list based on time and position.
	/// </summary>
	public int[] EventRowIndexes
	{
		get
		{
			return _eventRowIndexList.ToArray();
		}
	}

	#region event methods and properties

	public SuperEventRow[] Events
	{
		get
		{
			if (_events == null)
			{
				_events = CreateEventsArray();
			}
			return _events;
		}
	}

	public SuperEventRow[] EndTimeOrderedEvents
	{
		get
		{
			if (_endTimeOrderEvents == null)
			{
				// OrderBy is a stable sort, so events with equal TimeRaw keep their case order.
				_endTimeOrderEvents = Events.OrderBy(p => p.TimeRaw).ToArray();
			}
			return _endTimeOrderEvents;
		}
	}

	/// <summary>
	/// Get the position (0-based index within this case) for a given event row index.
	/// Returns -1 if not found. Lazily builds a position lookup.
	/// </summary>
	public int GetEventPosition(int eventRowIndex)
	{
		if (_eventPositionLookup == null)
		{
			_eventPositionLookup = new Dictionary<int, int>(_eventRowIndexList.Count);
			for (int i = 0; i < _eventRowIndexList.Count; i++)
			{
				// If the same row index appears twice, the later position wins.
				_eventPositionLookup[_eventRowIndexList[i]] = i;
			}
		}

		if (_eventPositionLookup.TryGetValue(eventRowIndex, out int position))
			return position;

		return -1;
	}
	/// <summary>
	/// This creates an array of event rows from our event row indexes.
	/// </summary>
	private SuperEventRow[] CreateEventsArray()
	{
		List<SuperEventRow> eventList = new List<SuperEventRow>();
		foreach (int item in _eventRowIndexList)
		{
			// Each read after an invalidation builds new SuperEventRow objects, so references from
			// an earlier Events array are not the same instances.
			SuperEventRow superEventRow = new SuperEventRow(GetLog().EventTable, item, this);
			eventList.Add(superEventRow);
		}
		return eventList.ToArray();
	}

	public int EventCount => _eventRowIndexList.Count;

	public SuperEventRow[] GetEventArray()
	{
		return Events;
	}

	public void AddEvent(SuperEventRow newEvent)
	{
		_eventRowIndexList.Add(newEvent.RowIndex);
		_events = null;
		ResetPrecalculatedValues();
	}

	/// <summary>
	/// Add an event without resetting precalculated values.
	/// Used during bulk case assembly where FinalizeAddEvents is called once at the end.
	/// Skips expensive per-event (or O(N^2) total) array invalidation and variant clearing.
	/// </summary>
	public void AddEventNoReset(SuperEventRow newEvent)
	{
		_eventRowIndexList.Add(newEvent.RowIndex);
		// The events are kept in a list so FinalizeAddEvents can set _events directly; until then
		// _events and the cached values may still reflect the state before these adds.
		if (_prebuiltEvents == null)
		{
			_prebuiltEvents = new List<SuperEventRow>();
		}
		_prebuiltEvents.Add(newEvent);
	}

	/// <summary>
	/// Pre-set capacity on the per-case fields used by AddEventNoReset / AttachEventsBatch.
	/// Callers that know the final event count up front should
	/// call this once at the start so that the internal Lists allocate at the right size and
	/// don't hit repeated Array.Resize / memmove during the populate loop.
	/// </summary>
	public void EnsureEventCapacity(int count)
	{
		// Zero or negative counts change nothing.
		if (count <= 0)
		{
			return;
		}

		if (_eventRowIndexList.Capacity < count)
		{
			_eventRowIndexList.Capacity = count;
		}

		if (_prebuiltEvents == null)
		{
			_prebuiltEvents = new List<SuperEventRow>(count);
		}
		else if (_prebuiltEvents.Capacity < count)
		{
			_prebuiltEvents.Capacity = count;
		}
	}

	/// <summary>
	/// Lightweight finalization for bulk case creation. Converts prebuilt events to array
	/// and resets the precalculated values.
	/// </summary>
	public void FinalizeAddEvents()
	{
		if (_prebuiltEvents != null)
		{
			// Installing the prebuilt list avoids re-creating one SuperEventRow per index in
			// CreateEventsArray.
			_events = _prebuiltEvents.ToArray();
			_prebuiltEvents = null;
		}
		else
		{
			// With no prebuilt events, _events is rebuilt lazily from the row indexes on the next
			// read.
			_events = null;
		}
		ResetPrecalculatedValues();
	}

	/// <summary>
	/// Bulk-populate this case's events from a slice [start..start+count) of the given array.
	/// A copy of the slice becomes <c>_events</c>, and
	/// <c>_eventRowIndexList</c> is filled with the per-event row indices.
	///
	/// ResetPrecalculatedValues does not clear <c>_events</c>, so the prebuilt array stays in place.
	/// </summary>
	public void AttachEventsBatch(SuperEventRow[] source, int start, int count)
	{
		// Copy into a right-sized array so the case owns its own slice and the original pool
		// array can be collected.
		SuperEventRow[] copy = new SuperEventRow[count];
		// Array.Copy throws if start or count fall outside source, before any field of this case
		// is changed.
		System.Array.Copy(source, start, copy, 0, count);

		_events = copy;

		if (_eventRowIndexList.Capacity < count)
		{
			_eventRowIndexList.Capacity = count;
		}

		// Indexes are appended, not replaced, so calling this on a case that already has events
		// leaves _eventRowIndexList longer than _events.
		for (int i = 0; i < count; i++)
		{
			_eventRowIndexList.Add(copy[i].RowIndex);
		}

		// No _prebuiltEvents — _events is already correct array of size count.
		_prebuiltEvents = null;

		// Reset computed caches (Variant etc. are recomputed lazily on demand).
		ResetPrecalculatedValues();
	}

	/// <summary>
	/// Optimized method to add multiple events at once, reducing LINQ overhead.
	/// </summary>
	/// <param name="newEvents">Array of events to add</param>
	public void AddEventRange(SuperEventRow[] newEvents)
	{
		// Add all row indexes first
		foreach (var evt in newEvents)
		{
			_eventRowIndexList.Add(evt.RowIndex);
		}
		_events = null;
		ResetPrecalculatedValues();
	}

	/// <summary>
	/// Optimized method to add an event by row index only, avoiding SuperEventRow object creation.
	/// </summary>
	/// <param name="eventRowIndex">Row index in the EventTable</param>
	public void AddEventRowIndex(int eventRowIndex)
	{
		_eventRowIndexList.Add(eventRowIndex);
		_events = null;
		ResetPrecalculatedValues();
	}

	/// <summary>
	/// Clear all events from this case.
	/// </summary>
	public void ClearEvents()
	{
		_eventRowIndexList.Clear();
		_events = null;
		ResetPrecalculatedValues();
	}

	private void ResetPrecalculatedValues()
	{
		// Every cache derived from the event order is cleared here; _events is not, so an array
		// installed by FinalizeAddEvents or AttachEventsBatch survives.
		_variant = "";
		_variantArray = null;
		_variantFullString = null;
		_variantColapsedArray = null;
		_variantColapsedFullString = null;
		_variantRLE = null;
		_isActivityRepeated = null;
		_numberOfDistinctActivities = null;
		_numberOfResources = null;
		_endTimeOrderEvents = null;
		_eventPositionLookup = null;
		_activitiesUsed = null;
		// An empty array, not null, keeps ActivitiesUsedArray non-null before the variant is
		// calculated.
		_activitiesUsedArray = System.Array.Empty<string>();
	}

	/// <summary>
	/// Tries to insert the event where it belongs by the expected order provided in the expected order column name.  This is not stable
	/// You will need to get a manual sort to make sure it is in the correct order.
	/// </summary>
	public void InsertEventBeforeExpectedOrder(SuperEventRow newEvent)
	{
		_events = null;

		// An empty case needs no ordering, so the event is simply added.
		if (_eventRowIndexList.Count == 0)
		{
			_eventRowIndexList.Add(newEvent.RowIndex);
			ResetPrecalculatedValues();
			return;
		}

		var eventTable = GetLog().EventTable;
		if (eventTable.ExpectedOrderColumnName != null)
		{
			var newValue = newEvent.GetValue(eventTable.ExpectedOrderColumnName);
			for (var i = 0; i < _eventRowIndexList.Count; i++)
			{
				var eventIndex = _eventRowIndexList[i];
				var eventPostTimeValue = eventTable.GetValue(eventIndex, eventTable.TimeColumnName);
				if (eventPostTimeValue is DateTime currentEvenrPostTime)
				{
					// Within the same calendar day, the expected-order value decides the place;
					// the new event goes before the first event with a larger value.
					if (currentEvenrPostTime.Date == newEvent.TimeRaw.Date)
					{
						if (newValue != null)
						{
							var compareValue = eventTable.GetValue(eventIndex, eventTable.ExpectedOrderColumnName);
							// The comparison uses ">" on the values returned by GetValue, so it
							// relies on that return type's comparison operator.
							if (compareValue != null && compareValue > newValue)
							{
								_eventRowIndexList.Insert(i, newEvent.RowIndex);
								ResetPrecalculatedValues();
								return;
							}
						}
					}
					else if (currentEvenrPostTime.Date > newEvent.TimeRaw.Date)
					{
						_eventRowIndexList.Insert(i, newEvent.RowIndex);
						ResetPrecalculatedValues();
						return;
					}
				}
			}
		}

		// When no later event is found, or there is no expected-order column, the event goes at
		// the end.
		_eventRowIndexList.Add(newEvent.RowIndex);
		ResetPrecalculatedValues();
	}

	/// <summary>
	/// Removes the given event from the events in this case.  This will not reset it's properties, nor will it
	/// renumber the positions.
	/// </summary>
	public void RemoveEvent(SuperEventRow newEvent)
	{
		// Only the first occurrence of the row index is removed.
		_eventRowIndexList.Remove(newEvent.RowIndex);
		_events = null;
		ResetPrecalculatedValues();
	}

	#endregion

	#region column sum Calculations

	public SuperLog GetLog()
	{
		return Table.Log;
	}

	public object GetActivitySumValue(SuperColumn column, string activityName)
	{
		if (column.ColumnName == null)
		{
			return null;
		}

		switch (column.DataType)
		{
			case TypeEnum.Int32:
				// Only values that are boxed as the column's own type are summed; values of
				// another type are skipped by the "as" cast.
				var intSumQuery = from e in Events select new { e, sumValue = e.GetValue(column.ColumnName) as int? } into a where a.e.Activity == activityName && a.sumValue.HasValue select a.sumValue.Value;
				// An activity with no matching values gives null instead of zero, so "no data"
				// stays apart from a sum of zero.
				if (intSumQuery.Any())
				{
					// Sum over int throws OverflowException if the total is beyond the Int32
					// range.
					return intSumQuery.Sum();
				}

				return null;
			case TypeEnum.Single:
				var doubleSumQuery = from e in Events select new { e, sumValue = e.GetValue(column.ColumnName) as float? } into a where a.e.Activity == activityName && a.sumValue.HasValue select a.sumValue.Value;
				if (doubleSumQuery.Any())
				{
					return doubleSumQuery.Sum();
				}

				return null;
			case TypeEnum.Int64:
				var longSumQuery = from e in Events select new { e, sumValue = e.GetValue(column.ColumnName) as long? } into a where a.e.Activity == activityName && a.sumValue.HasValue select a.sumValue.Value;
				if (longSumQuery.Any())
				{
					return longSumQuery.Sum();
				}

				return null;
			case TypeEnum.Double:
				var decimalSumQuery = from e in Events select new { e, sumValue = e.GetValue(column.ColumnName) as double? } into a where a.e.Activity == activityName && a.sumValue.HasValue select a.sumValue.Value;
				if (decimalSumQuery.Any())
				{
					return decimalSumQuery.Sum();
				}

				return null;
			case TypeEnum.TimeSpan:
				var timeSpanQuery = from e in Events select new { e, sumValue = e.GetValue(column.ColumnName) as TimeSpan? } into a where a.e.Activity == activityName && a.sumValue.HasValue select a.sumValue.Value;
				if (timeSpanQuery.Any())
				{
					return SuperStatistics.Sum(timeSpanQuery.ToArray());
				}

				return null;
		}
		return null;
	}

	/// <summary>
	/// Call this function after a case has been assembled, one time.  This will pre-calculate the variant and other
	/// values associated with the case.  If you do not call this the values will be calculated on-demand which means
	/// they will only get calculated once they are needed.
	/// </summary>
	public void CalculateVariant()
	{
		List<int> tempVariantArray = new List<int>();
		var events = GetEventArray();
		var log = GetLog();
		if (log.EventTable.ActivityColumnName == null)
		{
			throw new ArgumentNullException("log.EventTable.ActivityColumnName == null");
		}

		HashSet<string> distinctActivitySet = new HashSet<string>(StringComparer.InvariantCulture);
		_variantArray = new int[Events.Length];
		StringBuilder stringBuilder = new StringBuilder();
		StringBuilder stringBuilderFullString = new StringBuilder();
		StringBuilder stringBuilderColapsed = new StringBuilder();
		// lastId is compared only from the second event on, so its starting value of zero never
		// affects the collapsed variant.
		int lastId = 0;
		for (int i = 0; i < Events.Length; i++)
		{
			SuperEventRow eventRow = events[i];
			// The raw value of the activity column is cast to int as the activity ID; a value that
			// is not a boxed int makes this cast throw.
			int activityId = (int)eventRow.GetRawValue(log.EventTable.ActivityColumnName);
			_variantArray[i] = activityId;
			stringBuilder.Append($"{activityId}|");
			if (i == 0)
			{
				stringBuilderFullString.Append($"{eventRow.Activity}");
				tempVariantArray.Add(activityId);
				stringBuilderColapsed.Append($"{eventRow.Activity}");
			}
			else
			{
				stringBuilderFullString.Append($"|{eventRow.Activity}");
				// The collapsed variant drops an event only when its activity ID equals the
				// previous event's ID, so "A|A|B|A" collapses to "A|B|A" and not to a set.
				if (activityId != lastId)
				{
					tempVariantArray.Add(activityId);
					stringBuilderColapsed.Append($"|{eventRow.Activity}");
				}
			}
			lastId = activityId;
			if (!distinctActivitySet.Contains(eventRow.Activity))
			{
				distinctActivitySet.Add(eventRow.Activity);
			}
		}

		// build alphabetical-sorted array of distinct activity names — this drives both the
		// ActivitiesUsedArray property and the legacy "|"-joined ActivitiesUsed string.
		if (distinctActivitySet.Count > 0)
		{
			// Order() on strings uses the default comparer, so this is a culture-sensitive sort;
			// the set itself compares with the invariant culture.
			_activitiesUsedArray = distinctActivitySet.Order().ToArray();
			StringBuilder actUsedBuilder = new StringBuilder();
			actUsedBuilder.Append($"{_activitiesUsedArray[0]}");
			for (int i = 1; i < _activitiesUsedArray.Length; i++)
			{
				actUsedBuilder.Append($"|{_activitiesUsedArray[i]}");
			}
			_activitiesUsed = actUsedBuilder.ToString();
		}

		// With no events the distinct count is zero while _activitiesUsed stays null, so
		// ActivitiesUsed calls CalculateVariant again on every read and returns "".
		_numberOfDistinctActivities = distinctActivitySet.Count;
		_variant = stringBuilder.ToString();
		_variantFullString = stringBuilderFullString.ToString();
		_variantColapsedArray = tempVariantArray.ToArray();
		_variantColapsedFullString = stringBuilderColapsed.ToString();
		_variantRLE = BuildVariantRLE(events);
	}

	private string BuildVariantRLE(SuperEventRow[] eventArray, int maxSegments = 50)
	{
		if (eventArray.Length == 0)
			return "";

		StringBuilder sb = new StringBuilder();
		string? currentActivity = null;
		int count = 0;
		int segmentsWritten = 0;
		int totalEvents = eventArray.Length;

		for (int i = 0; i < eventArray.Length; i++)
		{
			string activityName = eventArray[i].Activity;

			// Grouping is by activity name only, so adjacent events with different activity IDs
			// but the same name merge into one segment.
			if (activityName == currentActivity)
			{
				count++;
			}
			else
			{
				if (currentActivity != null)
				{
					// Once maxSegments groups are written, the rest of the case is summarised as a
					// count, so the string length stays bounded for long cases.
					if (segmentsWritten >= maxSegments)
					{
						// The group being closed has count events ending just before i, so the
						// unwritten events number (totalEvents - i) + count. Example: 60 events,
						// cap reached at i=55 with count=3 gives "...(8 more)".
						int remaining = totalEvents - i + count;
						sb.Append($"|...({remaining} more)");
						return sb.ToString();
					}

					if (segmentsWritten > 0)
						sb.Append('|');

					sb.Append(currentActivity);
					if (count > 1)
						sb.Append($"({count})");
					segmentsWritten++;
				}

				currentActivity = activityName;
				count = 1;
			}
		}

		// Write the final group
		if (currentActivity != null)
		{
			// Here the cap is already reached, so the final group's events are reported as the
			// remainder instead of being written.
			if (segmentsWritten >= maxSegments)
			{
				sb.Append($"|...({count} more)");
			}
			else
			{
				if (segmentsWritten > 0)
					sb.Append('|');

				sb.Append(currentActivity);
				if (count > 1)
					sb.Append($"({count})");
			}
		}

		return sb.ToString();
	}

	public double? ForceToDouble(SuperColumn column, TimeSpanDurationTypeEnum timeSpanDurationType = TimeSpanDurationTypeEnum.Minutes)
	{
		if (column == null)
		{
			return null;
		}

		switch (column.DataType)
		{
			case TypeEnum.Int32:
				var intValue = GetValue(column.ColumnName) as int?;
				if (intValue.HasValue)
				{
					return (double)intValue.Value;
				}
				break;

			case TypeEnum.Int64:
				var longValue = GetValue(column.ColumnName) as long?;
				if (longValue.HasValue)
				{
					return (double?)longValue.Value;
				}
				break;

			case TypeEnum.Single:
				var singleValue = GetValue(column.ColumnName) as float?;
				if (singleValue.HasValue)
				{
					return (double)singleValue.Value;
				}
				break;

			case TypeEnum.Double:
				var decimalValue = GetValue(column.ColumnName) as double?;
				if (decimalValue.HasValue)
				{
					return decimalValue.Value;
				}
				break;

			case TypeEnum.TimeSpan:
				var timeSpanValue = GetValue(column.ColumnName) as TimeSpan?;
				if (timeSpanValue.HasValue)
				{
					// TimeSpan values are converted to a number in the requested unit, minutes by
					// default.
					return timeSpanValue.Value.GetTimeValueByType(timeSpanDurationType);
				}
				break;
		}

		return null;
	}

	public TimeSpan GetCaseDuration()
	{
		// A case without events has zero duration, so the start and end calculations are never
		// reached for it.
		if (!Events.Any())
		{
			return TimeSpan.Zero;
		}

		DateTime endTime = CalcCaseEndTime();
		DateTime startTime = CalcCaseStartTime();

		var log = GetLog();

		var duration = WorkingCalendarCalculator.CalculateExactDuration(startTime, endTime, log);

		// A negative result from the calculator is clamped to zero.
		if (duration < TimeSpan.Zero)
		{
			duration = TimeSpan.Zero;
		}

		return duration;
	}

	public TimeSpan GetCaseDuration(bool? useWorkingCalendarOverride)
	{
		if (!Events.Any())
		{
			return TimeSpan.Zero;
		}

		DateTime endTime = CalcCaseEndTime();
		DateTime startTime = CalcCaseStartTime();

		var log = GetLog();

		// Unlike the method above, this passes the override to CalculateDuration, so the working
		// calendar can be forced on or off for this call.
		var duration = WorkingCalendarCalculator.CalculateDuration(startTime, endTime, log, useWorkingCalendarOverride);

		if (duration < TimeSpan.Zero)
		{
			duration = TimeSpan.Zero;
		}

		return duration;
	}

	public bool HasActivity(string activityName)
	{
		return Events.Where(e => e.Activity == activityName).Any();
	}

	#endregion

	/// <summary>
	/// Gets the variant of the case
	/// </summary>
	public string Variant
	{
		get
		{
			// An empty _variant also marks "not calculated", so a case with no events stays "" and
			// is never recalculated here.
			if (string.IsNullOrEmpty(_variant) && EventCount > 0)
			{
				// worst case scenario, let's calculate the variant if it is not done already.
				CalculateVariant();
			}
			return _variant;
		}
	}

	/// <summary>
	/// Gives you the integer array position of the variant
	/// </summary>
	public int[] VariantArray
	{
		get
		{
			if (_variantArray == null)
			{
				// worst case scenario, let's calculate the variant if it is not done already.
				CalculateVariant();
			}

			return _variantArray;
		}
	}

	/// <summary>
	/// The name of this variant
	/// </summary>
	public string? VariantName => CalculateVariantName() as string;

	/// <summary>
	/// The full activity string values for this variant.
	/// </summary>
	public string VariantFullString
	{
		get
		{
			// The check is on _variantArray because CalculateVariant sets all variant fields
			// together.
			if (_variantArray == null)
			{
				// worst case scenario, let's calculate the variant if it is not done already.
				CalculateVariant();
			}

			return _variantFullString;
		}
	}

	/// <summary>
	/// Gets the colapsed variant for the case
	/// </summary>
	public int[] VariantColapsedArray
	{
		get
		{
			if (_variantColapsedArray == null)
			{
				CalculateVariant();
			}

			return _variantColapsedArray;
		}
	}

	public string VariantColapsedFullString
	{
		get
		{
			if (_variantColapsedArray == null)
			{
				CalculateVariant();
			}

			return _variantColapsedFullString;
		}
	}

	/// <summary>
	/// The run-length encoded variant based on activity names only (e.g. Create|Edit(6)|Done).
	/// </summary>
	public string VariantRLE
	{
		get
		{
			if (_variantRLE == null)
			{
				CalculateVariant();
			}

			return _variantRLE;
		}
	}

	public string CaseIdString
	{
		get
		{
			// The case ID is cached after the first successful read; later changes to the column
			// are not seen.
			if (_CaseIdString != null)
			{
				return _CaseIdString;
			}

			var log = GetLog();
			if (log == null)
			{
				throw new ArgumentNullException("log == null");
			}

			if (log.CaseTable.CaseIdColumnName == null)
			{
				throw new ArgumentNullException("log.CaseTable.CaseIdColumnName == null");
			}

			var value = GetValue(log.CaseTable.CaseIdColumnName);
			if (value == null)
			{
				throw new ArgumentNullException("GetValue(log.CaseTable.CaseIdColumnName) is null");
			}
			// Only string case IDs are accepted; any other type throws below.
			_CaseIdString = value as string;

			if (_CaseIdString == null)
			{
				throw new ArgumentException("Invalid CaseId column type");
			}

			return _CaseIdString;
		}
	}

	private readonly List<int> _eventRowIndexList;

	private string _variant = "";

	private readonly List<SuperConformanceIssue> _conformanceIssueList = new List<SuperConformanceIssue>();
	private int[] _variantArray;

	private string _variantFullString;

	private int[] _variantColapsedArray;

	private string _variantColapsedFullString;

	private string _variantRLE;

	private bool? _isActivityRepeated;

	private int? _numberOfResources;

	private string _activitiesUsed;

	private string[] _activitiesUsedArray = System.Array.Empty<string>();

	private int? _numberOfDistinctActivities;

	private SuperEventRow[] _events;

	private Dictionary<int, int> _eventPositionLookup;

	private List<SuperEventRow> _prebuiltEvents;

	private SuperEventRow[] _endTimeOrderEvents;

	private string _CaseIdString;

	private int? _internalCaseId;


	/// <summary>
	/// Sets the cached internal case ID for bulk loading scenarios.
	/// </summary>
	public void SetCachedInternalCaseId(int value)
	{
		_internalCaseId = value;
	}

}
