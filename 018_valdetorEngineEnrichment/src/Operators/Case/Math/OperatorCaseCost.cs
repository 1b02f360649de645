/*
 * Computes a per-case total cost by adding up the estimated cost of the activity behind each
 * event, and stores it in a new currency-formatted Double column on the case table. The only
 * setting is the target column name, which is saved to and loaded from JSON.
 */
using Newtonsoft.Json;
using System;
using valdetor.Engine.Types;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Enrichment.Operators.Case.Math
{
    public class OperatorCaseCost : IEnrichmentOperator
    {
        public string NewAttributeName { get; set; } = "Case Cost";

        [JsonIgnore]
        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (string.IsNullOrWhiteSpace(NewAttributeName))
                throw new EnrichmentErrorException("NewAttributeName is null or empty");

            // The column is registered before any row is written, so the SetValue calls below have
            // a target.
            log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.Double, false, SuperColumnType.Data, null, null, NewAttributeName, DisplayFormatEnum.Currency);

            foreach (var row in log.CaseView.Rows)
            {
                var totalCost = 0.0;
                // Keeps cases with no costed activity apart from cases whose costs really add up
                // to zero.
                var hasCostData = false;
                // Activities are looked up by name for every event, so a repeated activity is
                // counted each time. For example, events A (cost 5), B (no cost) and A again give
                // 10.
                foreach (var eventRow in row.GetEventArray())
                {
                    var activityInfo = log.ActivityInfoList.FindInfo(eventRow.Activity);
                    if (activityInfo?.EstimatedCost != null)
                    {
                        totalCost += activityInfo.EstimatedCost.Value;
                        hasCostData = true;
                    }
                }

                // Cases with no cost data are left without a value rather than set to 0.
                if (hasCostData)
                    row.SetValue(NewAttributeName, totalCost);
            }

            return log;
        }

        /// <summary>
        /// Reports true as soon as the column exists, whether or not any case has a value in it.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }

        public void LoadSettingsFromText(string text)
        {
            // If the text deserializes to null, such as the literal "null", the current name is
            // kept.
            var operatorCaseCost = JsonConvert.DeserializeObject<OperatorCaseCost>(text);
            if (operatorCaseCost != null)
                NewAttributeName = operatorCaseCost.NewAttributeName;
        }
    }
}
