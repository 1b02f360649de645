/*
 * Groups findings with a log summary and a runtime in seconds.
 */
namespace valdetor.Studio.Shared.Services.SubProcessDetection;

public record HealthReport
{
    /// <summary>
    /// Empty array when the initializer omits it.
    /// </summary>
    public IReadOnlyList<HealthFinding> Findings { get; init; } = Array.Empty<HealthFinding>();

    public required LogSummary LogSummary { get; init; }

    public required double RuntimeSeconds { get; init; }
}
