/*
 * Adds a boolean case column that records, for each case, whether two named case attributes hold
 * equal values. Execute returns the log untouched if any of the three names is null or if either
 * source column is missing. Otherwise it adds the target column and fills it row by row.
 * IsAlreadyCalculated reports true once the target column exists, and the settings methods copy
 * the three names to and from JSON.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorCaseCompareAttributes : IEnrichmentOperator
    {
        public string CaseColumnName1 { get; set; }
        public string CaseColumnName2 { get; set; }
        public string NewAttributeName { get; set; }

        [JsonIgnore]
        public string OperatorName => this.GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (CaseColumnName1 == null)
            {
                return log;
            }

            if (CaseColumnName2 == null)
            {
                return log;
            }

            if (NewAttributeName == null)
            {
                return log;
            }

            if (!log.CaseTable.HasColumn(CaseColumnName1))
            {
                return log;
            }

            if (!log.CaseTable.HasColumn(CaseColumnName2))
            {
                return log;
            }

            log.CaseTable.AddColumnLater(NewAttributeName, valdetor.Engine.Model.TypeEnum.Boolean, false, valdetor.Engine.Model.SuperColumnType.Data, null, null, NewAttributeName, valdetor.Engine.Types.DisplayFormatEnum.Unknown);

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Both values are read as dynamic, so == binds on their runtime types: boxed ints
                // 3 and 3 compare true, where object reference equality would not. Runtime types
                // with no == operator between them raise a runtime binder error.
                dynamic value1 = caseRow.GetValue(CaseColumnName1);
                dynamic value2 = caseRow.GetValue(CaseColumnName2);

                // When either value is null, nothing is written to the new column for that case,
                // so it does not get false.
                if ( value1 != null && value2 != null )
                {
                    caseRow.SetValue(NewAttributeName, value1 == value2);
                }
            }

            return log;
        }

        /// <summary>
        /// Keyed only on whether the target column is present, so any existing column with that
        /// name counts as already calculated.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Only the three names are copied; if deserialization yields null, the current settings
        /// stay as they are.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            OperatorCaseCompareAttributes settings = JsonConvert.DeserializeObject<OperatorCaseCompareAttributes>(text);
            if (settings != null)
            {
                this.CaseColumnName1 = settings.CaseColumnName1;
                this.CaseColumnName2 = settings.CaseColumnName2;
                this.NewAttributeName = settings.NewAttributeName;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
