using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.EventLog
{
    /// <summary>
    /// Container class for returning variant analysis results
    /// </summary>
    public record VariantListReturn
    {
        /// <summary>
        /// Gets or sets the total number of variants
        /// </summary>
        [JsonPropertyName("totalVariants")]
        public int TotalVariants { get; set; }

        /// <summary>
        /// Gets or sets the percentage of cases covered by the top variants
        /// </summary>
        [JsonPropertyName("topVariantsCoverage")]
        public double TopVariantsCoverage { get; set; }

        /// <summary>
        /// Gets or sets the list of variants (limited to top N for response size)
        /// </summary>
        [JsonPropertyName("variants")]
        public List<VariantInfo> Variants { get; set; } = new List<VariantInfo>();
    }

    /// <summary>
    /// Information for a single variant
    /// </summary>
    public record VariantInfo
    {
        /// <summary>
        /// 1-based rank by case count (1 = most common)
        /// </summary>
        [JsonPropertyName("rank")]
        public int Rank { get; set; }

        /// <summary>
        /// Variant name from the name automation, or "Variant #N" if no name automation configured
        /// </summary>
        [JsonPropertyName("variantName")]
        public string VariantName { get; set; } = string.Empty;

        /// <summary>
        /// Variant description (always "Variant #N")
        /// </summary>
        [JsonPropertyName("variantDescription")]
        public string VariantDescription { get; set; } = string.Empty;

        /// <summary>
        /// Variant path as arrow-separated activity names (e.g., "Start -> Create PO -> Approve -> End")
        /// </summary>
        [JsonPropertyName("variant")]
        public string Variant { get; set; } = string.Empty;

        /// <summary>
        /// Number of activities in the variant path
        /// </summary>
        [JsonPropertyName("activityCount")]
        public int ActivityCount { get; set; }

        /// <summary>
        /// Number of cases following this variant
        /// </summary>
        [JsonPropertyName("caseCount")]
        public int CaseCount { get; set; }

        /// <summary>
        /// Percentage of total cases following this variant
        /// </summary>
        [JsonPropertyName("casePercentage")]
        public double CasePercentage { get; set; }

        /// <summary>
        /// Conformance issue severity for this variant ("Conform", "NotConform", or null)
        /// </summary>
        [JsonPropertyName("conformanceIssueSeverity")]
        public string? ConformanceIssueSeverity { get; set; }
    }
}
