using Newtonsoft.Json;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using System;
using System.Collections.Generic;
using static System.Net.Mime.MediaTypeNames;

namespace valdetor.Engine.Enrichment.Operators.Edge
{
    /// <summary>
    /// Entry for setting edge information. Null values mean "don't set this property".
    /// </summary>
    public class EdgeInfoEntry
    {
        /// <summary>
        /// The first activity name in the edge pair.
        /// </summary>
        public string ActivityName1 { get; set; } = string.Empty;

        /// <summary>
        /// The second activity name in the edge pair.
        /// </summary>
        public string ActivityName2 { get; set; } = string.Empty;

        /// <summary>
        /// The color for this edge (e.g., "#FF0000" or "red"). Null means don't set.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// The description for this edge. Null means don't set.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The conformance issue severity as a SeverityEnum value. Null means don't set.
        /// </summary>
        public int? ConformanceIssueSeverity { get; set; }

        /// <summary>
        /// The conformance issue source as a ConformanceIssueSourceEnum value. Null means don't set.
        /// </summary>
        public int? ConformanceSource { get; set; }

        /// <summary>
        /// Notes about the conformance constraint violation. Null means don't set.
        /// </summary>
        public string ConformanceNotes { get; set; }
    }

    /// <summary>
    /// Operator that sets edge information on a log. This includes visual properties like color
    /// and description, as well as conformance issue information.
    /// </summary>
    public class OperatorSetEdgeInformation : IEnrichmentOperator
    {
        /// <summary>
        /// The list of edge entries to set.
        /// Null values in an entry mean "don't set this property" - existing values are preserved.
        /// </summary>
        public List<EdgeInfoEntry> Entries { get; set; } = new List<EdgeInfoEntry>();

        /// <summary>
        /// Gets the name of this operator.
        /// </summary>
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Executes this operator against a log.
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Entries missing either activity name are skipped. The pair order is passed to lookup
            // as given.
            foreach (var entry in Entries)
            {
                if (string.IsNullOrEmpty(entry.ActivityName1) || string.IsNullOrEmpty(entry.ActivityName2))
                {
                    continue;
                }

                // Find or create the edge info
                var edgeInfo = log.EdgeInfoList.FindEdgeInfo(entry.ActivityName1, entry.ActivityName2);
                if (edgeInfo == null)
                {
                    // Create new edge info
                    edgeInfo = new SuperEdgeInfo(entry.ActivityName1, entry.ActivityName2, string.Empty);
                    log.EdgeInfoList.AddEdgeInfo(edgeInfo);
                }

                // Only set properties that are not null
                if (entry.Color != null)
                {
                    edgeInfo.Color = entry.Color;
                }

                if (entry.Description != null)
                {
                    edgeInfo.Description = entry.Description;
                }

                if (entry.ConformanceIssueSeverity != null)
                {
                    // The int is cast without a range check, so values outside the enum are stored
                    // as they are.
                    edgeInfo.ConformanceIssueSeverity = (SeverityEnum)entry.ConformanceIssueSeverity.Value;
                }

                if (entry.ConformanceSource != null)
                {
                    edgeInfo.ConformanceSource = (ConformanceIssueSourceEnum)entry.ConformanceSource.Value;
                }

                if (entry.ConformanceNotes != null)
                {
                    edgeInfo.ConformanceNotes = entry.ConformanceNotes;
                }
            }

            return log;
        }

        /// <summary>
        /// Provides the ability to check if an operator is already calculated.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            return false;
        }

        /// <summary>
        /// Saves the current settings for this enrichment to text for Json.
        /// </summary>
        public string SaveSettingsToString()
        {
            var settings = JsonSuperConverter.SerializeObject(this);
            return settings;
        }

        /// <summary>
        /// Loads the enrichment settings.
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            var operatorSettings = JsonConvert.DeserializeObject<OperatorSetEdgeInformation>(text);
            if (operatorSettings != null)
            {
                // Replaces the list wholesale; a JSON null for Entries leaves it null and makes
                // Execute throw.
                Entries = operatorSettings.Entries;
            }
        }
    }
}
