/*
 * Computes, for each case, the time between an event of one activity and an event of another, and
 * stores it as a derived TimeSpan case attribute. Execute checks the three required names and
 * registers the new case column. It then picks one event per activity in each case row according
 * to its SelectionOrder, and writes the difference of their times. Settings are read from and
 * written to JSON through LoadSettingsFromText and SaveSettingsToString. IsAlreadyCalculated lets
 * a caller skip the run when the column already exists.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorActivityToActivityDurationAttribute : IEnrichmentOperator
    {
        public string ActivityFirst { get; set; }

        public SelectionOrder SelectionOrderFirst { get; set; }

        public string ActivityLast { get; set; }

        public SelectionOrder SelectionOrderLast { get; set; }

        public string NewAttributeName { get; set; }

        public string NewAttributeDescription { get; set; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            ArgumentNullException.ThrowIfNull(NewAttributeName, nameof(NewAttributeName));
            ArgumentNullException.ThrowIfNull(ActivityFirst, nameof(ActivityFirst));
            ArgumentNullException.ThrowIfNull(ActivityLast, nameof(ActivityLast));

            // The column records ActivityTime as its source attribute and both activity names as
            // its source activities, and it is shown in time-span format.
            var newAttributeNameColumn = log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Derived, new string[] { "ActivityTime" }, new string[] { ActivityFirst, ActivityLast }, NewAttributeName, DisplayFormatEnum.TimeSpan);

            ArgumentNullException.ThrowIfNull(newAttributeNameColumn, "NewAttributeNameColumn");

            newAttributeNameColumn.Description = NewAttributeDescription;

            foreach (var caseRow in log.CaseView.Rows)
            {
                SuperEventRow firstRow;
                // First takes the earliest matching event in caseRow.Events order, and any other
                // SelectionOrder value takes the latest; the result is null when the activity
                // never occurs in the case.
                if (SelectionOrderFirst == SelectionOrder.First)
                {
                    firstRow = caseRow.Events.Where(p => p.Activity == ActivityFirst).FirstOrDefault();
                }
                else
                {
                    firstRow = caseRow.Events.Where(p => p.Activity == ActivityFirst).LastOrDefault();
                }

                SuperEventRow lastRow;

                if (SelectionOrderLast == SelectionOrder.First)
                {
                    lastRow = caseRow.Events.Where(p => p.Activity == ActivityLast).FirstOrDefault();
                }
                else
                {
                    lastRow = caseRow.Events.Where(p => p.Activity == ActivityLast).LastOrDefault();
                }

                // Example: a first chosen event at 10:00 and a last one at 12:30 give 02:30:00. If
                // the last activity's chosen event comes before the first one's, the TimeSpan is
                // negative. A case missing either activity gets null.
                if (firstRow != null && lastRow != null)
                {
                    caseRow.SetValue(NewAttributeName, lastRow.Time - firstRow.Time);
                }
                else
                {
                    caseRow.SetValue(NewAttributeName, null);
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // A null deserialization result leaves the current settings unchanged.
            var settings = JsonConvert.DeserializeObject<OperatorActivityToActivityDurationAttribute>(text);

            if (settings != null)
            {
                ActivityFirst = settings.ActivityFirst;
                SelectionOrderFirst = settings.SelectionOrderFirst;
                ActivityLast = settings.ActivityLast;
                SelectionOrderLast = settings.SelectionOrderLast;
                NewAttributeName = settings.NewAttributeName;
                NewAttributeName = settings.NewAttributeName;
                NewAttributeDescription = settings.NewAttributeDescription;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
