/*
 * Changes how an attribute is shown by setting the DisplayName of the matching case or event
 * column, leaving its name and its values untouched. The two names are kept as JSON through
 * SaveSettingsToString and LoadSettingsFromText.
 */
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using Newtonsoft.Json;
using System;

/// <summary>
/// This enrichment operation allows you to set the display name of an attribute
/// </summary>

namespace valdetor.Engine.Enrichment
{
    public class OperatorAttributeSetDiplayName : IEnrichmentOperator
    {
        /// <summary>
        /// Both settings start as empty strings, so an instance built by the parameterless
        /// constructor, as used when deserializing, never holds null.
        /// </summary>
        public string AttributeName { get; set; } = String.Empty;

        public string NewAttributeDisplayName { get; set; } = String.Empty;

        public OperatorAttributeSetDiplayName()
        {

        }

        public OperatorAttributeSetDiplayName(string attributeName, string newAttributeDisplayName)
        {
            AttributeName = attributeName;
            NewAttributeDisplayName = newAttributeDisplayName;
        }

        [JsonIgnore]
        public string OperatorName
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // An attribute name not found in the log is ignored, and the log comes back unchanged.
            if (log.HasColumn(AttributeName))
            {
                var column = log.GetColumn(AttributeName);
                if (column != null)
                {
                    column.DisplayName = NewAttributeDisplayName;
                }
            }

            return log;
        }

        /// <summary>
        /// Always false, so the operator is run again every time.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        public void LoadSettingsFromText(string text)
        {
            var enrichment = JsonConvert.DeserializeObject<OperatorAttributeSetDiplayName>(text);
            // A null result, as from the JSON text "null", leaves the current settings as they
            // are.
            if (enrichment != null)
            {
                AttributeName = enrichment.AttributeName;
                NewAttributeDisplayName = enrichment.NewAttributeDisplayName;
            }
        }


        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
