namespace valdetor.Api.Dto.Usage;

/// <summary>
/// Body for POST /api/usage/runs. The tenant and claiming user are never in the body; both ride the bearer
/// token so a compromised client cannot redirect or impersonate a charge.
/// </summary>
public sealed record UsageRunRequestDto
{
	/// <summary>The project (dataset) the run was performed on. Omit for a run with no dataset.</summary>
	public Guid? ProjectId { get; init; }

	/// <summary>The valdetor user who performed the run. Omit when no individual can be attributed.</summary>
	public Guid? UserId { get; init; }

	/// <summary>What the call was for, for example AiInvestigate or CalculatorAgentSession.</summary>
	public string? FeatureKind { get; init; }

	/// <summary>An identifier for the specific run, set by the caller and echoed into the per-run detail entry.</summary>
	public string? RunReference { get; init; }

	/// <summary>The model the run was performed with. Drives the rate applied.</summary>
	public string? Model { get; init; }

	/// <summary>Input (prompt) tokens consumed.</summary>
	public int? InputTokens { get; init; }

	/// <summary>Output (completion) tokens produced.</summary>
	public int? OutputTokens { get; init; }

	/// <summary>Prompt-cache read tokens consumed.</summary>
	public int? CacheReadTokens { get; init; }

	/// <summary>Prompt-cache write tokens incurred.</summary>
	public int? CacheWriteTokens { get; init; }

	/// <summary>Meter cost in US dollars, used directly and taking precedence over token counts.</summary>
	public decimal? CostUsd { get; init; }

	/// <summary>When the run began, as UTC. Stamped on the outbox event as its authoritative occurrence time.</summary>
	public DateTimeOffset? StartedAt { get; init; }

	/// <summary>
	/// The session this run refers to, when the run belongs to one. Recording a second run against the same
	/// session does not charge twice: the run event is stamped with a deterministic identity derived from the
	/// tenant, the user, the kind and the session rather than from a freshly generated one, and an identity
	/// already recorded is answered with its recorded outcome.
	/// </summary>
	public Guid? SessionId { get; init; }

	/// <summary>Whether the model ran on the tenant's own provider credentials rather than the operator's. Declared on the request; not yet validated against the tenant's registered provider accounts.</summary>
	public bool? OnTenantsOwnProvider { get; init; }
}
