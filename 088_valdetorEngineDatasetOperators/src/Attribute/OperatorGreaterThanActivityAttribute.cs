using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    /// <summary>
    /// Enrichment operator that flags each case by whether the largest non-null value of one event
    /// attribute is above a fixed threshold.
    /// </summary>
    public class OperatorGreaterThanActivityAttribute : IEnrichmentOperator
    {
        public string ActivityAttributeName { get; set; }

        public Double AttributeCompareValue { get; set; }

        public string NewAttributeName { get; set; }

        public string TrueValue { get; set; }

        public string FalseValue { get; set; }

        public string OperatorName
        {
            get
            {
                return GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Only the event column's existence is checked; its type is not, so a non-numeric
            // column fails later at the comparison rather than here.
            if (log.EventTable.ColumnList.Where(p => p.ColumnName == ActivityAttributeName).FirstOrDefault() == null)
                throw new ArgumentException(ActivityAttributeName + " is no a valid Activity attribute");

            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.String, false, SuperColumnType.Derived, [ActivityAttributeName],
                null, NewAttributeName, Types.DisplayFormatEnum.Text);

            foreach (var row in log.CaseView.Rows)
            {
                // Null values are dropped so events lacking the attribute neither count toward the
                // maximum nor break it.
                var values = row.Events.Select(e => new { e, value = e.GetValue(ActivityAttributeName) }).Where(c => c.value != null).Select(c => c.value);

                // A case with no non-null values gets FalseValue; the comparison is strict, so a
                // maximum of 10 against a threshold of 10 also yields FalseValue.
                if (values.Any() && values.Max() > AttributeCompareValue)
                {
                    row.SetValue(NewAttributeName, TrueValue);
                }
                else
                {
                    row.SetValue(NewAttributeName, FalseValue);
                }

            }
            return log;
        }

        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }


        /// <summary>
        /// Copies each field from a freshly deserialized instance instead of replacing this object,
        /// so the operator keeps its identity.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var operatorData = JsonConvert.DeserializeObject<OperatorGreaterThanActivityAttribute>(text);
            this.ActivityAttributeName = operatorData.ActivityAttributeName;
            this.AttributeCompareValue = operatorData.AttributeCompareValue;
            this.TrueValue = operatorData.TrueValue;
            this.FalseValue = operatorData.FalseValue;
            this.NewAttributeName = operatorData.NewAttributeName;
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
