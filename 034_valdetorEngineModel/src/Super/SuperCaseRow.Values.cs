/*
 * Supplies the case-level values of one case row: stored column values read from Table at
 * RowIndex, values calculated from the case's Events, the log and the conformance issue list, and
 * event values collected into a single case value. GetValue is the entry point, and it sends
 * calculated columns to GetCalculatedValue, which picks a calculation by column name. Several
 * results are cached in fields after their first use, so later reads return the first result.
 * Equals and GetHashCode both use CaseIdString, so two rows for the same case id compare equal and
 * hash alike. Throughout, the order of Events is taken as the case's order, so first and last mean
 * first and last in that array.
 */
using System;
using System.Linq;
using System.Text;
using valdetor.Engine.Types;
using valdetor.SuperLogging;

namespace valdetor.Engine.Model.Super
{
    public sealed partial class SuperCaseRow : SuperRow, IEquatable<SuperCaseRow>
    {
        /// <summary>
        /// Computed once and kept in _internalCaseId. The column named by the log's case table
        /// decides the path: an Unknown type stores the raw cell value, Int32 or Int64 goes through
        /// GetValue and is cast to int, and any other type throws.
        /// </summary>
        public int InternalCaseId
        {
            get
            {
                if (_internalCaseId.HasValue)
                {
                    return _internalCaseId.Value;
                }

                // The log is needed to find which column holds the case id, so a row without a log
                // cannot produce an id.
                var log = GetLog();

                if (log == null)
                {
                    throw new ArgumentNullException("log == null");
                }

                System.ArgumentNullException.ThrowIfNull(log.CaseTable.CaseIdColumnName, "log.CaseTable.CaseIdColumnName");
                var caseIdColumn = Table.GetColumn(log.CaseTable.CaseIdColumnName);

                if (caseIdColumn.DataType == TypeEnum.Unknown)
                {
                    _internalCaseId = (dynamic)GetRawValue(log.CaseTable.CaseIdColumnName);
                }
                else if ((caseIdColumn.DataType == TypeEnum.Int32) || (caseIdColumn.DataType == TypeEnum.Int64))
                {
                    _internalCaseId = (int)(dynamic)GetValue(log.CaseTable.CaseIdColumnName);
                }
                else
                {
                    throw new ArgumentException("Invalid Internal CaseId column type");
                }

                System.ArgumentNullException.ThrowIfNull(_internalCaseId, "_internalCaseId");

                return _internalCaseId.Value;
            }
        }

        /// <summary>
        /// Collects the non-null values of the column across all events and takes the largest with
        /// the default object comparer, so the values must be comparable with each other. If no
        /// event has a value, the result is null.
        /// </summary>
        public object GetMaxActivityValue(string eventName)
        {
            return Events.Select(e => new { e, value = e.GetValue(eventName) }).Where(a => a.value !=null).Select(a => a.value).Max(p => p);
        }

        /// <summary>
        /// Identity is the case id text alone, which keeps it consistent with GetHashCode.
        /// </summary>
        public bool Equals(SuperCaseRow other)
        {
            if (other == null)
            {
                return false;
            }

            return CaseIdString == other.CaseIdString;
        }
        /// <summary>
        /// A null column name or a name the table does not know yields null instead of an
        /// exception. Calculated columns have no stored cell, so they are computed on demand. Every
        /// other column is read from the table at this row's index.
        /// </summary>
        public override dynamic GetValue(string columnName)
        {
            if (columnName == null)
            {
                return null;
            }

            var column = Table.GetColumnOrNull(columnName);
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

        /// <summary>
        /// The typed getters below use "as", so a value of another type gives null instead of
        /// throwing; for example, an Int64 value read through GetInt32 returns null.
        /// </summary>
        public DateTime? GetDateTime(string columnName)
        {
            return GetValue(columnName) as DateTime?;
        }

        public string GetString(string columnName)
        {
            return GetValue(columnName) as string;
        }

        public Int32? GetInt32(string columnName)
        {
            return GetValue(columnName) as Int32?;
        }

        public bool? GetBoolean(string columnName)
        {
            return GetValue(columnName) as bool?;
        }

        public float? GetFloat(string columnName)
        {
            return GetValue(columnName) as float?;
        }

        public double? GetValueConvertedToDouble(string columnName)
        {
            var value = GetValue(columnName);
            if (value == null)
            {
                return null;
            }

            return Convert.ToDouble((dynamic)value);
        }

        /// <summary>
        /// Returns null for any name with no case. The distinct-activity, activities-used,
        /// resource-count and repetition values are cached in fields after their first calculation,
        /// so they are not recomputed on later reads.
        /// </summary>
        public object GetCalculatedValue(string columnName)
        {
            switch (columnName)
            {
                case CaseStartTimeColumnName:
                    return CalcCaseStartTime();

                case CaseStartYearName:
                    return CalcCaseStartYear();

                case CaseEndTimeColumnName:
                    return CalcCaseEndTime();

                case CaseDurationName:
                    return GetCaseDuration();

                case NumberOfActivitiesName:
                    return CalcNumberOfActivities();

                case NumberOfDistinctActivitiesName:
                    // When the field is still null, CalculateVariant is run first and the field is
                    // read afterwards.
                    if (_numberOfDistinctActivities == null)
                    {
                        CalculateVariant();
                    }

                    return _numberOfDistinctActivities;

                case ActivitiesUsedName:
                    if (_activitiesUsed == null)
                    {
                        CalculateVariant();
                    }

                    return _activitiesUsed;

                case FirstResourcesName:
                    return CalcFirstResource();

                case LastResourcesName:
                    return CalcLastResource();

                case NumberOfResourcesName:
                    if (_numberOfResources == null)
                    {
                        // The object result is stored in the field through dynamic, which lets the
                        // assignment pass the compiler.
                        _numberOfResources = (dynamic)CalcNumberOfResources();
                    }

                    return _numberOfResources;

                case CaseStartMonthName:
                    return CalculateCaseStartMonth();

                case CaseStartMonthNumberName:
                    return CalculateCaseStartMonthNumber();

                case CaseStartDayNumberName:
                    return CalculateCaseStartDayNumber();

                case CaseStartQuarterName:
                    return CalculateCaseStartQuarter();

                case CaseWithRepetitionName:
                    if (_isActivityRepeated == null)
                    {
                        _isActivityRepeated = CalculateDoesCaseHaveRepeatingActivities();
                    }

                    return _isActivityRepeated;

                case CaseStartActivity:
                    return CalculateCaseStartActivity();

                case CaseEndActivity:
                    return CalculateCaseEndActivity();

                case VariantFullText:
                    return VariantFullString;

                case VariantColapsed:
                    return VariantColapsedFullString;

                case VariantRLEColumn:
                    return VariantRLE;

                case VariantNameColumn:
                    return CalculateVariantName();

                case VariantGroupNameColumn:
                    return CalculateVariantGroupName();

                case VariantDeviationNoteColumn:
                    return CalculateVariantDeviationNote();

                case ConformanceIssueName:
                    return CalculateConformanceIssueValue();

                case ConformanceIssueCountName:
                    return CalculateConformanceIssueCountValue();

                case ConformanceIssueSeverityName:
                    return CalculateNonConformSeverityName();

                case ConformanceVariant:
                    return CalculateConformanceVariant();

                case ConformanceVariantGroup:
                    return CalculateConformanceVariantGroup();

                case LongDurationColumnName:
                    return CalculateLongDuration();
            }

            return null;
        }

        /// <summary>
        /// A case counts as long when its duration is above the log-wide mean plus one standard
        /// deviation. For example, with a mean of 60 minutes and a deviation of 30, the threshold
        /// is 90, so a 100-minute case gives true and an 80-minute case gives false. Without a log
        /// the answer is null.
        /// </summary>
        public bool? CalculateLongDuration()
        {
            var log = GetLog();
            if (log != null)
            { 
                var mean = log.CaseView.GetCaseDurationMean();
                var stdDev = log.CaseView.GetCaseDurationStdev();
                var longThreshold = mean.TotalMinutes + stdDev.TotalMinutes;
                return GetCaseDuration().TotalMinutes > longThreshold;
            }

            return null;
        }

        /// <summary>
        /// Returns null when the log defines no resource column. Otherwise it returns the first
        /// non-null resource in event order, skipping events that have none.
        /// </summary>
        public string CalcFirstResource()
        {
            if (GetLog().EventTable.ResourceColumnName == null)
            {
                return null;
            }

            var resources = Events.Select(e => new { e, value = e.Resource }).Where(a => a.value != null).Select(a => a.value);

            if (resources.Any())
            {
                return resources.First();
            }

            return null;
        }

        /// <summary>
        /// Same rules as CalcFirstResource, but it returns the last non-null resource in event
        /// order.
        /// </summary>
        public string CalcLastResource()
        {
            if (GetLog().EventTable.ResourceColumnName == null)
            {
                return null;
            }

            var resources = Events.Select(e => new { e, value = e.Resource }).Where(a => a.value != null).Select(a => a.value);

            if (resources.Any())
            {
                return resources.Last();
            }

            return null;
        }

        /// <summary>
        /// Joins each distinct rule group name with "|" in the order the groups first appear. With
        /// no issues the text is "No Issues" and not an empty string.
        /// </summary>
        private string CalculateConformanceVariantGroup()
        {
            var ruleGroups = new StringBuilder();

            foreach (var issue in _conformanceIssueList.DistinctBy(p => p.RuleGroupName))
            {
                if (ruleGroups.Length > 0)
                {
                    ruleGroups.Append("|");
                }

                ruleGroups.Append($"{issue.RuleGroupName}");
            }

            if (ruleGroups.Length == 0)
            {
                return "No Issues";
            }

            return ruleGroups.ToString();
        }

        /// <summary>
        /// Builds the same kind of text from rule names. For example, issues named A, B, A give
        /// "A|B".
        /// </summary>
        private string CalculateConformanceVariant()
        {
            var ruleNames = new StringBuilder();

            foreach (var issue in _conformanceIssueList.DistinctBy(p => p.RuleName))
            {
                if (ruleNames.Length > 0)
                {
                    ruleNames.Append("|");
                }
                
                ruleNames.Append($"{issue.RuleName}");
            }

            if (ruleNames.Length == 0)
            {
                return "No Issues";
            }

            return ruleNames.ToString();
        }

        /// <summary>
        /// Start and end activities are simply the first and last events in array order.
        /// </summary>
        private object CalculateCaseStartActivity()
        {
            return Events.First().Activity;
        }
        
        private object CalculateCaseEndActivity()
        {
            return Events.Last().Activity;
        }

        /// <summary>
        /// Picks the issue with the highest Severity, ranked by its integer value, and returns that
        /// severity as text. With no issues the result is null.
        /// </summary>
        private string CalculateNonConformSeverityName()
        {
            if (_conformanceIssueList.Count == 0)
            {
                return null;
            }

            var most = _conformanceIssueList.OrderByDescending(p => (int)p.Severity).FirstOrDefault()?.Severity;

            if (most.HasValue)
            {
                return most.ToString();
            }

            return null;
        }
        private int CalculateConformanceIssueCountValue()
        {
            return _conformanceIssueList.Count;
        }

        private bool CalculateConformanceIssueValue()
        {
            return _conformanceIssueList.Count > 0;
        }

        /// <summary>
        /// The three variant lookups below find this case's variant by its full variant string in
        /// the log's variant list. Each returns null when that variant has no entry.
        /// </summary>
        private object CalculateVariantGroupName()
        {
            var variant = GetLog().VariantInfoList.GetVariantInfo(VariantFullString);

            if (variant != null)
            {
                return variant.VariantGroupname;
            }

            return null;
        }
        private object CalculateVariantName()
        {
            var variant = GetLog().VariantInfoList.GetVariantInfo(VariantFullString);

            if (variant != null)
            {
                return variant.VariantName;
            }

            return null;
        }

        private object CalculateVariantDeviationNote()
        {
            var variant = GetLog().VariantInfoList.GetVariantInfo(VariantFullString);

            if (variant != null)
            {
                return variant.ConformanceNotes;
            }

            return null;
        }

        /// <summary>
        /// The clone reads the same table row, and each conformance issue is added to it again
        /// through AddConformanceIssue, so both rows list the same issue objects.
        /// </summary>
        public SuperCaseRow Clone()
        {
            var clone = new SuperCaseRow(Table, RowIndex);
            foreach (var issue in _conformanceIssueList)
            {
                clone.AddConformanceIssue(issue);
            }

            return clone;
        }

        /// <summary>
        /// Groups events by activity and reports whether any group holds more than one event. For
        /// example, A, B, A gives true and A, B, C gives false.
        /// </summary>
        private bool? CalculateDoesCaseHaveRepeatingActivities()
        {
            var result =
                from e in Events
                group e by e.Activity into grp
                where grp.Count() > 1
                select grp.Count();

            return result.Any();
        }

        /// <summary>
        /// Maps months 1 to 12 onto quarters 1 to 4. For example, May (5) gives (4 / 3) + 1 = 2, so
        /// "Quarter 2", and December (12) gives 11 / 3 + 1 = 4. A case with no events starts at
        /// DateTime.MinValue, which is month 1, so it falls in "Quarter 1".
        /// </summary>
        private object CalculateCaseStartQuarter()
        {
            var start = CalcCaseStartTime();
            var startMonthNumber = start.Month;

            var quarterMonth = ((startMonthNumber - 1) / 3) + 1;

            return $"Quarter {quarterMonth}";
        }

        /// <summary>
        /// The month comes from the case start time, so a case with no events reports "January".
        /// DateTime.Month always lies from 1 to 12, so the "Unknown" fallback is only reached if
        /// that range changes.
        /// </summary>
        private object CalculateCaseStartMonth()
        {
            var startTime = CalcCaseStartTime();
            var startMonthNumber = startTime.Month;

            switch(startMonthNumber)
            {
                case 1:
                    return "January";
                case 2:
                    return "February";
                case 3:
                    return "March";
                case 4:
                    return "April";
                case 5:
                    return "May";
                case 6:
                    return "June";
                case 7:
                    return "July";
                case 8:
                    return "August";
                case 9:
                    return "September";
                case 10:
                    return "October";
                case 11:
                    return "November";
                case 12:
                    return "December";
            }

            return "Unknown";
        }

        private int? CalcCaseStartYear()
        {
            var startTime = CalcCaseStartTime();
            return startTime.Year;
        }

        private int? CalculateCaseStartMonthNumber()
        {
            var startTime = CalcCaseStartTime();
            return startTime.Month;
        }

        private int? CalculateCaseStartDayNumber()
        {
            var startTime = CalcCaseStartTime();
            return startTime.Day;
        }

        /// <summary>
        /// Counts the distinct non-null resources across events. An empty case gives 0, and any
        /// exception is logged and also gives 0.
        /// </summary>
        private object CalcNumberOfResources()
        {
            try
            {
                var resources = Events.Where(e => e.Resource != null).Select(e => e.Resource);
                if (resources == null) { return 0; }
                if (!resources.Any()) { return 0; }

                return resources.Distinct().Count();
            }
            catch ( Exception ex) { Log.Error(ex, "CalcNumberOfResources Error"); }
            return 0;
        }

        /// <summary>
        /// This is the count of events, not of distinct activities.
        /// </summary>
        private object CalcNumberOfActivities()
        {
            return Events.Length;
        }

        /// <summary>
        /// An empty case returns DateTime.MinValue. When the log records activity start times, the
        /// earliest StartTime among events that have one is used. If the log has no start times, or
        /// no event has one, the first event's TimeRaw is used.
        /// </summary>
        public DateTime CalcCaseStartTime()
        {
            var events = Events;
            if (events.Length == 0)
            {
                return DateTime.MinValue;
            }

            if (GetLog().HasActivityStartTime)
            {
                var startEvents = events.Where(p => p.StartTime != null).ToArray();
                if (startEvents.Length > 0)
                {
                    var start = startEvents.Min(p => p.StartTime);

                    if (start != null)
                    {
                        return start.Value;
                    }
                }
            }

            return events.First().TimeRaw;
        }

        /// <summary>
        /// The end is the last event's TimeRaw and ignores any start times. Like the start, it is
        /// DateTime.MinValue for an empty case.
        /// </summary>
        public DateTime CalcCaseEndTime()
        {
            var events = Events;
            if (events.Length == 0)
            {
                return DateTime.MinValue;
            }

            return events.Last().TimeRaw;
        }

        public override int GetHashCode()
        {
            return CaseIdString.GetHashCode();
        }

        /// <summary>
        /// Scans for the last event whose value is not null and then reads that value again. The
        /// result is null when no event has a value.
        /// </summary>
        public object GetLatestEventValueNotNull( string columnName )
        {
            var eventRow = Events.Where(p => p.GetValue(columnName) != null).LastOrDefault();
            if (eventRow != null)
            {
                return eventRow.GetValue(columnName);
            }

            return null;
        }

        /// <summary>
        /// Events are matched by activity name. First and Last return the value from the first or
        /// last matching event, and that value may itself be null. Any returns the first non-null
        /// value among the matching events. Selection types without a case here return null.
        /// </summary>
        public object GetEventValue(string columnName, string activityName, EventSelectionType selectionType)
        {
            switch (selectionType)
            {
                case EventSelectionType.First:
                    var firstRow = Events.Where(p => p.Activity == activityName).FirstOrDefault();
                    if (firstRow != null)
                    {
                        return firstRow.GetValue(columnName);
                    }

                    return null;

                case EventSelectionType.Last:
                    var lastRow = Events.Where(p => p.Activity == activityName).LastOrDefault();
                    if (lastRow != null)
                    {
                        return lastRow.GetValue(columnName);
                    }

                    return null;

                case EventSelectionType.Any:
                    return Events.Where(p => p.Activity == activityName).Select(p => p.GetValue(columnName)).FirstOrDefault(v => v != null);

                case EventSelectionType.BeforeEvent:
                case EventSelectionType.AfterEvent:
                    // The neighbour of the activity's first event in the case's event order.
                    var at = Array.FindIndex(Events, p => p.Activity == activityName);
                    var index = at + (selectionType == EventSelectionType.BeforeEvent ? -1 : 1);
                    // FindIndex gives -1 when no event matches, so the at >= 0 check keeps a
                    // missing activity from reading Events[0] through AfterEvent. The bounds check
                    // turns "before the first event" and "after the last event" into null.
                    return at >= 0 && index >= 0 && index < Events.Length ? Events[index].GetValue(columnName) : null;
            }

            return null;
        }
        /// <summary>
        /// Unlike GetEventValue, only matching events with a non-null value are considered here. So
        /// First and Last skip empty cells, and the aggregates ignore missing values.
        /// </summary>
        public object GetEventValueAsCaseValue(string columnName, string activityName, EventSelectionType selectionType)
        {
            switch (selectionType)
            {
                case EventSelectionType.First:
                    var firstRow = Events.Where(p => ( p.GetValue(columnName) != null) && (p.Activity == activityName)).FirstOrDefault();
                    if (firstRow != null)
                    {
                        return firstRow.GetValue(columnName);
                    }

                    return null;

                case EventSelectionType.Last:
                    var lastRow = Events.Where(p => (p.GetValue(columnName) != null) && (p.Activity == activityName)).LastOrDefault();
                    if (lastRow != null)
                    {
                        return lastRow.GetValue(columnName);
                    }

                    return null;

                // With no matching events the seed 0 is returned. For example, int values 2 and 3
                // give 5.
                case EventSelectionType.Sum:
                    var sumList = Events.Where(p => (p.GetValue(columnName) != null) && (p.Activity == activityName));
                    if (sumList != null)
                    {
                        // Values are summed through dynamic, so the total keeps their numeric type.
                        // Averages are taken over the values converted to double.
                        return sumList.Aggregate<SuperEventRow, dynamic>(0, (acc, p) => acc + p.GetValue(columnName));
                    }

                    return null;

                // An empty selection returns null instead of an average. For example, values 2 and
                // 3 give 2.5.
                case EventSelectionType.Average:
                    var avgList = Events.Where(p => (p.GetValue(columnName) != null) && (p.Activity == activityName));
                    if (avgList.Any())
                    {
                        return avgList.Average(p => Convert.ToDouble((object)p.GetValue(columnName)));
                    }

                    return null;

                // Min and Max compare the values as objects with the default comparer, so mixed
                // value types in one column must be comparable with each other.
                case EventSelectionType.Min:
                    var minList = Events.Where(p => (p.GetValue(columnName) != null) && (p.Activity == activityName));
                    if (minList != null)
                    {
                        return minList.Min(p => p.GetValue(columnName));
                    }

                    return null;

                case EventSelectionType.Max:
                    var maxList = Events.Where(p => (p.GetValue(columnName) != null) && (p.Activity == activityName));
                    if (maxList != null)
                    {
                        return maxList.Max(p => p.GetValue(columnName));
                    }

                    return null;

            }

            return null;
        }
	}
}
