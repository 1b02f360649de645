/*
 * Immutable record for one finding; every property is required, so any object initializer must set
 * all five.
 */
namespace valdetor.Studio.Shared.Services.SubProcessDetection;

public record HealthFinding
{
    public required string SignalId { get; init; }
    public required HealthFindingSeverity Severity { get; init; }
    public required string Headline { get; init; }
    public required string Detail { get; init; }
    public required SuggestedAction Action { get; init; }
}
