/*
 * Derives a string case attribute by combining, for each case, the values of chosen string
 * attributes and the names of chosen boolean attributes that are true. Execute resolves the
 * configured names to existing case columns and adds the target column when it is absent. It then
 * optionally narrows the rows with the filter list and writes each row's combined text into the
 * target. Settings round-trip as JSON, with the filter list carried as a nested JSON string in
 * FilterListSettings, so saving must refresh that string before serializing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Helpers;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Types;
using System.Linq;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment.Operators.Case.Lookup
{
    public class OperatorCaseCategoryAttribute : IEnrichmentOperator
    {
        public string[] AttributeNames { get; set; }
        public string NewAttributeName { get; set; }
        public string FilterListSettings { get; set; }
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();
        [JsonIgnore]
        public string OperatorName { get { return GetType().Name; } }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Missing configuration leaves the log untouched rather than failing.
            if (NewAttributeName == null)
                return log;
            if (AttributeNames == null)
                return log;

            var usedColumns = new List<SuperColumn>();
            // Names that are not columns of the case table are skipped silently; if none of them
            // resolve, the log is returned unchanged.
            foreach (var columnName in AttributeNames)
            {
                if (log.CaseTable.HasColumn(columnName))
                {
                    var column = log.CaseTable.GetColumn(columnName);
                    if (column != null)
                        usedColumns.Add(column);
                }
            }
            if (usedColumns.Count == 0)
                return log;

            // The new column is typed as string and is only created when no column of that name
            // exists, so a rerun reuses and overwrites it.
            if (!log.CaseTable.HasColumn(NewAttributeName))
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.Unknown);

            var view = log.CaseView;
            // With an empty filter list every row of the case view is written; otherwise only rows
            // that pass the filter get a value.
            if (FilterList.List.Count > 0)
                view = FilterList.Execute(log.CaseView);

            // Rows are grouped by their combined text, and each row then receives its group's key,
            // which equals the row's own combined value; rows with nothing to combine get null.
            var rows = view.Rows.Select(c => new { c = c, combinedValue = CombinedValue(c, usedColumns) })
                .GroupBy(c => c.combinedValue, c => c.c)
                .Select(grp => grp)
                .ToList();

            foreach (var group in rows)
            {
                foreach (var c in group.ToArray())
                    c.SetValue(NewAttributeName, group.Key);
            }

            return log;
        }

        /// <summary>
        /// Joins with " | " the values of string columns and the names of boolean columns that are
        /// true, in the order of the configured names; null values and other data types add
        /// nothing. Example: Region = "North", Urgent = true, Closed = false gives "North |
        /// Urgent".
        /// </summary>
        private static string CombinedValue(SuperCaseRow caseRow, List<SuperColumn> columns)
        {
            var combinedValue = new StringBuilder();
            if (columns == null)
                return null;
            foreach (var column in columns)
            {
                dynamic value = caseRow.GetValue(column.ColumnName);
                if (value != null)
                {
                    if (column.DataType == TypeEnum.String)
                    {
                        if (combinedValue.Length > 0)
                            combinedValue.Append(" | ");
                        combinedValue.Append($"{value}");
                    }
                    else if (column.DataType == TypeEnum.Boolean && value == true)
                    {
                        if (combinedValue.Length > 0)
                            combinedValue.Append(" | ");
                        combinedValue.Append($"{column.ColumnName}");
                    }
                    
                }
            }
            // Returning null instead of an empty string leaves the attribute unset for rows with
            // no contribution.
            if (combinedValue.Length == 0)
                return null;

            return combinedValue.ToString();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Load the settings of the current page from the json text
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            var operatorTemp = JsonConvert.DeserializeObject<OperatorCaseCategoryAttribute>(text);
            if (operatorTemp != null)
            {
                if (operatorTemp.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(operatorTemp.FilterListSettings);
                AttributeNames = operatorTemp.AttributeNames;
                NewAttributeName = operatorTemp.NewAttributeName;
            }
        }

        /// <summary>
        /// Write out the current page settings as a json
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Offers visible string and boolean columns, the only types CombinedValue draws on.
        /// </summary>
        public static string[] GetValidAttributeNames(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.String || column.DataType == TypeEnum.Boolean) && !column.Hidden).Select(column => column.ColumnName).ToArray();
        }
    }
}
