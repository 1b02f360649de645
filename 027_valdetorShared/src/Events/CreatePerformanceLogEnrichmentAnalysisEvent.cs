namespace valdetor.Shared.Events;

/// <summary>
/// Asks the log enricher to open the performance log wizard.
/// </summary>
public class CreatePerformanceLogEnrichmentAnalysisEvent
{
}
