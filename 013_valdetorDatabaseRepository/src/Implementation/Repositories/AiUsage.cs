/*
 * Two immutable data records: AiUsageEventRow holds one usage event's identifiers, token counts
 * and money amounts, with its required members enforced when the object is created, and
 * AiUsageNames holds four id-to-name lookup tables that start out empty.
 */
using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// One row of AI usage: one AI call's token counts, cost and charge, attributable to a
    /// tenant/project/user/model.
    /// </summary>
    public sealed record AiUsageEventRow
    {
        /// <summary>
        /// Each required member must be set in the object initializer or the creation does not
        /// compile; TenantId is required but may still be set to null.
        /// </summary>
        public required Guid EventId { get; init; }
        public required Guid? TenantId { get; init; }
        public string TenantName { get; init; }
        public string LicenseId { get; init; }
        public Guid? ProjectId { get; init; }
        public string ProjectName { get; init; }
        public Guid? UserId { get; init; }
        public string ModelId { get; init; }
        public string Module { get; init; }
        public string FeatureKind { get; init; }
        public string CallerKind { get; init; }
        public string RunReference { get; init; }
        public Guid? DrawingId { get; init; }
        public required bool IsBackfill { get; init; }
        public bool OnTenantsOwnProvider { get; init; }
        public required long InputTokens { get; init; }
        public required long OutputTokens { get; init; }
        public required long CacheReadTokens { get; init; }
        public required long CacheWriteTokens { get; init; }
        /// <summary>
        /// CostUsd is nullable while ChargedUsage is required, so a row can carry a charge with no
        /// known cost.
        /// </summary>
        public decimal? CostUsd { get; init; }
        public required decimal ChargedUsage { get; init; }
        public required DateTime Ts { get; init; }
    }

    /// <summary>
    /// Display names by id for tenants, projects, users and drawings.
    /// </summary>
    public sealed record AiUsageNames
    {
        /// <summary>
        /// Every table defaults to an empty dictionary, so a table the caller leaves unset is empty
        /// rather than null.
        /// </summary>
        public IReadOnlyDictionary<Guid, string> Tenants { get; init; } = new Dictionary<Guid, string>();
        public IReadOnlyDictionary<Guid, string> Projects { get; init; } = new Dictionary<Guid, string>();
        public IReadOnlyDictionary<Guid, string> Users { get; init; } = new Dictionary<Guid, string>();
        public IReadOnlyDictionary<Guid, string> Drawings { get; init; } = new Dictionary<Guid, string>();
    }
}
