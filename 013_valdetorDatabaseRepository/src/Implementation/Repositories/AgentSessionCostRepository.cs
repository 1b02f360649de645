using System;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Holder used by the usage-detail page. A session-level entry has a
    /// populated SessionId; a fallback entry for LLM cost attributed to a
    /// non-session source may leave SessionId null and carry attribution
    /// labels (AgentVariant, InvestigationName).
    /// </summary>
    public sealed record AgentSessionCostRow(
        Guid? SessionId,
        Guid TenantId,
        string LicenseKey,
        string CostTenantName,
        string CostProjectName,
        string CostLicenseEmail,
        string SessionLicenseEmail,
        string ModelId,
        int? InputTokens,
        int? OutputTokens,
        decimal? EstimatedCostUsd,
        string SourceKind,
        string SourceIdentifier,
        string SessionTenantName,
        string CreatedByUserEmail,
        string AgentVariant,
        string FeatureKind,
        string InvestigationName,
        /// <summary>Kind of the row; 'llm_request' unless set otherwise.</summary>
        string Kind = "llm_request",
        /// <summary>True for grants rows.</summary>
        bool Granted = false,
        /// <summary>Raw granted-feature JSON blob for grants rows.</summary>
        string GrantDetailJson = null);

    /// <summary>Row shape for LLM service cost events.</summary>
    public sealed record LlmServiceCostEvent(
        string LicenseId,
        string LicenseEmail,
        string Dialect,
        string ValdetorModel,
        string Provider,
        string ProviderModel,
        string Outcome,
        int DurationMs,
        int? InputTokens,
        int? OutputTokens,
        int? CacheReadTokens,
        int? CacheWriteTokens,
        int? ReasoningTokens,
        bool UsageEstimated,
        DateTime EndedAtUtc);
}
