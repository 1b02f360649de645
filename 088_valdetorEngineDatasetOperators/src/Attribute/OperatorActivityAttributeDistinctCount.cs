/*
 * Writes, for every case, how many distinct non-null values an event attribute takes across that
 * case's events. Execute returns the log unchanged when the event table lacks the source
 * attribute; otherwise it declares an Int32 case column and fills it row by row. Settings
 * round-trip as JSON.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Engine.Model;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Dataset Operator: ActivityAttributeDistinctCount
    /// Counts the distinct values of an event attribute per case
    /// </summary>
    public class OperatorActivityAttributeDistinctCount : IEnrichmentOperator
    {
        public string ActivityAttributeName { get; set; }
        public string NewAttributeName { get; set; }
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (ActivityAttributeName == null)
                throw new ArgumentNullException(nameof(ActivityAttributeName));

            // A missing source column is not an error: the log is returned as is, and this happens
            // before NewAttributeName is checked.
            if (log.EventTable.HasColumn(ActivityAttributeName) == false)
            {
                return log;
            }
            if (NewAttributeName == null)
                throw new ArgumentNullException(nameof(NewAttributeName));

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Calculated
                  , new string[] { ActivityAttributeName }
                  , null
                  , NewAttributeName, DisplayFormatEnum.Number);
            foreach (var caseRow in log.CaseView.Rows)
            {
                // Events with null values are dropped and the rest grouped by value, so values A,
                // B, A and null count as 2; a case with no values gets 0.
                var grouping = caseRow.Events.Select(e => new { e, category = e.GetValue(ActivityAttributeName) })
                    .Where(c => c.category != null).Select(c => new { c.e, c.category }).GroupBy(grp => grp.category);

                var values = grouping.Select(grp => grp.Key);
                if (values != null)
                {
                    var count = values.Count();
                    caseRow.SetValue(NewAttributeName, count);
                }
            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Checks only the output column name, so any existing case column of that name counts
            // as already calculated.
            var found = log.CaseTable.HasColumn(NewAttributeName);
            return found;
        }

        public void LoadSettingsFromText(string text)
        {
            // A null deserialization result leaves both names unchanged.
            var attributes = JsonConvert.DeserializeObject<OperatorActivityAttributeDistinctCount>(text);
            if (attributes != null)
            {
                this.ActivityAttributeName = attributes.ActivityAttributeName;
                this.NewAttributeName = attributes.NewAttributeName;

            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
