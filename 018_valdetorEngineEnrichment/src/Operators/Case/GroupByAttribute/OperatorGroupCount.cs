/*
 * Counts how many cases share the same combination of values in the chosen attributes and writes
 * that count into a new Int64 case attribute on each case. Execute schedules the new column and
 * drops attribute names the log does not have. It then passes the case view to the grouping step,
 * which builds a string key per row with ColumnsToString and writes each group's size back to its
 * rows. Settings travel as JSON through LoadSettingsFromText and SaveSettingsToString.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Case.GroupByAttribute
{
    public class OperatorGroupCount: IEnrichmentOperator
    {
        /// <summary>
        /// Which attributes to calculate the group over.
        /// </summary>
        public string[] AttributeNames { get; set; }

        /// <summary>
        /// The attribute name that will be created.
        /// </summary>
        public string NewAttributeName { get; set; }

        /// <summary>
        /// Excluded from the JSON settings; the name comes from the runtime type, so it is
        /// "OperatorGroupCount" for this class.
        /// </summary>
        [JsonIgnore]
        public string OperatorName
        {
            get { return GetType().Name; }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (this.NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            log.CaseTable.AddColumnLater(this.NewAttributeName, TypeEnum.Int64, false, SuperColumnType.Calculated, this.AttributeNames, null, this.NewAttributeName, DisplayFormatEnum.Number);

            // Names the log lacks are skipped rather than rejected. If none remain, every row's
            // key is the empty string, so all rows fall into one group and each row gets the total
            // row count.
            var validAttributeNames = new List<string>();
            if (this.AttributeNames != null)
            {
                foreach (var name in this.AttributeNames)
                {
                    if (log.HasColumn(name))
                        validAttributeNames.Add(name);
                }
            }
            GroupBySeveralColumnsUsingString(log.CaseView, validAttributeNames.ToArray());

            return log;
        }

        private void GroupBySeveralColumnsUsingString(SuperCaseView caseView, string[] columnNames)
        {
            if (this.NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            // Rows with equal keys form one group, and every row in a group gets the group's size,
            // so three cases with identical values each receive 3.
            foreach (var grp in caseView.Rows
                .GroupBy(c => ColumnsToString(c, columnNames))
                .Select(grp => grp).ToArray())
            {
                foreach (var c in grp)
                {
                    c?.SetValue(this.NewAttributeName, grp.Count());
                }
            }
        }

        private static string ColumnsToString(SuperCaseRow c, string[] columnNames)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var name in columnNames)
            {
                var value = c.GetValue(name);
                if (value != null)
                {
                    sb.Append($"{value}");
                }

                // A separator follows every value, including an empty one, so the values ab and c
                // give a different key from a and bc, and the two groups do not merge.
                sb.Append('\u001F');
            }

            return sb.ToString();
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // A null result leaves the current settings untouched; otherwise both settings are
            // replaced, even by null values.
            var loadedOperator = JsonConvert.DeserializeObject<OperatorGroupCount>(text);
            if (loadedOperator != null)
            {
                this.AttributeNames = loadedOperator.AttributeNames;
                this.NewAttributeName = loadedOperator.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
