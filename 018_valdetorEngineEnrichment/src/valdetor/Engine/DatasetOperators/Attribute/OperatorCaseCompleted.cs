/*
 * Flags cases as completed in a boolean case column. On the first run it creates the column with
 * false for every case. On every run it sets true on each row of the view returned by the
 * configured filter list. The filter list is persisted indirectly: SaveSettingsToString stores the
 * list's own serialized text in FilterListSettings before serializing the operator, and
 * LoadSettingsFromText passes that text back to FilterList. Two static helpers give the distinct
 * string values of a column and the visible, non-calculated string columns.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseCompleted : IEnrichmentOperator
    {
        private const string CaseCompletedName = "~CaseCompleted";

        private const string CaseCompletedDisplayName = "Case Completed";

        /// <summary>
        /// Exists only to carry the filter list through JSON; Execute reads FilterList, not this
        /// text.
        /// </summary>
        public string FilterListSettings { get; set; }

        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // The false reset runs only when the column is created, so later runs never clear a
            // true flag set earlier.
            if (!log.CaseTable.HasColumn(CaseCompletedName))
            {
                log.CaseTable.AddColumnLater(CaseCompletedName, Model.TypeEnum.Boolean, false, Model.SuperColumnType.Data, null, null, CaseCompletedDisplayName, Types.DisplayFormatEnum.Unknown);

                foreach (var caseRow in log.CaseView.Rows)
                {
                    caseRow.SetValue(CaseCompletedName, false);
                }
            }

            // Rows missing from the filtered view are not touched.
            var completedCases = FilterList.Execute(log.CaseView);

            foreach (var caseRow in completedCases.Rows)
            {
                caseRow.SetValue(CaseCompletedName, true);
            }

            return log;
        }

        /// <summary>
        /// Groups on the value cast with "as string", so nulls and non-string values collapse into
        /// one null key; values "X", 7, "X" give ["X", null].
        /// </summary>
        public static string[] GetAllGroupValues(SuperCaseView caseView, string columnName)
        {
            return
            (
                from c in caseView.Rows
                let value = c.GetValue(columnName) as string
                group c by value into grp
                select grp.Key
            ).ToArray();
        }

        /// <summary>
        /// Selects String columns that are neither hidden nor calculated; Execute does not call it.
        /// </summary>
        public static SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return
            (
                from column in caseView.CaseTable.ColumnList
                where column.DataType == valdetor.Engine.Model.TypeEnum.String &&
                      column.Hidden == false &&
                      column.IsCalculated == false
                select column
            ).ToArray();
        }

        /// <summary>
        /// Always false, unlike the compare operators, which check for their output column.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// A null deserialization result or missing FilterListSettings leaves FilterList as it was.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            OperatorCaseCompleted settings = JsonConvert.DeserializeObject<OperatorCaseCompleted>(text);

            if (settings != null && settings.FilterListSettings != null)
            {
                this.FilterList.LoadSettingsFromText(settings.FilterListSettings);
            }
        }

        /// <summary>
        /// Refreshes FilterListSettings first, since FilterList itself is not serialized.
        /// </summary>
        public string SaveSettingsToString()
        {
            this.FilterListSettings = this.FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
