/*
 * Relabels columns across the whole log with display names looked up in the StandardAttributesBase
 * given at construction; a column keeps its current DisplayName when the lookup returns null or
 * empty.
 */
using System;
using System.Text.Json.Serialization;
using valdetor.Engine.EnrichmentAPI;
using Newtonsoft.Json;
using valdetor.Engine.Helpers;
using valdetor.Engine.Standards;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.DatasetOperators.Attribute
{
    public class OperatorAttributeSetDisplayNamesEtc : IEnrichmentOperator
    {
        public OperatorAttributeSetDisplayNamesEtc(StandardAttributesBase attributes)
        {
			_attributes = attributes;
        }

        private StandardAttributesBase _attributes { get; }

        public string OperatorName => GetType().Name;

        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            foreach (var column in log.GetAllColumns())
            {
                var columnDisplayName = _attributes.GetColumnDisplayName(column.ColumnName);
                if (!string.IsNullOrEmpty(columnDisplayName))
                {
                    column.DisplayName = columnDisplayName;
                }
            }

            return log;
        }

        /// <summary>
        /// Always false, so the relabelling runs on every execution.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// The settings text is ignored; the only configuration is the attributes object passed to
        /// the constructor.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
