/*
 * Adds a calculated case attribute that copies one case attribute's value when another case
 * attribute is true. Execute reads the flag column and the select column from the case table. If
 * either comes from events, it returns the log unchanged; otherwise it registers the new column
 * and fills it row by row over the case view. The three settings (two source names and the new
 * name) travel as JSON through LoadSettingsFromText and SaveSettingsToString, and
 * IsAlreadyCalculated reports the work as done once the new column exists.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Runtime.CompilerServices;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorSelectAtributesIfOtherAttributeIsTrue : IEnrichmentOperator
    {
        public string AttributeTrue { get; set; }

        public string AttributeSelect { get; set; }

        public string NewAttributeName { get; set; }
        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var column = log.CaseTable.GetColumn (this.AttributeTrue);
            var columnSelect = log.CaseTable.GetColumn(this.AttributeSelect);
            // Only case-level attributes are handled; if either source is an event attribute, the
            // log comes back unchanged and no new column is added.
            if ((column.Source == SourceEnum.Event) || (columnSelect.Source == SourceEnum.Event))
            {
                return log;
            }

            // The new column takes the select column's data type and display format and lists both
            // source attributes as its inputs.
            log.CaseTable.AddColumnLater (this.NewAttributeName, columnSelect.DataType, false, SuperColumnType.Calculated, new string[] { this.AttributeTrue, this.AttributeSelect }, null, this.NewAttributeName, columnSelect.DisplayFormat);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var value1 = caseRow.GetValue(this.AttributeTrue);
                var valueSelect = caseRow.GetValue(this.AttributeSelect);
                if ((value1 != null) && (valueSelect != null))
                {
                    // The flag is tested through dynamic, so its runtime value must convert to
                    // bool; true copies the selected value, while false writes the integer 0
                    // whatever the select column's type.
                    if ((dynamic)value1)
                    {
                        caseRow.SetValue(this.NewAttributeName, (dynamic)valueSelect);
                    }
                    else
                    {
                        caseRow.SetValue(this.NewAttributeName, 0);
                    }
                }
                else
                {
                    // A missing flag or select value leaves null in the new column; the cast only
                    // gives the null a type for the SetValue call.
                    caseRow.SetValue(this.NewAttributeName, (string)null);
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
            // Deserializes a whole operator from the JSON text and copies just its three settings
            // onto this instance.
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSelectAtributesIfOtherAttributeIsTrue>(text);
            this.AttributeTrue = operatorSettings.AttributeTrue;
            this.AttributeSelect = operatorSettings.AttributeSelect;
            this.NewAttributeName = operatorSettings.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
