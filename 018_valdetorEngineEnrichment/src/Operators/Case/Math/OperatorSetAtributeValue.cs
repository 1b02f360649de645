/*
 * Holds settings for giving cases a fixed value in a new attribute, with JSON save and load and a
 * helper that lists numeric columns. Execute only checks that NewAttributeName and Value are set,
 * throws EnrichmentErrorException otherwise, and returns the log unchanged. The filter list is
 * serialized separately into FilterListSettings, so SaveSettingsToString refreshes it before
 * serializing the object.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.Engine.Enrichment.Operators.Case.Math
{
    public class OperatorSetAtributeValue : IEnrichmentOperator
    {
        /// <summary>
        /// The value that we want to set the new column to
        /// </summary>
        public object Value { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName { get { return GetType().Name; } }

        public string FilterListSettings { get; set; }
        [JsonIgnore]
        public SuperFilterList FilterList { get; set; } = new SuperFilterList();

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
                throw new EnrichmentErrorException("NewAttributeName is null");

            if (Value == null)
                throw new EnrichmentErrorException("Value is null");

            return log;
        }

        /// <summary>
        /// Gets the numeric, visible attributes of the log, its event table or its case table.
        /// </summary>
        /// <param name="caseView"></param>
        /// <param name="sourceEnum"></param>
        /// <returns></returns>
        public static SuperColumn[] GetValidAttributeName(SuperCaseView caseView, SourceEnum? sourceEnum = null)
        {
            // No source means columns from the whole log, Event means the event table, and any
            // other source falls back to the case table; each branch keeps visible Int64, Int32 or
            // Double columns.
            if (sourceEnum == null)
                return caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double) && column.Hidden == false).ToArray();

            if (sourceEnum == SourceEnum.Event)
                return caseView.Log.EventTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double) && column.Hidden == false).ToArray();

            return caseView.CaseTable.ColumnList.Where(column => (column.DataType == TypeEnum.Int64 || column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Int32 || column.DataType == TypeEnum.Double) && column.Hidden == false).ToArray();
        }

        /// <summary>
        /// Reports the work as done once the case table has a column with the target name, whatever
        /// that column holds.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Load the settings of the current page from the json text
        /// </summary>
        /// <param name="text"></param>
        public void LoadSettingsFromText(string text)
        {
            var operatorTemp = JsonConvert.DeserializeObject<OperatorSetAtributeValue>(text);
            if (operatorTemp != null)
            {
                // Because Value is typed as object, Json.NET restores JSON numbers as Int64 or
                // Double and JSON objects as JObject, so the loaded type need not match the type
                // that was saved.
                Value = operatorTemp.Value;
                NewAttributeName = operatorTemp.NewAttributeName;
                if (operatorTemp.FilterListSettings != null)
                    FilterList.LoadSettingsFromText(operatorTemp.FilterListSettings);
            }
        }

        /// <summary>
        /// Write out the current page settings as a json
        /// </summary>
        /// <returns></returns>
        public string SaveSettingsToString()
        {
            // The filter list is marked JsonIgnore, so its settings must be copied into
            // FilterListSettings first or the saved JSON would hold stale filter settings.
            FilterListSettings = FilterList.SaveSettingsToString();
            return ValdetorJson.SerializeObject(this);
        }
    }
}
