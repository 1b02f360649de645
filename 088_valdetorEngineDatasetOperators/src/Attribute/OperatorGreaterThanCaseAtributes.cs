using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Enrichment operator that writes a logical case column telling whether the first case
    /// attribute is greater than the second.
    /// </summary>
    public class OperatorGreaterThanCaseAtributes : IEnrichmentOperator
    {
        public string ColumnName1 { get; set; }

        public string ColumnName2 { get; set; }

        public string NewAttributeName { get; set; }

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }


        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            var column1 = log.CaseTable.GetColumn(ColumnName1);
            var column2 = log.CaseTable.GetColumn(ColumnName2);
            // If either column has the Aggregation source, the operator returns without adding the
            // new column.
            if (column1.Source == SourceEnum.Aggregation || column2.Source == SourceEnum.Aggregation)
                return log;

            // Despite its name, this only checks that both columns share a data type; numeric type
            // is not checked.
            bool isNumeric = column1.DataType == column2.DataType;

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Boolean, false, SuperColumnType.Derived, [ColumnName1, ColumnName2],
                null, NewAttributeName, Types.DisplayFormatEnum.TrueFalse);

            // Every case gets a value: null when either attribute is missing, false when the types
            // differ, otherwise the strict comparison result.
            foreach (var row in log.CaseView.Rows)
            {
                var attribute1 = row.GetValue(ColumnName1);
                var attribute2 = row.GetValue(ColumnName2);
                if (attribute1 != null && attribute2 != null)
                {
                    if (isNumeric)
                        row.SetValue(NewAttributeName, ((IComparable)attribute1).CompareTo(attribute2) > 0);
                    else
                        row.SetValue(NewAttributeName, false);
                } else
                    row.SetValue(NewAttributeName, null);

            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public void LoadSettingsFromText(string text)
        {
            // Deserializes into OperatorEqualCaseAtributes and copies only the two column names
            // and the new attribute name.
            var operatorData = JsonConvert.DeserializeObject<OperatorEqualCaseAtributes>(text);
            this.ColumnName1 = operatorData.ColumnName1;
            this.ColumnName2 = operatorData.ColumnName2;
            this.NewAttributeName = operatorData.NewAttributeName;
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
