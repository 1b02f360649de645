/*
 * Adds a Double case attribute giving the share of an ordered quantity left after two rejected
 * quantities are subtracted. The ordered amount is read from a case column, while each rejected
 * amount is the sum of an event column over the case's events. The three input names can only be
 * set inside the assembly, so they reach an instance through LoadSettingsFromText.
 */
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorManufactoringYield : IEnrichmentOperator
    {
        /// <summary>
        /// JsonProperty lets Json.NET set this property during deserialization even though its
        /// setter is not public.
        /// </summary>
        [JsonProperty]
        public String OrderedAttributeName { get; internal set; }
        [JsonProperty]
        public String RejectedAttribute1 { get; internal set; }
        [JsonProperty]
        public String RejectedAttribute2 { get; internal set; }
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
            log.CaseTable.AddColumnLater(NewAttributeName,
                                TypeEnum.Double,
                                false,
                                SuperColumnType.Data,
                                new string[] { OrderedAttributeName },
                                null,
                                NewAttributeName,
                                DisplayFormatEnum.Number2);

            foreach (var caseRow in log.CaseView.Rows)
            {
                object orderedValue = caseRow.GetValue(OrderedAttributeName);
                // A null sum is skipped below, so a missing rejected amount counts as zero.
                object rejectedValue1 = caseRow.AggregateEventValues(RejectedAttribute1, EventSelectionType.Sum);
                object rejectedValue2 = caseRow.AggregateEventValues(RejectedAttribute2, EventSelectionType.Sum);

                if (orderedValue == null)
                {
                    caseRow.SetValue(NewAttributeName, null);
                }
                else
                {
                    // The cast through dynamic turns a numeric stored value into a long; a
                    // fractional value loses its fraction.
                    long value = (long)(dynamic)orderedValue;//convert to int64
                    if (rejectedValue1 != null)
                    {
                        value -= (long)(dynamic)rejectedValue1;
                    }
                    if (rejectedValue2 != null)
                    {
                        value -= (long)(dynamic)rejectedValue2;
                    }
                    // The clamp means more rejects than orders gives a yield of 0 rather than a
                    // negative share.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    // This is floating-point division: ordered 100 with rejected sums 5 and 15
                    // gives 80 / 100 = 0.8. An ordered value of 0 gives NaN rather than an
                    // exception.
                    double result = (Double)value / (Double)(dynamic)orderedValue;
                    caseRow.SetValue(NewAttributeName, result);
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
            var operators = JsonConvert.DeserializeObject<OperatorManufactoringYield>(text);
            OrderedAttributeName = operators.OrderedAttributeName;
            RejectedAttribute1 = operators.RejectedAttribute1;
            RejectedAttribute2 = operators.RejectedAttribute2;
            NewAttributeName = operators.NewAttributeName;
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        #endregion
    }
}
