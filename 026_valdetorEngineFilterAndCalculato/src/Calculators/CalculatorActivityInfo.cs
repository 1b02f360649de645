/*
 * Builds a per-activity frequency table for a case view. For each activity value it counts the
 * cases that contain it and the events that carry it, then adds the share of cases it starts and
 * ends, plus display metadata. Calculate picks a counting path depending on whether the activity
 * column sits on the case table or the event table. It left-joins case counts with event counts
 * and hands the list to CreateTable, which returns rows sorted by event count. After the table is
 * built a 100% progress event is raised. The operator keeps no settings, so saving yields an empty
 * string and loading does nothing.
 */
using valdetor.Engine.FilterAndCalculator.Calculator;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    public class CalculatorActivityInfo : CalculatorBase, ICalculator<CalculatorOutputBase>
    {
        /// <summary>
        /// Raised once per Calculate, with 100, after the result table has been built.
        /// </summary>
        public event CalculateProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Accepts every case view, so the invalid-result branch in Calculate is never taken with
        /// this implementation.
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(BlockResultTypeEnum.Success);
        }

        public string ToEnglish(SuperCaseView caseView)
        {
            return "show activity information";
        }

        /// <summary>
        /// Suggests the operator's settings string, which is always empty.
        /// </summary>
        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.Success)
            {
                SuggestedOperatorSettings = SaveSettingsToString()
            };
        }

        public CalculatorOutputBase Calculate(SuperCaseView caseView)
        {
            var validationResult = IsCaseViewValid(caseView);
            if (!validationResult.IsOk)
                return new CalculatorOutputBase()
                {
                    OperatorName = this.GetType().Name,
                    Result = validationResult,
                };

            var log = caseView.CaseTable.Log;
            var activityColumnName = log.EventTable.ActivityColumnName;
            // Without an activity column there is nothing to group by, so the calculation stops
            // here instead of producing an empty table.
            if (activityColumnName == null)
                throw new ArgumentNullException("ActivityColumnName == null");
            // The case table is checked first, so if both tables carry the column the case-level
            // path below is used.
            var activityAttributeOnCase = log.CaseTable.HasColumn(activityColumnName);
            var activityAttributeOnEvent = log.EventTable.HasColumn(activityColumnName);
            if (activityAttributeOnCase)
                log.CaseTable.GetColumn(activityColumnName);
            else
                log.EventTable.GetColumn(activityColumnName);

            DataTable returnTable;
            if (activityAttributeOnCase)
            {
                // Each case is counted once under its own activity value, and cases whose value is
                // null are skipped; three cases with value A give CaseCount 3 for A.
                var caseFrequencyList = (from c in caseView.Rows where c.GetValue(activityColumnName) != null select c).GroupBy
                    (c => c.GetValue(activityColumnName)).Select(grp => new CaseAndEventFrequency
                    {
                        Value = grp.Key,
                        CaseCount = grp.Count()
                    });
                // Every event is attributed to its case's activity value, so EventCount for A is
                // the total number of events in all cases whose value is A.
                var eventFrequencyList =
                    (from e in caseView.GetAllEvents() where e.GetCase().GetValue(activityColumnName) != null select e)
                    .GroupBy(e => e.GetCase().GetValue(activityColumnName)).Select(grp => new CaseAndEventFrequency
                    {
                        Value = grp.Key,
                        EventCount = grp.Count()
                    });

                //left outer join caseFrequencyList and Event Frequency List, when there may not be events
                var frequencyList =
                    (from row in caseFrequencyList
                     join eventRow in eventFrequencyList on row.Value equals eventRow.Value into gj
                     from subRow in gj.DefaultIfEmpty()
                     select new CaseAndEventFrequency()
                     {
                         Value = row.Value,
                         CaseCount = row.CaseCount,
                         EventCount = (subRow != null) ? subRow.EventCount : 0
                     }).ToList();

                // Passing false makes CreateTable sort by EventCount rather than CaseCount.
                returnTable = CreateTable(frequencyList, false, caseView);
            }
            else
            {
                // Distinct per case makes CaseCount the number of cases containing the activity at
                // least once: a case with events A, B, A adds 1 to A here but 2 to A's EventCount
                // below.
                var caseFrequencyList1 = caseView.Rows.SelectMany(p => p.Events.Select(a => a.GetValue(activityColumnName)).Distinct())
                    .Where(v => v != null)
                    .GroupBy
                        (v => v).Select(grp => new CaseAndEventFrequency
                        {
                            Value = grp.Key,
                            CaseCount = grp.Count()
                        });
                var eventFrequencyList1 =
                    caseView.Rows.SelectMany(p => p.Events.Select(a => a.GetValue(activityColumnName)))
                    .Where(v => v != null)
                    .GroupBy
                        (v => v).Select(grp => new CaseAndEventFrequency
                        {
                            Value = grp.Key,
                            EventCount = grp.Count()
                        });

                //left outer join caseFrequencyList and Event Frequency List, when there may not be events
                var frequencyList =
                    (from row in caseFrequencyList1
                     join eventRow in eventFrequencyList1 on row.Value equals eventRow.Value into gj
                     from subRow in gj.DefaultIfEmpty()
                     select new CaseAndEventFrequency()
                     {
                         Value = row.Value,
                         CaseCount = row.CaseCount,
                         EventCount = (subRow != null) ? subRow.EventCount : 0
                     }).ToList();

                returnTable = CreateTable(frequencyList, false, caseView);
            }
            // A failing progress subscriber is only logged, so the computed table is still
            // returned.
            try
            {
                // We got to the last step, we send 100% progress event
                ProgressEvent?.Invoke(100);
            }
            catch (Exception e)
            {
                valdetor.SuperLogging.Log.Error(e, e.Message ?? "");
            }

            // The output carries the operator's type name and the table, with null as the middle
            // argument.
            return new CalculatorOutputBase(this.GetType().Name ?? "", null, returnTable);
        }

        /// <summary>
        /// caseTable chooses the sort key, either case count or event count, both descending.
        /// </summary>
        private DataTable CreateTable(List<CaseAndEventFrequency> frequencyList, bool caseTable,
            SuperCaseView caseView)
        {
            var dataTable = new DataTable();
            AddColumn(dataTable, "Activity", typeof(string), "Activity");
            AddColumn(dataTable, "DisplayName", typeof(string), "Display Name");
            AddColumn(dataTable, "CaseCount", typeof(long), "Case Count");
            AddColumn(dataTable, "CasePercent", typeof(double), "Case Percent");
            AddColumn(dataTable, "EventCount", typeof(long), "Activity Count");
            AddColumn(dataTable, "EventPercent", typeof(double), "Activity Percent");
            AddColumn(dataTable, "StartPercent", typeof(double), "Case Start");
            AddColumn(dataTable, "EndPercent", typeof(double), "Case End");
            AddColumn(dataTable, "Derived", typeof(bool), "Derived");
            AddColumn(dataTable, "Color", typeof(string), "Color");
            AddColumn(dataTable, "Description", typeof(string), "Description");
            AddColumn(dataTable, "ConformanceSeverity", typeof(string), "ConformanceSeverity");

            //build Start and end counts
            var activityColumnName = caseView.Log.EventTable.ActivityColumn?.ColumnName;
            // Start and end shares need the event-level activity column, so its absence is an
            // error here too.
            ArgumentNullException.ThrowIfNull(activityColumnName, nameof(activityColumnName));

            // Only cases with at least one event are kept, so First() and Last() below cannot fail
            // on an empty event array.
            var noEventCases = (from e in caseView.Rows where e.Events.Length > 0 select e).ToArray();
            // Counts how many cases end with each activity, keyed by the activity value of the
            // case's last event.
            var endFrequency = (from e in noEventCases
                                group e by e.Events.Last().GetValue(activityColumnName!) into grp
                                select new ColumnFrequency { Value = grp.Key, Count = grp.Count() }).ToArray();
            // Same grouping as above, but keyed by the first event's activity value, giving how
            // many cases start with each activity.
            var startFrequency = (from e in noEventCases
                                  group e by e.Events.First().GetValue(activityColumnName!) into grp
                                  select new ColumnFrequency { Value = grp.Key, Count = grp.Count() }).ToArray();
            var log = caseView.Log;

            var sortedFrequencyList =
                caseTable
                    ? frequencyList.OrderByDescending(p => p.CaseCount)
                    : frequencyList.OrderByDescending(p => p.EventCount);

            // Both denominators cover the whole case view, including cases without events.
            var caseCount = caseView.Rows.Count;
            var totalNumberOfEvents = caseView.GetEventCount();
            foreach (var item in sortedFrequencyList)
            {
                var row = dataTable.NewRow();
                row["Activity"] = item.Value;
                row["CaseCount"] = item.CaseCount;
                // Shares are stored as fractions from 0 to 1, not percentages: an activity found
                // in 3 of 4 cases gives 0.75. A zero denominator yields 0 instead of a division
                // error.
                row["CasePercent"] = caseCount > 0 ? (double)item.CaseCount / (double)caseCount : 0;
                row["EventCount"] = item.EventCount;
                row["EventPercent"] = totalNumberOfEvents > 0 ? (double)item.EventCount / (double)totalNumberOfEvents : 0;

                // StartPercent is set only for activities that begin at least one case. Otherwise
                // the cell stays DBNull, and the same holds for EndPercent below.
                var start = startFrequency.FirstOrDefault(p => p.Value == item.Value);
                if (start != null && start.Count > 0)
                    row["StartPercent"] = caseCount > 0 ? (double)start.Count / (double)caseCount : 0;

                var end = endFrequency.FirstOrDefault(p => p.Value == item.Value);
                if (end != null && end.Count > 0)
                    row["EndPercent"] = caseCount > 0 ? (double)end.Count / (double)caseCount : 0;

                // Display name, color, derived flag, description and severity come from the log's
                // activity info list. When no entry is found those cells stay DBNull.
                SuperActivityInfo activityInfo = caseView.Log.ActivityInfoList.FindInfo(item.Value);
                if (activityInfo != null)
                {
                    row["DisplayName"] = activityInfo.DisplayName;
                    row["Color"] = activityInfo.Color;
                    row["Derived"] = activityInfo.IsDerived;
                    row["Description"] = activityInfo.Description;
                    // The severity is stored as its string form, since the column is typed as
                    // string.
                    row["ConformanceSeverity"] = $"{activityInfo.ConformanceIssueSeverity}";
                }

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
        {
            // ColumnName is the key used when filling rows, while Caption holds the human-readable
            // header.
            dataTable.Columns.Add(columnName, type).Caption = displayName;
        }

        public string SaveSettingsToString()
        {
            // No configurable state exists, so the settings string is empty.
            return "";
        }

        /// <summary>
        /// Nothing to restore, so the text is ignored.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
        }
    }
}
