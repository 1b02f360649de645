using valdetor.Engine.Enrichment.Operators;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.Enrichment.Operators.Both
{
    /// <summary>
    /// Replaces the values of one column in place through the log's anonymization; a missing name
    /// or column is a silent no-op rather than an error.
    /// </summary>
    public class EnrichmentAnonymizeColumn : IEnrichmentOperator
    {
        /// <summary>
        /// Column name to anonymize.
        /// Anomymization is performed in place.
        /// </summary>
        public string ColumnName { get; set; }

        public string OperatorName
        {
            get
            {
                return "EnrichmentAnonymizeColumn";
            }
        }

        /// <summary>
        /// Execute the operator.
        /// </summary>
        /// <param name="log">The SuperLog containing the data.</param>
        /// <returns>The SuperLog.</returns>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // An empty or null name returns the log untouched, so an unconfigured step does not
            // stop the enrichment block.
            if (string.IsNullOrEmpty(ColumnName))
            {
                return log;
            }
            var anonColumn = log.GetColumn(ColumnName);
            if (anonColumn == null)
            {
                return log;
            }

            log.AnonymizeColumn(ColumnName);
            return log;
        }

        /// <summary>
        /// Check to see if the results for this block of enrichment have already been calculated.
        /// No need to recalculate, the results of this enrichment will be loaded from the resulting event log.
        /// </summary>
        /// <returns>If already calculated then return true.</returns>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Load the configuration settings for the operation.
        /// </summary>
        /// <param name="text">The configuration text</param>
        public void LoadSettingsFromText(string text)
        {
            // The "as" cast yields null for an unexpected result, and then the current ColumnName
            // is kept.
            EnrichmentAnonymizeColumn operatorData =
                JsonConvert.DeserializeObject(text, typeof(EnrichmentAnonymizeColumn)) as EnrichmentAnonymizeColumn;
            if (operatorData != null)
            {
                ColumnName = operatorData.ColumnName;
            }
        }

        /// <summary>
        /// Save the settings for the operation.
        /// </summary>
        /// <returns>The serialized configuration text.</returns>
        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        /// <summary>
        /// Offers only visible case-table columns of string, Int32 or Int64 type, even though
        /// Execute itself accepts any column name it can resolve.
        /// </summary>
        public SuperColumn[] GetValidColumns(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList
                .Where(column =>
                    //is string
                    ((column.DataType == TypeEnum.String)
                    //is integer
                    || (column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Int64))
                    &&
                    //isHidden == false
                    (column.Hidden == false) &&
                    //ColumnType == case
                    (column.ColumnType == SuperColumnType.Data))
                .ToArray();
        }
    }
}
