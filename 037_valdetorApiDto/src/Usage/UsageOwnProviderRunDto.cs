using System;

namespace valdetor.Api.Dto.Usage;

/// <summary>
/// One run the tenant's audit logged on its own licensed provider. Logged
/// for transparency only; never merged into the pooled Entries and never charges the shared pool.
/// </summary>
public sealed record UsageOwnProviderRunDto
{
    /// <summary>When the run was recorded.</summary>
    public required DateTime Ts { get; init; }

    /// <summary>The feature kind (canvas node type); null when not applicable.</summary>
    public string? FeatureKind { get; init; }

    /// <summary>The model identifier the tenant's provider selected; null when unrecorded.</summary>
    public string? Model { get; init; }

    /// <summary>Consumed input tokens.</summary>
    public required long InputTokens { get; init; }

    /// <summary>Consumed output tokens.</summary>
    public required long OutputTokens { get; init; }
}
