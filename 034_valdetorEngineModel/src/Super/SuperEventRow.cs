/*
 * Wraps one row of a log's event table and exposes its time, activity, resource, start time,
 * duration and expected order by reading columns whose names are configured on the owning log's
 * EventTable. GetValue routes any column flagged IsCalculated to GetCalculatedValue. That method
 * derives idle times, the position relative to the case, and activity estimates from this row, its
 * neighbours in the attached case and the log's activity info. The idle and relative values throw
 * ArgumentNullException when Case is unset, so a case must be attached through the three-argument
 * constructor or the Case setter first. The internal case id is cached in a field that
 * SetInternalCaseId keeps in step with the InternalCaseId column.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// The SuperEventRow class represents a single row in the Log Event table, it also contains a reference to the SuperCaseRow the event is part of
    /// </summary>
    public sealed class SuperEventRow : SuperRow
    {
        /// <summary>
        /// Names of calculated columns; GetCalculatedValue matches these exact strings and returns
        /// null for any other calculated column name.
        /// </summary>
        public const string TimeOfDayName = "~calc~TimeOfDay";

        public const string DayOfWeekName = "~calc~DayOfWeek";

        public const string EstimateTimeName = "~calc~EstimateTime";

        public const string EstimateCostName = "~calc~ActivityCost";

        public const string ActivityDurationName = "~calc~ActivityDuration";

        public const string IdleTimeName = "~calc~IdleTime";

        public const string IdleTimeAfterName = "~calc~IdleTimeAfter";

        public const string RelativeStartTimeName = "~calc~RelativeStartTime";

        public const string RelativeEndTimeName = "~calc~RelativeEndTime";

        /// <summary>
        /// Cache for InternalCaseId; null means it has not been read yet or was cleared, so the
        /// getter falls back to the InternalCaseId column.
        /// </summary>
        private int? _internalCaseId = null;

        /// <summary>
        /// The case for the event, this is do to performance reasons can be null, do not use.
        /// </summary>
        public SuperCaseRow Case { get; set; }

        /// <summary>
        /// Gets the case for the event
        /// </summary>
        /// <returns>The case this event is part of</returns>
        public SuperCaseRow GetCase()
        {
            // Unlike reading the Case property, which may be null, this throws when no case is
            // attached.
            ArgumentNullException.ThrowIfNull(Case, "Case");
            return Case!;
        }

        /// <summary>
        /// Gets the log for the event
        /// </summary>
        /// <returns>The log this event is part of</returns>
        public SuperLog GetLog()
        {
            // Both the table and its log must be present, since the configured column names used
            // throughout this class come from the log's EventTable.
            ArgumentNullException.ThrowIfNull(Table, "Table");
            ArgumentNullException.ThrowIfNull(Table.Log, "Table.Log");
            return Table.Log;
        }

        /// <summary>
        /// Returns the time for the event
        /// </summary>
        public DateTime Time
        {
            get
            {
                // Unlike TimeRaw, no null check comes before the cast, so a missing time value
                // makes the cast itself fail.
                SuperLog log = GetLog();

                string? timeColumnName = log.EventTable.TimeColumnName;
                if (string.IsNullOrEmpty(timeColumnName))
                {
                    throw new ArgumentNullException("Table.Log.TimeColumnName");
                }
                return (DateTime)GetValue(timeColumnName);
            }
        }

        /// <summary>
        /// Compares each Data-type column except InternalEventIndex, reading both rows through
        /// GetValue with this row's column list, and returns false at the first difference;
        /// calculated and other column types are skipped.
        /// </summary>
        public bool Equal( SuperEventRow e)
        {
            foreach (SuperColumn column in Table.ColumnList)
            {
                if ((column.ColumnName != "InternalEventIndex") && (column.ColumnType == SuperColumnType.Data))
                    if (GetValue(column.ColumnName) != e.GetValue(column.ColumnName))
                        return false;
            }
            return true;
        }

        public DateTime TimeRaw
        {
            get
            {
                SuperLog log = GetLog();

                string? timeColumnName = log.EventTable.TimeColumnName;
                if (string.IsNullOrEmpty(timeColumnName))
                {
                    throw new ArgumentNullException("Table.Log.TimeColumnName");
                }
                var raw = GetValue(timeColumnName);
                if (raw == null)
                {
                    // The time column must hold a value; a null here throws rather than being
                    // cast.
                    throw new ArgumentNullException("Time Column [{log.EventTable.TimeColumnName}] is null");
                }

                return (DateTime)raw;
            }
        }

        /// <summary>
        /// Returns the cached id when set; otherwise reads the InternalCaseId column and caches it
        /// only when it is an int, so a null or non-int value returns null and is read again on the
        /// next call.
        /// </summary>
        public int? InternalCaseId
        {
            get
            {
                if (_internalCaseId != null)
                {
                    return _internalCaseId.Value;
                }

                SuperLog log = GetLog();
                var internalCaseId = GetValue("InternalCaseId") as int?;
                if (internalCaseId == null)
                {
                    return null;
                }

                _internalCaseId = internalCaseId.Value;

                return _internalCaseId!.Value;
            }
        }

        /// <summary>
        /// Writes the column and the cache together so the two cannot disagree; passing null clears
        /// both.
        /// </summary>
        public void SetInternalCaseId(int? internalCaseId)
        {
            if (internalCaseId == null)
            {
                _internalCaseId = null;
                SetValue("InternalCaseId", null);
                return;
            }

            SetValue("InternalCaseId", internalCaseId!);
            _internalCaseId = internalCaseId!;
        }

        public void HideThisEvent()
        {
            // Uses -1 as the internal case id, written to both the column and the cache.
            SetInternalCaseId(-1);
        }

        /// <summary>
        /// Throws when no activity column is configured or when the value is null or not a string;
        /// the message includes RowIndex so the offending row can be found.
        /// </summary>
        public string Activity
        {
            get
            {
                SuperLog log = GetLog();

                string? activityColumnName = log.EventTable.ActivityColumnName;
                if (string.IsNullOrEmpty(activityColumnName))
                {
                    throw new ArgumentNullException("ActivityColumnName can't be null");
                }
                string? activity = GetValue(activityColumnName) as string;

                #pragma warning disable CS8073 // The result of the expression is always the same since this value is never equal to 'null'
                if (activity == null)
                {
                    throw new ArgumentNullException($"The column '{activityColumnName}' can't have empty values. Row Index: {RowIndex}");
                }
                #pragma warning restore CS8073

                return activity;
            }
        }

        public int ActivityCacheIndex
        {
            get
            {
                SuperLog log = GetLog();

                if (string.IsNullOrEmpty(log.EventTable.ActivityColumnName))
                {
                    throw new ArgumentNullException("Table.Log.ActivityColumnName == null");
                }

                // Reads through GetRawValue rather than GetValue, so calculated-column routing
                // does not apply here.
                return GetRawValue(log.EventTable.ActivityColumnName);
            }
        }

        /// <summary>
        /// Converts a numeric column value to double according to the column's DataType, for
        /// example an Int32 value of 42 becomes 42.0. TimeSpan values go through TimeSpanHelper
        /// with timeSpanDurationType, which defaults to total seconds. A null column, a null value,
        /// a value whose boxed type fails the matching as-cast, or any other DataType gives null.
        /// </summary>
        public double? ForceToDouble(SuperColumn column, TimeSpanDurationTypeEnum timeSpanDurationType = TimeSpanDurationTypeEnum.TIMESPANDURATIONTYPE_TOTALSECONDS)
        {
            if (column == null)
            {
                return null;
            }

            switch (column.DataType)
            {
                case TypeEnum.Int32:
                    int? value = GetValue(column.ColumnName) as int?;
                    if (value != null)
                    {
                        return (double)value!;
                    }
                    break;

                case TypeEnum.Int64:
                    long? longValue = GetValue(column.ColumnName) as long?;
                    if (longValue != null)
                    {
                        return (double)longValue;
                    }
                    break;

                case TypeEnum.Single:
                    float? floatValue = GetValue(column.ColumnName) as float?;
                    if (floatValue != null)
                    {
                        return (double)floatValue;
                    }
                    break;

                case TypeEnum.Double:
                    double? doubleValue = GetValue(column.ColumnName) as double?;
                    if (doubleValue != null)
                    {
                        return doubleValue!.Value;
                    }
                    break;

                case TypeEnum.TimeSpan:
                    TimeSpan? timeSpanValue = GetValue(column.ColumnName) as TimeSpan?;
                    if (timeSpanValue != null)
                    {
                        return TimeSpanHelper.GetTimeValueByType(timeSpanValue.Value, timeSpanDurationType);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Optional: null when no resource column is configured or the value is not a string.
        /// </summary>
        public string? Resource
        {
            get
            {
                SuperLog log = GetLog();

                string? resourceColumnName = log.EventTable.ResourceColumnName;
                if (string.IsNullOrEmpty(resourceColumnName))
                {
                    return null;
                }
                return GetValue(resourceColumnName) as string;
            }
        }

        /// <summary>
        /// Null when no start time column is configured or the value is not a DateTime.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                SuperLog log = GetLog();

                string? startTimeColumnName = log.EventTable.StartTimeColumnName;
                if (string.IsNullOrEmpty(startTimeColumnName))
                {
                    return null;
                }
                DateTime? time = GetValue(startTimeColumnName) as DateTime?;
                return time;
            }
        }

        /// <summary>
        /// Runs from the start time column to the main time column, which acts as the end. It is
        /// computed by WorkingCalendarCalculator.CalculateExactDuration with the log passed in. It
        /// is null when no start column is configured or either value is missing.
        /// </summary>
        public TimeSpan? Duration
        {
            get
            {
                SuperLog log = GetLog();

                string? startTimeColumnName = log.EventTable.StartTimeColumnName;
                if (string.IsNullOrEmpty(startTimeColumnName))
                {
                    return null;
                }
                DateTime? startTime = GetValue(startTimeColumnName) as DateTime?;
                DateTime? endTime = GetValue(log.EventTable.TimeColumnName!) as DateTime?;

                if (startTime == null || endTime == null)
                {
                    return null;
                }

                TimeSpan times = WorkingCalendarCalculator.CalculateExactDuration(startTime!.Value, endTime!.Value, log);

                return times;
            }
        }

        /// <summary>
        /// Defaults to 0 when no expected-order column is configured or its value is null. The
        /// unboxing cast requires the value to be stored as a float. SuperEventRowComparer uses
        /// this as the tiebreak between events.
        /// </summary>
        public float ExpectedOrder
        {
            get
            {
                SuperLog log = GetLog();

                string? expectedOrderColumnName = log.EventTable.ExpectedOrderColumnName;
                if (string.IsNullOrEmpty(expectedOrderColumnName))
                {
                    return 0;
                }
                var raw = GetValue(expectedOrderColumnName);
                if (raw == null)
                {
                    return 0;
                }
                return (float)raw;
            }
        }

        public SuperEventRow(SuperTable table, int rowIndex)
            : base(table, rowIndex)
        {
        }

        /// <summary>
        /// Attaches the case and copies its InternalCaseId into the cache, so the getter does not
        /// need to read the column.
        /// </summary>
        public SuperEventRow(SuperTable table, int rowIndex, SuperCaseRow curCase)
            : base(table, rowIndex)
        {
            Case = curCase;
            _internalCaseId = curCase.InternalCaseId;
        }

        /// <summary>
        /// A null name or an unknown column yields null instead of throwing. Calculated columns are
        /// computed on every call; all others are read from the table at this RowIndex.
        /// </summary>
        public override dynamic GetValue(string columnName)
        {
            if (columnName == null)
            {
                return null;
            }

            SuperColumn? column = Table.GetColumnOrNull(columnName);
            if (column == null)
            {
                return null;
            }

            if (column.IsCalculated)
            {
                return GetCalculatedValue(columnName);
            }

            return Table.GetValue(RowIndex, columnName);
        }

        public object? GetCalculatedValue(string columnName)
        {
            switch (columnName)
            {
                // Returns the time of day in fractional hours, for example 13:30 gives 13.5f; a
                // timestamp at exactly midnight returns null.
                case SuperEventRow.TimeOfDayName:
                    {
                        SuperLog log = GetLog();
                        DateTime date = (DateTime)GetValue(log.EventTable.TimeColumnName!)!;
                        if (date.TimeOfDay == TimeSpan.Zero)
                        {
                            return null;
                        }
                        return (float)date.TimeOfDay.TotalHours;
                    }

                case SuperEventRow.DayOfWeekName:
                    // Gives the day name as text, for example "Monday".
                    return Time.DayOfWeek.ToString();

                // Looks up the log's ActivityInfoList by this row's Activity; null when the
                // activity has no entry.
                case SuperEventRow.EstimateCostName:
                    {
                        SuperLog log = GetLog();
                        SuperActivityInfo? info = log.ActivityInfoList.FindInfo(Activity);
                        if (info == null)
                        {
                            return null;
                        }
                        return info.EstimatedCost;
                    }

                case SuperEventRow.EstimateTimeName:
                    {
                        SuperLog log = GetLog();
                        SuperActivityInfo? info = log.ActivityInfoList.FindInfo(Activity);
                        if (info == null)
                        {
                            return null;
                        }
                        return info.EstimatedTime;
                    }

                case SuperEventRow.ActivityDurationName:
                    return Duration;

                case SuperEventRow.IdleTimeName:
                    return CalculateIdleTime();

                case SuperEventRow.IdleTimeAfterName:
                    return CalculateIdleTimeAfter();

                case SuperEventRow.RelativeStartTimeName:
                    return CalculateRelativeStartTime();

                case SuperEventRow.RelativeEndTimeName:
                    return CalculateRelativeEndTime();
            }
            return null;
        }

        /// <summary>
        /// Measures the gap from the previous event in the case to this one. The position comes
        /// from Case.GetEventPosition, and an event that is not found or is first (position 0)
        /// returns null. With activity start times, the gap runs from the previous event's TimeRaw
        /// to this event's start. Otherwise it runs between the two TimeRaw values, for example
        /// 10:00 to 10:20 gives 20 minutes before calendar handling.
        /// </summary>
        public TimeSpan? CalculateIdleTime()
        {
            SuperLog log = GetLog();
            ArgumentNullException.ThrowIfNull(Case, "Case");
            int? pos = Case!.GetEventPosition(RowIndex);
            if (pos == null || pos.Value <= 0)
            {
                return null;
            }
            SuperEventRow previousEvent = Case.Events[pos.Value - 1];
            if (log.HasActivityStartTime)
            {
                DateTime? time = GetValue(log.EventTable.StartTimeColumnName!) as DateTime?;
                if (time == null)
                {
                    return null;
                }
                return WorkingCalendarCalculator.CalculateExactDuration(previousEvent.TimeRaw, time.Value, log);
            }
            return WorkingCalendarCalculator.CalculateExactDuration(previousEvent.TimeRaw, TimeRaw, log);
        }

        /// <summary>
        /// Mirrors CalculateIdleTime. With start times, it runs from this event's time to the next
        /// event's StartTime and is null when either is missing. Otherwise it runs between the two
        /// TimeRaw values.
        /// </summary>
        public TimeSpan? CalculateIdleTimeAfter()
        {
            SuperLog log = GetLog();
            ArgumentNullException.ThrowIfNull(Case, "Case");

            int? pos = Case!.GetEventPosition(RowIndex);
            SuperEventRow[] events = Case.Events;
            // The upper bound rejects the last event in the case, so pos + 1 always indexes a
            // valid element.
            if (pos == null || pos.Value < 0 || pos.Value >= events.Length - 1)
            {
                return null;
            }

            SuperEventRow nextEvent = events[pos.Value + 1];
            if (log.HasActivityStartTime)
            {
                DateTime? endTime = GetValue(log.EventTable.TimeColumnName!) as DateTime?;
                if (endTime == null)
                {
                    return null;
                }
                DateTime? startTime = nextEvent.StartTime;
                if (startTime != null)
                {
                    return WorkingCalendarCalculator.CalculateExactDuration(endTime.Value, startTime.Value, log);
                }
                return null;
            }

            return WorkingCalendarCalculator.CalculateExactDuration(TimeRaw, nextEvent.TimeRaw, log);
        }

        private object? CalculateRelativeEndTime()
        {
            SuperLog log = GetLog();
            DateTime? endTime = GetValue(log.EventTable.TimeColumnName!) as DateTime?;
            if (endTime == null)
            {
                return null;
            }
            return CalculateRelative(log, endTime.Value);
        }

        private object? CalculateRelativeStartTime()
        {
            SuperLog log = GetLog();
            DateTime? startTime = GetValue(log.EventTable.StartTimeColumnName!) as DateTime?;
            if (startTime == null)
            {
                return null;
            }
            return CalculateRelative(log, startTime.Value);
        }

        /// <summary>
        /// Returns the fraction of the case duration elapsed at time, measured from
        /// Case.CalcCaseStartTime. For example, a 10-hour case with time 4 hours after its start
        /// gives 0.4. A zero case duration returns null instead of dividing by zero.
        /// </summary>
        private object? CalculateRelative(SuperLog log, DateTime time)
        {
            ArgumentNullException.ThrowIfNull(Case, "Case");
            TimeSpan duration = Case!.GetCaseDuration();
            if (duration == TimeSpan.Zero)
            {
                return null;
            }
            TimeSpan elapsedTime = WorkingCalendarCalculator.CalculateExactDuration(Case!.CalcCaseStartTime(), time, log);
            return elapsedTime.TotalMilliseconds * 1.0 / duration.TotalMilliseconds;
        }

        /// <summary>
        /// Builds a new row object over the same table row and case; requires Case, and takes the
        /// cached id from the case rather than from this row's cache.
        /// </summary>
        public SuperEventRow Clone()
        {
            ArgumentNullException.ThrowIfNull(Case, "Case");
            return new SuperEventRow(Table, RowIndex, Case!);
        }
    }
}
