using System;
using System.ComponentModel.DataAnnotations;

namespace valdetor.Api.Dto.Usage.Region
{
    /// <summary>
    /// Region-side projection of a priced usage event: token counts, priced cost and the charged Usage.
    /// </summary>
    public sealed record UsageRegionEventDto
    {
        /// <summary>
        /// The C# `required` modifier makes System.Text.Json reject a payload that omits this
        /// member. [Required] never fails on a non-nullable value type, so Guid.Empty still passes
        /// validation.
        /// </summary>
        [Required] public required Guid EventId { get; init; }
        [Required] public required Guid TenantId { get; init; }
        public Guid? ProjectId { get; init; }
        public Guid? UserId { get; init; }

        public string? ModelId { get; init; }
        public string? Module { get; init; }
        public string? FeatureKind { get; init; }
        public string? CallerKind { get; init; }
        public string? RunReference { get; init; }

        public Guid? DrawingId { get; init; }
        /// <summary>
        /// Because this is `required`, a payload without the flag fails deserialization instead of
        /// quietly defaulting to false.
        /// </summary>
        [Required] public required bool IsBackfill { get; init; }

        /// <summary>
        /// Token counts are long here but int in the price request, so any value above int.MaxValue
        /// cannot be sent back as a price request.
        /// </summary>
        [Required] public required long InputTokens { get; init; }
        [Required] public required long OutputTokens { get; init; }
        [Required] public required long CacheReadTokens { get; init; }
        [Required] public required long CacheWriteTokens { get; init; }

        /// <summary>Priced cost in USD from the regional price table. Null when the model has no price row.</summary>
        public decimal? CostUsd { get; init; }

        /// <summary>Effective Usage charge.</summary>
        [Required] public required decimal ChargedUsage { get; init; }

        /// <summary>Event timestamp in UTC.</summary>
        [Required] public required DateTime Ts { get; init; }
    }
}
