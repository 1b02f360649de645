using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EnrichmentBlock
{
    /// <summary>
    /// Enrichment operator details
    /// </summary>
    public record EnrichmentOperatorReturn
    {
        /// <summary>
        /// Name of the operator class
        /// </summary>
        [JsonPropertyName("operatorName")]
        public required string OperatorName { get; init; }

        /// <summary>
        /// Display name for the operator
        /// </summary>
        [JsonPropertyName("displayName")]
        public required string DisplayName { get; init; }

        /// <summary>
        /// Type of enrichment block
        /// </summary>
        [JsonPropertyName("blockType")]
        public required string BlockType { get; init; }

        /// <summary>
        /// Category of the operator
        /// </summary>
        [JsonPropertyName("category")]
        public string? Category { get; init; }

        /// <summary>
        /// Description of what the operator does
        /// </summary>
        [JsonPropertyName("description")]
        public string? Description { get; init; }
    }

    /// <summary>
    /// List of available enrichment operators
    /// </summary>
    public record EnrichmentOperatorListReturn
    {
        /// <summary>
        /// Total number of operators
        /// </summary>
        [JsonPropertyName("totalCount")]
        public int TotalCount { get; init; }

        /// <summary>
        /// Operators grouped by block type
        /// </summary>
        [JsonPropertyName("byBlockType")]
        public Dictionary<string, List<EnrichmentOperatorReturn>> ByBlockType { get; init; }

        /// <summary>
        /// All operators
        /// </summary>
        [JsonPropertyName("operators")]
        public List<EnrichmentOperatorReturn> Operators { get; init; }

        /// <summary>
        /// Both collections start empty and are filled separately. Nothing here keeps TotalCount,
        /// Operators and the grouped entries consistent with each other.
        /// </summary>
        public EnrichmentOperatorListReturn()
        {
            // Uses the default string comparer, which is ordinal and case-sensitive, so block
            // types "SQL" and "sql" would become two separate groups.
            ByBlockType = new Dictionary<string, List<EnrichmentOperatorReturn>>();
            // Starts empty so an empty catalogue serializes as "operators": [] rather than null.
            Operators = new List<EnrichmentOperatorReturn>();
        }
    }
}
