/*
 * Adds a Boolean case attribute that records, for each case, whether the first of two case columns
 * is greater than or equal to the second. Execute returns early if either source column comes from
 * a view, registers the new column, then fills it for every row of the case view.
 * LoadSettingsFromText and SaveSettingsToString carry the three column names through JSON, so they
 * must be set before Execute runs.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorGreaterThanOrEqaulCaseAtributes : IEnrichmentOperator
    {
        public String ColumnName1 { get; set; }
        public String ColumnName2 { get; set; }
        public String NewAttributeName { get; set; }

        #region IEnrichmentOperator

        public String OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(Model.Super.SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var column1 = log.CaseTable.GetColumn(ColumnName1);
            var column2 = log.CaseTable.GetColumn(ColumnName2);
            // Returning before AddColumnLater means no new column exists for view-based inputs, so
            // IsAlreadyCalculated stays false.
            if (column1.Source == SourceEnum.View || column2.Source == SourceEnum.View)
            {
                return log;
            }

            // The types are compared once, on DataType, not per row; when they differ, every
            // non-null pair gets false instead of a real comparison.
            var sameColumnType = column1.DataType == column2.DataType;

            log.CaseTable.AddColumnLater(NewAttributeName,
                                    TypeEnum.Boolean,
                                    false,
                                    SuperColumnType.Data,
                                    new string[] { ColumnName1, ColumnName2 },
                                    null,
                                    NewAttributeName,
                                    DisplayFormatEnum.Text);

            foreach (var caseRow in log.CaseView.Rows)
            {
                var value1 = caseRow.GetValue(ColumnName1);
                var value2 = caseRow.GetValue(ColumnName2);

                // If either value is missing, the result is null rather than false.
                if (value1 != null && value2 != null)
                {
                    if (sameColumnType)
                    {
                        // The dynamic operator is resolved at run time against the stored values:
                        // 5 and 3 give true, 3 and 5 give false, and equal values give true.
                        caseRow.SetValue(NewAttributeName, ((dynamic)value1 >= (dynamic)value2));
                    }
                    else
                    {
                        caseRow.SetValue(NewAttributeName, false);
                    }
                }
                else
                {
                    caseRow.SetValue(NewAttributeName, null);
                }
            }

            return log;
        }

        public Boolean IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            var operators = JsonConvert.DeserializeObject<OperatorGreaterThanOrEqaulCaseAtributes>(text);
            ColumnName1 = operators.ColumnName1;
            ColumnName2 = operators.ColumnName2;
            NewAttributeName = operators.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
