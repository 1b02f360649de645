/*
 * Copies a case attribute into a new calculated case column, but only for cases that pass a
 * condition filter. Execute checks that the source column exists and runs ConditionFilter over the
 * case view. It then writes the source value into the new column for each filtered case whose
 * value is not null; cases outside the filter get no value set. A null or failing filter result
 * ends the run with the log unchanged and no column added. Settings round-trip as JSON, and
 * IsAlreadyCalculated is true once the new column exists.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter.Attribute;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Standards;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorSelectCaseAttributeOnCondition : IEnrichmentOperator
    {
        public OperatorSelectCaseAttributeOnCondition()
        {
            // Gives a freshly built operator a filter object before any settings are loaded.
            this.ConditionFilter = new FilterAttribute();
        }

        /// <summary>
        /// JsonProperty lets Json.NET fill the internal setter when the settings are deserialized.
        /// </summary>
        [JsonProperty]
        public ValdetorAttribute Attribute { get; internal set; }

        public FilterAttribute ConditionFilter { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (!log.CaseTable.HasColumn(this.Attribute.Name))
            {
                return log;
            }

            SuperCaseView view;

            // Any exception from the filter is swallowed and handled like a null view: the log
            // goes back unchanged.
            try
            {
                view = this.ConditionFilter.Filter(log.CaseView);
                if (view == null)
                {
                    return log;
                }
            } catch
            {
                return log;
            }

            // Deferred query; only filtered cases with a non-null source value are visited by the
            // loop below.
            var rows = view.Rows.Where(c => (c.GetValue(this.Attribute.Name) != null));


            var selectedColumn = log.CaseTable.GetColumn(this.Attribute.Name);

            // The data type comes from the case table column, but the input list and display name
            // come from Attribute.DisplayName and the format from Attribute.DisplayFormat.
            log.CaseTable.AddColumnLater(this.NewAttributeName, selectedColumn.DataType, false, SuperColumnType.Calculated, new string[] { this.Attribute.DisplayName }, null, this.Attribute.DisplayName, this.Attribute.DisplayFormat);

            foreach (var caseRow in rows)
            {
                var caseValue = caseRow.GetValue(this.Attribute.Name);
                if (caseValue != null)
                {
                    caseRow.SetValue(this.NewAttributeName, (dynamic)caseValue);
                }
            }

            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(this.NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Attribute, NewAttributeName and ConditionFilter are copied over from the saved settings.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSelectCaseAttributeOnCondition>(text);

            this.Attribute = operatorSettings.Attribute;
            this.NewAttributeName = operatorSettings.NewAttributeName;
            this.ConditionFilter = operatorSettings.ConditionFilter;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
