/*
 * Copies a case or event attribute into a new calculated string attribute by formatting each
 * non-null value as text. The source column's Source decides whether case rows or all events are
 * written. GetValidAttributeName lists the visible non-string columns offered as input.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

/// <summary>
/// For converting given attribute to text
/// </summary>

namespace valdetor.Engine.Enrichment
{
    public class OperatorConvertToText : IEnrichmentOperator
    {
        public string ColumnName { get; set; }

        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Missing names are configuration errors and throw, while a ColumnName that is absent
            // from the log is only skipped below.
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName == null");
            }

            if (ColumnName == null)
            {
                throw new EnrichmentErrorException("ColumnName == null");
            }

            if (!log.HasColumn(ColumnName))
            {
                return log;
            }

            // The column is looked up in the case table first and then in the event table; its
            // Source decides which table receives the new attribute.
            var column = log.GetColumn(ColumnName);

            if (column.Source == SourceEnum.Case)
            {
                // The new column is registered only when the table lacks it, so running again
                // writes into the existing column. It is declared calculated, with the source
                // column passed as its one input and the source display format carried over.
                if (!log.CaseTable.HasColumn(NewAttributeName))
                {
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated,
                        new[] { ColumnName }, null, NewAttributeName, column.DisplayFormat);
                }
                foreach (var c in log.CaseView.Rows)
                {
                    var value = c.GetValue(ColumnName);
                    // Rows whose source value is null get no value in the new attribute.
                    if (value != null)
                    {
                        // Formatting with no provider uses the current culture, so a double 1.5
                        // becomes "1.5" or "1,5" depending on it.
                        c.SetValue(NewAttributeName, string.Format("{0}", value));
                    }
                }
            }
            else
            {
                if (!log.EventTable.HasColumn(NewAttributeName))
                {
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Calculated,
                        new[] { ColumnName }, null, NewAttributeName, column.DisplayFormat);
                }
                foreach (var e in log.CaseView.GetAllEvents())
                {
                    var value = e.GetValue(ColumnName);
                    if (value != null)
                    {
                        e.SetValue(NewAttributeName, string.Format("{0}", value));
                    }
                }
            }
            return log;
        }

        public static string[] GetValidAttributeName(SuperCaseView caseView)
        {
            // String columns are left out, as are hidden ones.
            return (from column in caseView.Log.GetAllColumns()
                    where column.DataType != TypeEnum.String &&
                          !column.Hidden
                    select column.ColumnName).ToArray();
        }

        /// <summary>
        /// Always false, so the operator runs on every execution.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var settingsNode = JsonConvert.DeserializeObject<OperatorConvertToText>(text);
            if (settingsNode != null)
            {
                ColumnName = settingsNode.ColumnName;

                NewAttributeName = settingsNode.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
