using System;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.Usage.Region
{
    /// <summary>
    /// Region-side wire DTO asking the regional Usage API what an LLM (or other Usage) call would cost.
    /// </summary>
    public sealed record UsageRegionPriceRequestDto
    {
        /// <summary>
        /// [Required] rejects null, empty and whitespace-only names. Without the `required`
        /// modifier, an omitted Model deserializes as null and is caught only at validation.
        /// </summary>
        [Required]
        public string Model { get; init; }

        /// <summary>
        /// All four token counts are nullable and int-ranged, up to 2,147,483,647.
        /// </summary>
        public int? InputTokens { get; init; }

        public int? OutputTokens { get; init; }

        public int? CacheReadTokens { get; init; }

        public int? CacheWriteTokens { get; init; }

        /// <summary>Point in time for the retail price effective-window lookup.</summary>
        public DateTimeOffset? At { get; init; }
    }

    /// <summary>
    /// Priced cost for one would-be LLM call, computed at the region against the regional price table.
    /// </summary>
    public sealed record UsageRegionPriceDto
    {
        /// <summary>Priced cost in USD from the regional price table; null when the model has no price row.</summary>
        public decimal? CostUsd { get; init; }
    }
}
