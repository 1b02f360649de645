/*
 * Rounds a numeric attribute to whole numbers and writes the result into a new Int32 column. The
 * new column goes into the same table as the source column, case or event. The source column's
 * Source decides both where the column is added and which rows are walked. The column name, the
 * target name and the midpoint rounding mode are saved to and loaded from JSON.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Case.Math
{
    public class OperatorConvertToInteger : IEnrichmentOperator
    {
        // original attribute name to convert from
       
        public string AttributeName { get; set; }

        public string NewAttributeName { get; set; }

        /// <summary>
        /// Only matters for values exactly halfway between two integers. With AwayFromZero, 2.5
        /// becomes 3 and -2.5 becomes -3, while ToEven would give 2 and -2.
        /// </summary>
        public MidpointRounding RoundingMethod { get; set; } = MidpointRounding.AwayFromZero;

        [JsonIgnore]
        public string OperatorName => GetType().Name;
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (NewAttributeName == null)
            {
                throw new EnrichmentErrorException("NewAttributeName is null");
            }

            if (AttributeName == null)
            {
                throw new EnrichmentErrorException("AttributeNames is null");
            }

            // Stays null when the source column is missing, which makes the operator return the
            // log untouched instead of failing.
            SourceEnum? sourceEnum = null;

            if (log.HasColumn(AttributeName))
            {
                var column = log.GetColumn(AttributeName);
                if (column != null)
                    sourceEnum = column.Source;
            }

            if (sourceEnum == null)
            {
                return log;
            }

            // An existing target column is reused rather than added again, so running the operator
            // a second time overwrites values in place.
            if (log.HasColumn(NewAttributeName) == false)
            {

                if (sourceEnum == SourceEnum.Case)
                {
                    log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Data, new[]
                        {
                        AttributeName
                    }, null, NewAttributeName, DisplayFormatEnum.Number);
                }
                else
                {
                    log.EventTable.AddColumnLater(NewAttributeName, TypeEnum.Int32, false, SuperColumnType.Data, new[]
                        {
                        AttributeName
                    }, null, NewAttributeName, DisplayFormatEnum.Number);
                }
            }


            // Rows whose source value is null are filtered out first and keep no value in the new
            // column. ToList takes the row list before any values are set.
            if (sourceEnum == SourceEnum.Case)
                foreach (var row in log.CaseView.Rows.Select(c => new
                {
                    c,
                    value = c.GetValue(AttributeName)
                }).Where(a => a.value != null).Select(a => a.c).ToList())
            {
                //convert float to int
                var intValue = (int)System.Math.Round((double)row.GetValue(AttributeName), RoundingMethod);

                // Sets the calculated value into the new attribute
                row.SetValue(NewAttributeName, intValue);
            }
            else
            {
                // Event-sourced attributes are handled across every event of every case in the
                // case view.
                foreach (var row in log.CaseView.GetAllEvents().Select(e => new
                {
                    e,
                    value = e.GetValue(AttributeName)
                }).Where(a => a.value != null).Select(a => a.e).ToList())
                {
                    var intValue = (int)System.Math.Round((double)row.GetValue(AttributeName), RoundingMethod);

                    // Sets the calculated value into the new attribute
                    row.SetValue(NewAttributeName, intValue);
                }
            }

            return log;
        }


        public static SuperColumn[] GetValidAttributeName(SuperCaseView caseView)
        {
            // Offers only visible Double columns from any table as choices for the source
            // attribute.
            return caseView.Log.GetAllColumns().Where(column => (column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double) && column.Hidden == false).ToArray();
        }


        public bool IsAlreadyCalculated(SuperLog log)
        {
            // Always false, so this operator is never skipped as already done.
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            // All three settings are copied only when deserialization gives an object; otherwise
            // the current settings are kept.
            var operatorConvertToInt = JsonConvert.DeserializeObject<OperatorConvertToInteger>(text);
            if (operatorConvertToInt != null)
            {
                AttributeName = operatorConvertToInt.AttributeName;
                NewAttributeName = operatorConvertToInt.NewAttributeName;
                RoundingMethod = operatorConvertToInt.RoundingMethod;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

    }
}
