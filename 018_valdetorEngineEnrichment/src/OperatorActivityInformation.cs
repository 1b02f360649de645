/*
 * Holds per-activity settings such as flags for variant calculation, existence and termination.
 * Execute validates ActivityName and returns the log unchanged, so these values matter only where
 * other code reads them from the operator. The settings round-trip through JSON.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;

namespace valdetor.Engine.Enrichment
{
    public class OperatorActivityInformation : IEnrichmentOperator
    {
        public string ActivityName { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool IsDerived { get; set; }

        /// <summary>
        /// Defaults to true. Because the deserialized object is built with this initializer, JSON
        /// without the property also leaves it true after LoadSettingsFromText.
        /// </summary>
        public bool UseInVariantCalculation { get; set; } = true;

        public bool MustExist { get; set; }

        public bool AllowOnce { get; set; }

        public bool IsTerminatingActivity { get; set; }

        [JsonIgnore]
        public string OperatorName => GetType().Name;
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            if (ActivityName == null)
                throw new ArgumentNullException($"{nameof(ActivityName)} == null");
            return log;
        }

        /// <summary>
        /// Always false, although Execute changes nothing.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log) => false;

        public void LoadSettingsFromText(string text)
        {
            // All eight settings are replaced together, and only when deserialization returns an
            // object.
            OperatorActivityInformation enrichmentOperator = JsonConvert.DeserializeObject<OperatorActivityInformation>(text);
            if (enrichmentOperator != null)
            {
                ActivityName = enrichmentOperator.ActivityName;
                Name = enrichmentOperator.Name;
                DisplayName = enrichmentOperator.DisplayName;
                IsDerived = enrichmentOperator.IsDerived;
                UseInVariantCalculation = enrichmentOperator.UseInVariantCalculation;
                MustExist = enrichmentOperator.MustExist;
                AllowOnce = enrichmentOperator.AllowOnce;
                IsTerminatingActivity = enrichmentOperator.IsTerminatingActivity;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
