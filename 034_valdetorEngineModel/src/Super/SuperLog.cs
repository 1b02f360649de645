using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using valdetor.Engine.Model.Calendar;
using valdetor.Engine.Types;
using valdetor.Llm.Base;
using valdetor.SuperWriter;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// The event log: a case table, an event table tied to it by the InternalCaseId column, one
    /// string cache shared by all string columns, and the lists of activity, variant, edge and
    /// conformance information. Cases are added with GetNextCase, their events with
    /// GetNextEventRowForACase, and FinishTables orders each case's events and builds the CaseView.
    /// </summary>
    public partial class SuperLog
    {
        private readonly List<SuperCaseRow> _cases = new List<SuperCaseRow>();

        /// <summary>
        /// Receives the name and the milliseconds of each phase FinishTables goes through; null
        /// when nobody listens.
        /// </summary>
        public static Action<string, long> PhaseProfileSink { get; set; }

        public SuperLog()
        {
            StringCache = new StringCache();
            CaseTable = new SuperCaseTable(this);
            EventTable = new SuperEventTable(this, CaseTable);
            ConformanceIssueTable = new SuperConformanceIssueTable(this, CaseTable);
            CaseView = new SuperCaseView(CaseTable);
        }

        #region tables and lists

        public SuperCaseTable CaseTable { get; private set; }

        public SuperEventTable EventTable { get; private set; }

        public SuperConformanceIssueTable ConformanceIssueTable { get; private set; }

        /// <summary>
        /// The view of all the cases of the log, made by FinishTables or GenerateCaseView.
        /// </summary>
        public SuperCaseView CaseView { get; private set; }

        public StringCache StringCache { get; private set; }

        public SuperActivityInfoList ActivityInfoList { get; } = new SuperActivityInfoList();

        public SuperVariantInfoList VariantInfoList { get; } = new SuperVariantInfoList();

        public SuperEdgeInfoList EdgeInfoList { get; } = new SuperEdgeInfoList();

        public SuperConformanceIssueList ConformanceIssueList { get; } = new SuperConformanceIssueList();

        #endregion

        #region log information

        public Guid DatasetId { get; set; }

        public string DatasetDisplayName { get; set; }

        public string ProcessName { get; set; }

        public string ProcessDisplayName { get; set; }

        public string Industry { get; set; }

        public string Description { get; set; }

        public string Notes { get; set; }

        public string EtlNotes { get; set; }

        public string BaseCurrency { get; set; } = "USD";

        private CurrencyPairList _currencyPairs;

        /// <summary>
        /// The exchange rates for the base currency, made on first use.
        /// </summary>
        public CurrencyPairList CurrencyPairs
        {
            get => _currencyPairs ??= CurrencyPairList.GetDefaultList(BaseCurrency);
            set => _currencyPairs = value;
        }

        public string TimeZoneName { get; set; }

        public bool IsLocalTime { get; set; }

        /// <summary>
        /// When set, the log's "now" is this moment instead of the clock's.
        /// </summary>
        public DateTime? FreezeCurrentDateTime { get; set; }

        public DateTime? DataExtractionLastSuccess { get; set; }

        public DateTime? ProcessLogCreated { get; set; }

        public bool UseDateOnlySorting { get; set; }

        public bool SortLogOnStartTime { get; set; }

        public OrderEventAlgorithmEnum OrderEventAlgorithm { get; set; } = OrderEventAlgorithmEnum.InsertDateEventsBefore;

        public WorkingCalendar WorkingCalendar { get; set; }

        public bool UseWorkingCalendarByDefault { get; set; }

        public string DerivedAttributeVersion { get; set; }

        public int ProcessAttributeVersion { get; set; }

        public int EngineAttributeVersion { get; set; }

        public string TransformerFilename { get; set; }

        public string TransformerVersion { get; set; }

        public ILlmInstructions LlmInstructions { get; set; }

        public ChatCompletionClientBase ChatCompletionClient { get; set; }

        public bool HasActivityStartTime => !string.IsNullOrEmpty(EventTable.StartTimeColumnName);

        /// <summary>
        /// The log's current date and time: the frozen one if set, else the clock's.
        /// </summary>
        public DateTime GetCompanyCurrentDateTime()
        {
            if (FreezeCurrentDateTime.HasValue)
            {
                return FreezeCurrentDateTime.Value;
            }

            return IsLocalTime ? DateTime.Now : DateTime.UtcNow;
        }

        public DateTime GetCompanyCurrentDate()
        {
            return GetCompanyCurrentDateTime().Date;
        }

        #endregion

        #region building the log

        /// <summary>
        /// Names the case id, time, activity, resource, start time and expected order columns; an
        /// empty name means the log has no such column.
        /// </summary>
        public void SetSpecialColumnNames(string caseIdColumnName, string timeColumnName, string activityColumnName,
            string resourceColumnName, string startTimeColumnName, string expectedOrderColumnName)
        {
            CaseTable.CaseIdColumnName = NullIfEmpty(caseIdColumnName);
            EventTable.TimeColumnName = NullIfEmpty(timeColumnName);
            EventTable.ActivityColumnName = NullIfEmpty(activityColumnName);
            EventTable.ResourceColumnName = NullIfEmpty(resourceColumnName);
            EventTable.StartTimeColumnName = NullIfEmpty(startTimeColumnName);
            EventTable.ExpectedOrderColumnName = NullIfEmpty(expectedOrderColumnName);
        }

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

        /// <summary>
        /// Adds a case row; its internal case id is its row index in the case table.
        /// </summary>
        public SuperCaseRow GetNextCase()
        {
            var rowIndex = CaseTable.GetNextRowIndex();
            var caseRow = new SuperCaseRow(CaseTable, rowIndex);
            caseRow.SetCachedInternalCaseId(rowIndex);
            _cases.Add(caseRow);
            return caseRow;
        }

        /// <summary>
        /// Adds an event row to the event table and to the end of the case's events.
        /// </summary>
        public SuperEventRow GetNextEventRowForACase(SuperCaseRow caseRow)
        {
            ArgumentNullException.ThrowIfNull(caseRow, nameof(caseRow));
            var eventRow = EventTable.GetNextAvailableRow(caseRow);
            caseRow.AddEvent(eventRow);
            return eventRow;
        }

        /// <summary>
        /// Call once every row is filled: marks the columns' sources, orders each case's events,
        /// builds the CaseView, the variants and the activity list. With runChecks every event must
        /// have an activity and a time.
        /// </summary>
        public void FinishTables(bool runChecks = true)
        {
            var stopwatch = Stopwatch.StartNew();
            CheckSpecialColumns();
            SetColumnSources();
            AdoptCasesAddedToCaseView();
            ReportPhase("finish_tables:sources", stopwatch);

            if (runChecks)
            {
                foreach (var caseRow in _cases)
                {
                    foreach (var eventRow in caseRow.Events)
                    {
                        if (eventRow.GetValue(EventTable.ActivityColumnName) == null)
                        {
                            throw new InvalidDataException($"Case {caseRow.RowIndex} has an event (row {eventRow.RowIndex}) without an activity.");
                        }

                        if (eventRow.GetValue(EventTable.TimeColumnName) == null)
                        {
                            throw new InvalidDataException($"Case {caseRow.RowIndex} has an event (row {eventRow.RowIndex}) without a time.");
                        }
                    }
                }
                ReportPhase("finish_tables:checks", stopwatch);
            }

            GenerateCaseView(true);
            ReportPhase("finish_tables:case_view", stopwatch);
            FinishVariantsAndActivities(stopwatch);
        }

        /// <summary>
        /// Bulk form of FinishTables: eventRows hold every event with its Case set, caseList every
        /// case. The flags tell that the events already stand in time order, grouped case by case,
        /// and in the order of caseList; whatever is not so is put right here.
        /// </summary>
        public void FinishTables(SuperEventRow[] eventRows, SuperCaseRow[] caseList, bool eventsSortedByTime,
            bool eventsGroupedByCase, bool casesInEventOrder)
        {
            ArgumentNullException.ThrowIfNull(eventRows, nameof(eventRows));
            ArgumentNullException.ThrowIfNull(caseList, nameof(caseList));
            var stopwatch = Stopwatch.StartNew();
            CheckSpecialColumns();
            SetColumnSources();

            _cases.Clear();
            _cases.AddRange(caseList);
            foreach (var caseRow in caseList)
            {
                caseRow.ClearEvents();
            }

            if (eventsGroupedByCase && casesInEventOrder)
            {
                // Each case's events form one run, in case order.
                int start = 0;
                foreach (var caseRow in caseList)
                {
                    int count = 0;
                    while (start + count < eventRows.Length && ReferenceEquals(eventRows[start + count].Case, caseRow))
                    {
                        count++;
                    }
                    caseRow.AttachEventsBatch(eventRows, start, count);
                    start += count;
                }

                if (start != eventRows.Length)
                {
                    throw new InvalidDataException("The events are not grouped in the order of the case list.");
                }
            }
            else
            {
                var eventsByCase = new Dictionary<SuperCaseRow, List<SuperEventRow>>(ReferenceEqualityComparer.Instance);
                foreach (var eventRow in eventRows)
                {
                    var caseRow = eventRow.GetCase();
                    if (!eventsByCase.TryGetValue(caseRow, out var list))
                    {
                        list = new List<SuperEventRow>();
                        eventsByCase.Add(caseRow, list);
                    }
                    list.Add(eventRow);
                }

                foreach (var caseRow in caseList)
                {
                    if (eventsByCase.TryGetValue(caseRow, out var list))
                    {
                        var caseEvents = list.ToArray();
                        caseRow.AttachEventsBatch(caseEvents, 0, caseEvents.Length);
                    }
                }
            }
            ReportPhase("finish_tables:attach_events", stopwatch);

            if (!eventsSortedByTime)
            {
                foreach (var caseRow in caseList)
                {
                    SortEvents(caseRow);
                }
                ReportPhase("finish_tables:sort_events", stopwatch);
            }

            SetCaseView();
            ReportPhase("finish_tables:case_view", stopwatch);
            FinishVariantsAndActivities(stopwatch);
        }

        /// <summary>
        /// Cases the importers made themselves and added with CaseView.Rows.Add join the log; each
        /// one's events, whatever internal case id they were given, are tied to the case's row.
        /// </summary>
        private void AdoptCasesAddedToCaseView()
        {
            var known = new HashSet<SuperCaseRow>(_cases, ReferenceEqualityComparer.Instance);
            foreach (var caseRow in CaseView.Rows.Where(c => !known.Contains(c)).ToArray())
            {
                caseRow.SetCachedInternalCaseId(caseRow.RowIndex);
                foreach (var eventRow in caseRow.Events)
                {
                    eventRow.SetInternalCaseId(caseRow.RowIndex);
                }
                _cases.Add(caseRow);
            }
        }

        private void FinishVariantsAndActivities(Stopwatch stopwatch)
        {
            CaseView.CalculateVariantsIfNeeded(true);
            ReportPhase("finish_tables:variants", stopwatch);
            TopUpActivityInfoList();
            ReportPhase("finish_tables:activity_info", stopwatch);
        }

        private static void ReportPhase(string phase, Stopwatch stopwatch)
        {
            var sink = PhaseProfileSink;
            if (sink != null)
            {
                sink(phase, stopwatch.ElapsedMilliseconds);
            }
            stopwatch.Restart();
        }

        private void CheckSpecialColumns()
        {
            if (CaseTable.CaseIdColumnName == null || EventTable.TimeColumnName == null || EventTable.ActivityColumnName == null)
            {
                throw new InvalidOperationException("SetSpecialColumnNames must name the case id, time and activity columns before FinishTables.");
            }
        }

        /// <summary>
        /// Stored columns of the case table are case attributes and those of the event table event
        /// attributes.
        /// </summary>
        private void SetColumnSources()
        {
            foreach (var column in CaseTable.ColumnList.Where(c => !c.IsCalculated))
            {
                column.Source = SourceEnum.Case;
            }

            foreach (var column in EventTable.ColumnList.Where(c => !c.IsCalculated))
            {
                column.Source = SourceEnum.Event;
            }
        }

        /// <summary>
        /// Puts a case's events in time order (by date, then expected order, with
        /// UseDateOnlySorting; by start time on equal times with SortLogOnStartTime). The sort is
        /// stable, so events of equal keys keep the order they were added in. NoSorting keeps that
        /// order as it is.
        /// </summary>
        private void SortEvents(SuperCaseRow caseRow)
        {
            if (OrderEventAlgorithm == OrderEventAlgorithmEnum.NoSorting)
            {
                return;
            }

            var events = caseRow.Events;
            if (events.Length < 2)
            {
                return;
            }

            var expectedOrderColumn = EventTable.ExpectedOrderColumnName != null && EventTable.HasColumn(EventTable.ExpectedOrderColumnName)
                ? EventTable.ExpectedOrderColumnName
                : null;
            var startTimeColumn = SortLogOnStartTime && HasActivityStartTime && EventTable.HasColumn(EventTable.StartTimeColumnName)
                ? EventTable.StartTimeColumnName
                : null;

            IOrderedEnumerable<SuperEventRow> ordered = UseDateOnlySorting
                ? events.OrderBy(e => e.TimeRaw.Date)
                : events.OrderBy(e => e.TimeRaw);
            if (expectedOrderColumn != null)
            {
                ordered = ordered.ThenBy(e => ToOrderValue(e.GetValue(expectedOrderColumn)));
            }
            if (UseDateOnlySorting)
            {
                ordered = ordered.ThenBy(e => e.TimeRaw);
            }
            if (startTimeColumn != null)
            {
                ordered = ordered.ThenBy(e => (e.GetValue(startTimeColumn) as DateTime?) ?? DateTime.MaxValue);
            }

            var sorted = ordered.ToArray();
            bool changed = false;
            for (int i = 0; i < sorted.Length; i++)
            {
                if (sorted[i].RowIndex != events[i].RowIndex)
                {
                    changed = true;
                    break;
                }
            }

            if (changed)
            {
                caseRow.ClearEvents();
                caseRow.AttachEventsBatch(sorted, 0, sorted.Length);
            }
        }

        private static double ToOrderValue(object value)
        {
            if (value == null)
            {
                return double.MaxValue;
            }

            return Convert.ToDouble(value);
        }

        /// <summary>
        /// Makes the CaseView again from the tables: each case gets the events whose
        /// InternalCaseId is the case's, in time order, so events added with
        /// EventTable.AddActivity come in and hidden events (id -1) drop out. With restart the
        /// cases' conformance issues are taken again from the conformance issue table.
        /// </summary>
        public void GenerateCaseView(bool restart = true)
        {
            // Events carry their case's InternalCaseId: the row index for cases made here, the
            // case id's string index for cases the Parquet reader makes.
            var caseById = new Dictionary<int, SuperCaseRow>();
            foreach (var caseRow in _cases)
            {
                caseById[caseRow.InternalCaseId] = caseRow;
            }

            var eventLists = new Dictionary<int, List<int>>();
            var internalCaseIds = EventTable.GetColumn(SuperEventTable.InternalCaseIdColumnName).GetIntArray();
            for (int row = 0; row < EventTable.RowCount; row++)
            {
                var internalCaseId = internalCaseIds != null ? internalCaseIds[row] : EventTable.GetValue(row, SuperEventTable.InternalCaseIdColumnName) as int?;
                if (!internalCaseId.HasValue || internalCaseId.Value < 0 || !caseById.ContainsKey(internalCaseId.Value))
                {
                    continue;
                }

                if (!eventLists.TryGetValue(internalCaseId.Value, out var list))
                {
                    eventLists.Add(internalCaseId.Value, list = new List<int>());
                }
                list.Add(row);
            }

            foreach (var caseRow in _cases)
            {
                var rows = eventLists.GetValueOrDefault(caseRow.InternalCaseId);
                var current = caseRow.EventRowIndexes;
                if (rows == null)
                {
                    caseRow.ClearEvents();
                    continue;
                }

                // Events the case already lists keep their order; events new to it follow.
                var position = new Dictionary<int, int>(current.Length);
                for (int i = 0; i < current.Length; i++)
                {
                    position[current[i]] = i;
                }
                var ordered = rows.OrderBy(r => position.TryGetValue(r, out var p) ? p : current.Length).ToArray();
                if (!ordered.SequenceEqual(current))
                {
                    caseRow.ClearEvents();
                    var events = ordered.Select(r => new SuperEventRow(EventTable, r, caseRow)).ToArray();
                    caseRow.AttachEventsBatch(events, 0, events.Length);
                }
                else
                {
                    caseRow.FinalizeAddEvents();
                }
                SortEvents(caseRow);
            }

            if (restart)
            {
                RecalculateConformanceData();
            }

            SetCaseView();
        }

        private void SetCaseView()
        {
            _activityNames = null;
            CaseView = new SuperCaseView(CaseTable, _cases);
        }

        /// <summary>
        /// Like GenerateCaseView, but the cases' own event lists stand: event rows that no case
        /// lists any more (dropped from a case with ClearEvents/AddEventRange) are hidden first.
        /// </summary>
        public void ReGenerateCaseView()
        {
            var listed = new HashSet<int>(_cases.SelectMany(c => c.EventRowIndexes));
            for (int row = 0; row < EventTable.RowCount; row++)
            {
                if (!listed.Contains(row))
                {
                    new SuperEventRow(EventTable, row).HideThisEvent();
                }
            }
            GenerateCaseView(true);
        }

        /// <summary>
        /// A view of the cases that own the given events, each case holding only those events,
        /// in the order given (or in time order with sortEvents). Cases come in the order of their
        /// first event.
        /// </summary>
        public SuperCaseView GenerateCaseViewFromEventRows(IEnumerable<SuperEventRow> eventRows, bool sortEvents)
        {
            ArgumentNullException.ThrowIfNull(eventRows, nameof(eventRows));
            var caseOrder = new List<int>();
            var eventsByCase = new Dictionary<int, List<SuperEventRow>>();
            foreach (var eventRow in eventRows)
            {
                var internalCaseId = eventRow.InternalCaseId;
                if (!internalCaseId.HasValue || internalCaseId.Value < 0)
                {
                    continue;
                }

                if (!eventsByCase.TryGetValue(internalCaseId.Value, out var list))
                {
                    list = new List<SuperEventRow>();
                    eventsByCase.Add(internalCaseId.Value, list);
                    caseOrder.Add(internalCaseId.Value);
                }
                list.Add(eventRow);
            }

            var rows = new List<SuperCaseRow>(caseOrder.Count);
            foreach (var caseIndex in caseOrder)
            {
                var caseRow = new SuperCaseRow(CaseTable, caseIndex);
                caseRow.SetCachedInternalCaseId(caseIndex);
                var events = eventsByCase[caseIndex];
                var caseEvents = (sortEvents ? events.OrderBy(e => e.TimeRaw) : (IEnumerable<SuperEventRow>)events)
                    .Select(e => new SuperEventRow(EventTable, e.RowIndex, caseRow)).ToArray();
                caseRow.AttachEventsBatch(caseEvents, 0, caseEvents.Length);
                var original = caseIndex < _cases.Count && _cases[caseIndex].RowIndex == caseIndex ? _cases[caseIndex] : _cases.FirstOrDefault(c => c.RowIndex == caseIndex);
                if (original != null)
                {
                    caseRow.AddConformanceIssueRange(original.GetConformanceIssues());
                }
                rows.Add(caseRow);
            }

            return new SuperCaseView(CaseTable, rows);
        }

        #endregion

        #region columns

        /// <summary>
        /// Finds a case or event column, calculated ones included; null when there is none.
        /// </summary>
        public SuperColumn GetColumn(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                return null;
            }

            return CaseTable.GetColumnOrNull(columnName)
                ?? EventTable.GetColumnOrNull(columnName)
                ?? EventTable.ColumnList.FirstOrDefault(c => c.ColumnName == columnName);
        }

        public bool HasColumn(string columnName)
        {
            return GetColumn(columnName) != null;
        }

        public bool IsCaseColumn(string columnName)
        {
            return CaseTable.GetColumnOrNull(columnName) != null;
        }

        public bool IsEventColumn(string columnName)
        {
            return !IsCaseColumn(columnName) && HasColumn(columnName);
        }

        public bool IsActivityColumn(string columnName)
        {
            return columnName != null && columnName == EventTable.ActivityColumnName;
        }

        /// <summary>
        /// Case columns, then event columns, calculated ones included.
        /// </summary>
        public List<SuperColumn> GetAllColumns()
        {
            var columns = new List<SuperColumn>(CaseTable.ColumnList);
            columns.AddRange(EventTable.ColumnList);
            return columns;
        }

        public List<SuperColumn> GetAllNotHiddenColumns()
        {
            return GetAllColumns().Where(c => !c.Hidden).ToList();
        }

        public string GetColumnDisplayName(string columnName)
        {
            var column = GetColumn(columnName);
            if (column == null)
            {
                return columnName;
            }

            return string.IsNullOrEmpty(column.DisplayName) ? column.ColumnName : column.DisplayName;
        }

        /// <summary>
        /// Removes a stored case or event column; the special columns cannot be removed.
        /// </summary>
        public void RemoveColumn(string columnName)
        {
            if (columnName == CaseTable.CaseIdColumnName || columnName == EventTable.TimeColumnName ||
                columnName == EventTable.ActivityColumnName || columnName == SuperEventTable.InternalCaseIdColumnName)
            {
                throw new ArgumentException($"The column {columnName} is a special column of the log and cannot be removed.");
            }

            if (CaseTable.HasColumn(columnName) && !CaseTable.GetColumnOrNull(columnName).IsCalculated)
            {
                CaseTable.RemoveColumn(columnName);
            }
            else if (EventTable.GetColumnOrNull(columnName) != null)
            {
                EventTable.RemoveColumn(columnName);
            }
            else
            {
                throw new ArgumentException($"The column {columnName} is not a stored column of the log.");
            }

            CaseView.ClearCachedValues();
        }

        /// <summary>
        /// The string columns of the view's log, of one source or of both when source is null.
        /// </summary>
        public static SuperColumn[] GetStringAttributes(SuperCaseView caseView, SourceEnum? source)
        {
            return GetAttributes(caseView, source, c => c.DataType == TypeEnum.String);
        }

        public static SuperColumn[] GetNumericAttributes(SuperCaseView caseView, SourceEnum? source)
        {
            return GetAttributes(caseView, source, c => IsNumeric(c.DataType));
        }

        public static SuperColumn[] GetNumericAttributesIncludingTimespan(SuperCaseView caseView)
        {
            return GetAttributes(caseView, null, c => IsNumeric(c.DataType) || c.DataType == TypeEnum.TimeSpan);
        }

        private static bool IsNumeric(TypeEnum dataType)
        {
            return dataType == TypeEnum.Int32 || dataType == TypeEnum.Int64 || dataType == TypeEnum.Single ||
                   dataType == TypeEnum.Double;
        }

        private static SuperColumn[] GetAttributes(SuperCaseView caseView, SourceEnum? source, Func<SuperColumn, bool> typeMatch)
        {
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));
            return caseView.Log.GetAllColumns()
                .Where(c => !c.Hidden && typeMatch(c) && (source == null || c.Source == source.Value))
                .ToArray();
        }

        #endregion

        #region activities

        /// <summary>
        /// The distinct activity names of the log.
        /// </summary>
        public string[] ActivityNames => _activityNames ??= CaseView.GetAllEvents().Select(e => e.Activity).Distinct().ToArray();

        private string[] _activityNames;

        public SuperActivityInfo GetActivityInfo(string activityName)
        {
            if (activityName == null)
            {
                return null;
            }

            return ActivityInfoList.FindInfo(activityName);
        }

        /// <summary>
        /// The display name set for the activity; null when it has none.
        /// </summary>
        public string GetActivityDisplayName(string activityName)
        {
            var info = GetActivityInfo(activityName);
            if (info == null || string.IsNullOrEmpty(info.DisplayName))
            {
                return null;
            }

            return info.DisplayName;
        }

        /// <summary>
        /// Adds an info entry, named as the activity, for every activity of the log that has none.
        /// </summary>
        public void TopUpActivityInfoList()
        {
            foreach (var activity in ActivityNames)
            {
                if (activity != null && ActivityInfoList.FindInfo(activity) == null)
                {
                    ActivityInfoList.AddInfo(new SuperActivityInfo(activity) { DisplayName = activity });
                }
            }
        }

        #endregion

        #region conformance

        /// <summary>
        /// Records that the case has the conformance issue of this id (from ConformanceIssueList).
        /// </summary>
        public void AddConformanceIssue(SuperCaseRow caseRow, int conformanceIssueId)
        {
            ArgumentNullException.ThrowIfNull(caseRow, nameof(caseRow));
            var issue = ConformanceIssueList.GetById(conformanceIssueId);
            if (issue == null)
            {
                throw new ArgumentException($"There is no conformance issue with the id {conformanceIssueId}.");
            }

            var row = ConformanceIssueTable.GetNextAvailableRow(caseRow);
            ConformanceIssueTable.SetValue(row, SuperConformanceIssueTable.ConformanceIssueIdColumnName, conformanceIssueId);
            caseRow.AddConformanceIssue(issue);
        }

        /// <summary>
        /// Gives every case of the log again the issues the conformance issue table holds for it.
        /// </summary>
        public void RecalculateConformanceData()
        {
            foreach (var caseRow in _cases)
            {
                caseRow.ClearConformanceIssues();
            }

            for (int row = 0; row < ConformanceIssueTable.RowCount; row++)
            {
                var caseIndex = ConformanceIssueTable.GetValue(row, "InternalCaseId") as int?;
                var issueId = ConformanceIssueTable.GetValue(row, SuperConformanceIssueTable.ConformanceIssueIdColumnName) as int?;
                if (!caseIndex.HasValue || !issueId.HasValue || caseIndex.Value < 0 || caseIndex.Value >= _cases.Count)
                {
                    continue;
                }

                var issue = ConformanceIssueList.GetById(issueId.Value);
                if (issue != null)
                {
                    _cases[caseIndex.Value].AddConformanceIssue(issue);
                }
            }

            CaseView.ClearCachedValues();
        }

        #endregion

        #region new logs

        /// <summary>
        /// An empty log with the same columns, special columns and settings, sized for the given
        /// numbers of cases and events.
        /// </summary>
        public SuperLog CloneLogSchema(int caseCapacity, int eventCapacity)
        {
            var newLog = new SuperLog();
            foreach (var column in CaseTable.ColumnList.Where(c => !c.IsCalculated))
            {
                CopyColumnSchema(column, newLog.CaseTable.AddColumn(column.ColumnName, column.DataType, column.Hidden));
            }

            foreach (var column in EventTable.ColumnList.Where(c => !c.IsCalculated && c.ColumnName != SuperEventTable.InternalCaseIdColumnName))
            {
                CopyColumnSchema(column, newLog.EventTable.AddColumn(column.ColumnName, column.DataType, column.Hidden));
            }

            newLog.CaseTable.FinishTableSetup(Math.Max(1, caseCapacity));
            newLog.EventTable.FinishTableSetup(Math.Max(1, eventCapacity));
            newLog.SetSpecialColumnNames(CaseTable.CaseIdColumnName, EventTable.TimeColumnName, EventTable.ActivityColumnName,
                EventTable.ResourceColumnName, EventTable.StartTimeColumnName, EventTable.ExpectedOrderColumnName);
            CopySettingsTo(newLog);
            return newLog;
        }

        private static void CopyColumnSchema(SuperColumn from, SuperColumn to)
        {
            to.ColumnType = from.ColumnType;
            to.Source = from.Source;
            to.DisplayName = from.DisplayName;
            to.DisplayFormat = from.DisplayFormat;
            to.Description = from.Description;
            to.DerivedColumnNames = from.DerivedColumnNames;
            to.DerivedActivityNames = from.DerivedActivityNames;
        }

        private void CopySettingsTo(SuperLog newLog)
        {
            newLog.DatasetId = DatasetId;
            newLog.DatasetDisplayName = DatasetDisplayName;
            newLog.ProcessName = ProcessName;
            newLog.ProcessDisplayName = ProcessDisplayName;
            newLog.Industry = Industry;
            newLog.Description = Description;
            newLog.Notes = Notes;
            newLog.EtlNotes = EtlNotes;
            newLog.BaseCurrency = BaseCurrency;
            newLog._currencyPairs = _currencyPairs;
            newLog.TimeZoneName = TimeZoneName;
            newLog.IsLocalTime = IsLocalTime;
            newLog.FreezeCurrentDateTime = FreezeCurrentDateTime;
            newLog.DataExtractionLastSuccess = DataExtractionLastSuccess;
            newLog.ProcessLogCreated = ProcessLogCreated;
            newLog.UseDateOnlySorting = UseDateOnlySorting;
            newLog.SortLogOnStartTime = SortLogOnStartTime;
            newLog.OrderEventAlgorithm = OrderEventAlgorithm;
            newLog.WorkingCalendar = WorkingCalendar;
            newLog.UseWorkingCalendarByDefault = UseWorkingCalendarByDefault;
            newLog.DerivedAttributeVersion = DerivedAttributeVersion;
            newLog.ProcessAttributeVersion = ProcessAttributeVersion;
            newLog.EngineAttributeVersion = EngineAttributeVersion;
            newLog.TransformerFilename = TransformerFilename;
            newLog.TransformerVersion = TransformerVersion;
            newLog.LlmInstructions = LlmInstructions;
            newLog.ChatCompletionClient = ChatCompletionClient;
            newLog.ActivityInfoList.AddInfo(ActivityInfoList.GetList());
            foreach (var variantInfo in VariantInfoList.GetVariantInfoList())
            {
                newLog.VariantInfoList.AddVariantInfo(variantInfo);
            }
            foreach (var edgeInfo in EdgeInfoList.GetList())
            {
                newLog.EdgeInfoList.AddEdgeInfo(edgeInfo);
            }
            foreach (var issue in ConformanceIssueList.GetAll())
            {
                newLog.ConformanceIssueList.AddPreservingId(issue);
            }
        }

        /// <summary>
        /// A new log holding copies of the given cases with their events and issues.
        /// </summary>
        public SuperLog CreateNewLogFromCases(IEnumerable<SuperCaseRow> cases)
        {
            ArgumentNullException.ThrowIfNull(cases, nameof(cases));
            var caseArray = cases.ToArray();
            var newLog = CloneLogSchema(caseArray.Length, caseArray.Sum(c => c.EventCount));
            var caseColumns = CaseTable.ColumnList.Where(c => !c.IsCalculated).Select(c => c.ColumnName).ToArray();
            var eventColumns = EventTable.ColumnList
                .Where(c => !c.IsCalculated && c.ColumnName != SuperEventTable.InternalCaseIdColumnName)
                .Select(c => c.ColumnName).ToArray();

            foreach (var caseRow in caseArray)
            {
                var newCase = newLog.GetNextCase();
                foreach (var columnName in caseColumns)
                {
                    newCase.SetValue(columnName, caseRow.GetValue(columnName));
                }

                foreach (var eventRow in caseRow.Events)
                {
                    var newEvent = newLog.GetNextEventRowForACase(newCase);
                    foreach (var columnName in eventColumns)
                    {
                        newEvent.SetValue(columnName, eventRow.GetValue(columnName));
                    }
                }

                foreach (var issue in caseRow.GetConformanceIssues())
                {
                    newLog.AddConformanceIssue(newCase, issue.ConformanceIssueId);
                }
            }

            newLog.FinishTables(false);
            return newLog;
        }

        public static SuperLog CreateNewLogFromCaseView(SuperCaseView caseView, SuperLog log)
        {
            ArgumentNullException.ThrowIfNull(caseView, nameof(caseView));
            ArgumentNullException.ThrowIfNull(log, nameof(log));
            return log.CreateNewLogFromCases(caseView.Rows);
        }

        /// <summary>
        /// The log itself when it has at most maxCases cases, else a new log of its first maxCases
        /// cases.
        /// </summary>
        public SuperLog ReduceLogToNCases(int maxCases)
        {
            if (maxCases < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxCases));
            }

            if (CaseView.Rows.Count <= maxCases)
            {
                return this;
            }

            return CreateNewLogFromCases(CaseView.Rows.Take(maxCases));
        }

        #endregion

        #region binary form

        /// <summary>
        /// Writes the log: version, settings, string cache, case, event and conformance tables,
        /// the issue list, then each case's event row indexes in order.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            var writer = new SuperBinaryWriter(stream);
            writer.Write(1);
            writer.WriteUsingNull(ProcessName, typeof(string));
            writer.WriteUsingNull(ProcessDisplayName, typeof(string));
            writer.WriteUsingNull(DatasetDisplayName, typeof(string));
            writer.WriteUsingNull(Industry, typeof(string));
            writer.WriteUsingNull(Description, typeof(string));
            writer.WriteUsingNull(Notes, typeof(string));
            writer.WriteUsingNull(EtlNotes, typeof(string));
            writer.WriteUsingNull(BaseCurrency, typeof(string));
            writer.WriteUsingNull(TimeZoneName, typeof(string));
            writer.Write(IsLocalTime);
            writer.WriteUsingNull(FreezeCurrentDateTime, typeof(DateTime));
            writer.WriteUsingNull(DataExtractionLastSuccess, typeof(DateTime));
            writer.Write(UseDateOnlySorting);
            writer.Write(SortLogOnStartTime);
            writer.Write((int)OrderEventAlgorithm);
            writer.Write(UseWorkingCalendarByDefault);
            writer.Write(DatasetId.ToString());
            writer.Flush();

            StringCache.SaveToStream(stream);
            CaseTable.SaveToStream(stream);
            EventTable.SaveToStream(stream);
            ConformanceIssueTable.SaveToStream(stream);
            ConformanceIssueList.SaveToStream(stream);

            writer.Write(_cases.Count);
            foreach (var caseRow in _cases)
            {
                writer.Write(caseRow.EventRowIndexes);
            }
            writer.Flush();
        }

        /// <summary>
        /// Reads a log written by SaveToStream.
        /// </summary>
        public static SuperLog LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);
            var log = new SuperLog();
            var version = reader.ReadInt32();
            if (version != 1)
            {
                throw new InvalidDataException($"Unknown SuperLog version {version}.");
            }

            log.ProcessName = reader.ReadUsingNull(typeof(string)) as string;
            log.ProcessDisplayName = reader.ReadUsingNull(typeof(string)) as string;
            log.DatasetDisplayName = reader.ReadUsingNull(typeof(string)) as string;
            log.Industry = reader.ReadUsingNull(typeof(string)) as string;
            log.Description = reader.ReadUsingNull(typeof(string)) as string;
            log.Notes = reader.ReadUsingNull(typeof(string)) as string;
            log.EtlNotes = reader.ReadUsingNull(typeof(string)) as string;
            log.BaseCurrency = reader.ReadUsingNull(typeof(string)) as string;
            log.TimeZoneName = reader.ReadUsingNull(typeof(string)) as string;
            log.IsLocalTime = reader.ReadBoolean();
            log.FreezeCurrentDateTime = reader.ReadUsingNull(typeof(DateTime)) as DateTime?;
            log.DataExtractionLastSuccess = reader.ReadUsingNull(typeof(DateTime)) as DateTime?;
            log.UseDateOnlySorting = reader.ReadBoolean();
            log.SortLogOnStartTime = reader.ReadBoolean();
            log.OrderEventAlgorithm = (OrderEventAlgorithmEnum)reader.ReadInt32();
            log.UseWorkingCalendarByDefault = reader.ReadBoolean();
            log.DatasetId = Guid.Parse(reader.ReadString());

            log.StringCache.LoadFromStream(stream);
            log.CaseTable.LoadFromStream(stream);
            log.EventTable.LoadFromStream(stream);
            log.ConformanceIssueTable.LoadFromStream(stream);
            log.ConformanceIssueList.LoadFromStream(stream);
            foreach (SuperTable table in new SuperTable[] { log.CaseTable, log.EventTable, log.ConformanceIssueTable })
            {
                foreach (var column in table.ColumnList)
                {
                    column.SetTable(table);
                }
            }

            var caseCount = reader.ReadInt32();
            for (int i = 0; i < caseCount; i++)
            {
                var caseRow = new SuperCaseRow(log.CaseTable, i);
                caseRow.SetCachedInternalCaseId(i);
                foreach (var eventRowIndex in reader.ReadInt32Array())
                {
                    caseRow.AddEventRowIndex(eventRowIndex);
                }
                log._cases.Add(caseRow);
            }

            log.RecalculateConformanceData();
            log.SetCaseView();
            log.TopUpActivityInfoList();
            return log;
        }

        #endregion

        /// <summary>
        /// The last successful extraction in the log's time zone; unchanged when either is unknown.
        /// </summary>
        public DateTime? GetLastExtractionLocalTime()
        {
            if (DataExtractionLastSuccess == null || string.IsNullOrEmpty(TimeZoneName)) return DataExtractionLastSuccess;
            return TimeZoneInfo.ConvertTimeBySystemTimeZoneId((DateTime)DataExtractionLastSuccess, TimeZoneName);
        }

        /// <summary>
        /// Estimated bytes the log holds in memory: the sum of the estimates of its string cache,
        /// its three tables and its case view.
        /// </summary>
        public long GetEstimatedMemoryUsage()
        {
            return StringCache.GetEstimatedMemoryUsage() + CaseTable.GetEstimatedMemoryUsage() + EventTable.GetEstimatedMemoryUsage()
                + ConformanceIssueTable.GetEstimatedMemoryUsage() + (CaseView?.GetEstimatedMemoryUsage() ?? 0);
        }

    }
}
