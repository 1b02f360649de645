using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

/// <summary>
/// Replaces text attribute values with numbered placeholders
/// </summary>

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Overwrites text values in place, so the original values are lost in the returned log.
    /// </summary>
    public class OperatorAnonymizeAllAttributes : IEnrichmentOperator
    {
        public string[] AttributeNames { get; set; }

        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        /// <summary>
        /// Replaces the values of the given attributes with numbered placeholders.
        /// When no attributes are given, all visible, non calculated text attributes are used,
        /// except the case id and the activity.
        /// This function will always return a log, even if no update was applied.
        /// </summary>
        /// <param name="log">Log to operate upon</param>
        /// <param name="enrichmentBlockId">Not used here</param>
        /// <param name="executionSettings">Not used here</param>
        /// <returns>Updated Super_Log</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // With no attribute names set, every visible, non-calculated text column is
            // anonymized, except the case id and the activity, which stay readable.
            if (AttributeNames == null || AttributeNames.Length == 0)
            {
                foreach (var c in log.CaseTable.ColumnList)
                {
                    if (!c.Hidden &&
                        c.ColumnName != log.CaseTable.CaseIdColumnName && 
                        !c.IsCalculated && c.DataType == TypeEnum.String)
                    {
                        AnonymizeCaseColumn(log, c);
                    }
                }
                foreach (var c in log.EventTable.ColumnList)
                {
                    if (!c.Hidden &&
                        !c.IsCalculated &&
                       c.ColumnName != log.EventTable.ActivityColumnName && c.DataType == TypeEnum.String)
                    {
                        AnonymizeEventColumn(log, c);
                    }
                }
            }
            else
            {
                // Explicit names are not filtered by type, visibility or the case id and activity
                // rules. Names missing from the log are silently ignored.
                foreach (var name in AttributeNames)
                {
                    if (log.HasColumn(name))
                    {
                        var column = log.GetColumn(name);
                        if (column != null)
                        {
                            if (column.Source == SourceEnum.Case)
                            {
                                AnonymizeCaseColumn(log, column);
                            }
                            else
                            {
                                AnonymizeEventColumn(log, column);
                            }
                        }
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Equal values share one placeholder, numbered by first appearance in row order. For
        /// example, values A, B, A in column "City" become "City 0001", "City 0002", "City 0001".
        /// </summary>
        private void AnonymizeCaseColumn(SuperLog log, SuperColumn column)
        {
            if (column.ColumnName == null)
            {
                return;
            }
            Log.Information("AnonymizeCaseColumn - " + column.ColumnName);
            string columnName = column.ColumnName;

            // Null values are left out, so they stay null instead of getting a placeholder.
            var groups = (from c in log.CaseView.Rows
                          let valueText = (object)c.GetValue(columnName)
                          where valueText != null
                          select new { c, valueText })
                         .GroupBy(a => a.valueText, a => a.c)
                         .Select((IGrouping<object, SuperCaseRow> grp) => grp).ToArray();

            var count = 0;
            foreach (var group in groups)
            {
                count++;
                foreach (var c in group.ToArray())
                {
                    // The :0000 format pads to four digits. Beyond 9999 distinct values the number
                    // simply grows longer.
                    c.SetValue(columnName, $"{columnName} {count:0000}");
                }
            }
        }

        /// <summary>
        /// Works like AnonymizeCaseColumn, but numbers values across all events of the log.
        /// </summary>
        private void AnonymizeEventColumn(SuperLog log, SuperColumn column)
        {
            if (column.ColumnName == null)
            {
                return;
            }
            Log.Information("AnonymizeEventColumn - " + column.ColumnName);
            string columnName = column.ColumnName;

            var groups = (from e in log.CaseView.GetAllEvents()
                          let valueText = (object)e.GetValue(columnName)
                          where valueText != null
                          select new { e, valueText })
                         .GroupBy(a => a.valueText, a => a.e)
                         .Select((IGrouping<object, SuperEventRow> grp) => grp).ToArray();

            var count = 0;
            foreach (var group in groups)
            {
                count++;
                foreach (var e in group.ToArray())
                {
                    e.SetValue(columnName, $"{columnName} {count:0000}");
                }
            }
        }

        /// <summary>
        /// Mirrors the automatic selection in Execute, so the choices offered match what an empty
        /// selection would anonymize.
        /// </summary>
        public static SuperColumn[] GetValidAttributeName(SuperCaseView caseView)
        {
            return (from column in caseView.Log.GetAllColumns()
                    where column.DataType == TypeEnum.String &&
                    !column.IsCalculated &&
                    !column.Hidden &&
                    column.ColumnName != caseView.CaseTable.CaseIdColumnName && 
                    column.ColumnName != caseView.Log.EventTable.ActivityColumnName
                    select column).ToArray();
        }

        /// <summary>
        /// Enrichment Operators must implement IsAlreadyCalculated()
        /// This is used to prevent recalculation of operators
        /// </summary>
        /// <param name="log">Log with enrichments that contains the current Enrichment</param>
        /// <returns>true if previously calculated, false otherwise</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Enrichment Operators must implement LoadSettingsFromText()
        /// This is used when re-loading a saved operator from its JSON settings text
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var settingsNode = JsonConvert.DeserializeObject<OperatorAnonymizeAllAttributes>(text);
            if (settingsNode != null)
            {
                AttributeNames = settingsNode.AttributeNames;
            }
        }

        /// <summary>
        /// Enrichment Operators must implement SaveSettingsToString()
        /// This is the opposite of LoadSettingsFromText()
        /// </summary>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
