/*
 * Adds per-case summary columns that describe how each eligible event attribute varies within a
 * case. Execute walks every visible, non-calculated, non-derived event column other than the
 * activity, time and start-time columns. For each one it fills up to three case columns: the count
 * of distinct values, a flag for more than one distinct value, and the number of value changes
 * between consecutive events. The four public flags, set directly or through LoadSettingsFromText,
 * choose which columns are made and whether null values are dropped first. Columns that already
 * exist are skipped rather than recomputed.
 */
using valdetor.Engine;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using valdetor.SuperLogging;
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace valdetor.Engine.Enrichment
{
    public class OperatorEventChanges : IEnrichmentOperator
    {
        [JsonIgnore]
        public string OperatorName { get { return this.GetType().Name; } }

        /// <summary>
        /// When true, events whose value for the current column is null are removed before
        /// counting, in both the group pass and the change pass.
        /// </summary>
        public bool IgnoreNull { get; set; } = true;

        public bool CreateChangesCountAttribute { get; set; } = true;

        public bool CreateGroupCountAttribute { get; set; } = true;

        public bool CreateBoolChangeAttribute { get; set; } = true;


        public valdetor.Engine.Model.Super.SuperLog Execute(valdetor.Engine.Model.Super.SuperLog log, Guid enrichmentBlockId,
            EnrichmentExecutionSettings executionSettings)
        {
            var cases = log.CaseView;

            foreach (var column in log.EventTable.ColumnList.Where((valdetor.Engine.Model.Super.SuperColumn e) => e.Hidden == false
                                                                        && e.IsCalculated == false
                                                                        && e.IsDerived == false
                                                                        && e.ColumnName != log.EventTable.ActivityColumnName
                                                                        && e.ColumnName != log.EventTable.TimeColumnName
                                                                        && e.ColumnName != log.EventTable.StartTimeColumnName))
            {
                string changesColumnName = column.ColumnName + "-Changes";
                string groupsColumnName = column.ColumnName + "-Groups";
                string boolColumnName = column.ColumnName + "-Change";

                // A failure on one column is logged and the loop moves on to the next column, so
                // one bad attribute does not stop the rest.
                try
                {
                    if (column.ColumnName != null)
                    {

                        if (this.CreateGroupCountAttribute || CreateBoolChangeAttribute)
                        {
                            // The group and flag columns are built as a pair: if either already
                            // exists, neither is created or filled, even when only one of them is
                            // missing.
                            if (!log.CaseTable.HasColumn(groupsColumnName) &&
                                !log.CaseTable.HasColumn(boolColumnName))
                            {
                                if (this.CreateGroupCountAttribute)
                                {
                                    log.CaseTable.AddColumnLater(groupsColumnName, TypeEnum.Int32, false,
                                        SuperColumnType.Data, null, null,
                                        groupsColumnName, DisplayFormatEnum.Number);
                                }

                                if (this.CreateBoolChangeAttribute)
                                {
                                    log.CaseTable.AddColumnLater(boolColumnName, TypeEnum.Boolean, false,
                                        SuperColumnType.Data, null, null,
                                        boolColumnName, DisplayFormatEnum.TrueFalse);
                                }

                                foreach (var row in log.CaseView.Rows)
                                {
                                    var events = row.Events;

                                    if (IgnoreNull)
                                    {
                                        events = row.Events.Where((p) => p.GetValue(column.ColumnName) != null).ToArray();
                                    }

                                    // Counts distinct values by grouping events on their value
                                    // with default equality. For example, values A, B, A give 2
                                    // groups, and with IgnoreNull false a null value forms its own
                                    // group.
                                    var count = events
                                        .Select((e) => new { e, value = e.GetValue(column.ColumnName) })
                                        .GroupBy((a) => { return a.value; }, (e) => { return e.e; })
                                        .Select((grp) =>
                                        {
                                            return grp;
                                        }).Count();

                                    if (this.CreateGroupCountAttribute)
                                    {
                                        row.SetValue(groupsColumnName, count);
                                    }

                                    if (this.CreateBoolChangeAttribute)
                                    {
                                        // The flag is true only when the case holds at least two
                                        // distinct values; a case with zero or one event gives
                                        // false.
                                        row.SetValue(boolColumnName, count > 1);
                                    }
                                }
                            }
                        }

                        // The change count is independent of the group and flag columns and is
                        // skipped only when its own column already exists.
                        if (CreateChangesCountAttribute && !log.CaseTable.HasColumn(changesColumnName))
                        {
                            log.CaseTable.AddColumnLater(changesColumnName, TypeEnum.Int32, false,
                                SuperColumnType.Data, null, null,
                                changesColumnName, DisplayFormatEnum.Number);

                            foreach (var row in log.CaseView.Rows)
                            {
                                var events = row.GetEventArray();

                                if (IgnoreNull)
                                {
                                    events = row.Events.Where((p) => p.GetValue(column.ColumnName) != null).ToArray();
                                }

                                // Counts adjacent event pairs whose values differ under the !=
                                // comparison. For example, values A, B, A give 2, and a case with
                                // fewer than two events keeps 0. With IgnoreNull, nulls are
                                // dropped first, so A, null, B is compared as A, B and gives 1.
                                var count = 0;
                                if (events.Length > 1)
                                {
                                    for (var i = 1; i < events.Length; i++)
                                    {
                                        if (events[i].GetValue(column.ColumnName) != events[i - 1].GetValue(column.ColumnName))
                                        {
                                            count++;
                                        }
                                    }
                                }
                                row.SetValue(changesColumnName, count);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Error creating changes for columns: {changesColumnName}, {groupsColumnName}, {boolColumnName}");
                }
            }

            return log;
        }
        /// <summary>
        /// Always returns false, so callers never skip this operator as already done. Existing
        /// columns are detected column by column inside Execute instead.
        /// </summary>
        public bool IsAlreadyCalculated(valdetor.Engine.Model.Super.SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // If the text deserializes to null, the current flag values are kept unchanged.
            var settings = (OperatorEventChanges)JsonConvert.DeserializeObject(text, typeof(OperatorEventChanges));

            if (settings != null)
            {
                IgnoreNull = settings.IgnoreNull;
                CreateChangesCountAttribute = settings.CreateChangesCountAttribute;
                CreateGroupCountAttribute = settings.CreateGroupCountAttribute;
                CreateBoolChangeAttribute = settings.CreateBoolChangeAttribute;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
