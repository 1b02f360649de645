namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The columns a cost event of an LLM service request carries beyond the shared ones.
/// </summary>
public partial class TblCentralCostEvent
{
    /// <summary>When the request's attempt finished; null for events that are not requests.</summary>
    public DateTime? AttemptFinishedAt { get; set; }

    public string? Tool { get; set; }

    public string? Source { get; set; }

    public string? ValdetorClientVersion { get; set; }

    /// <summary>How the cost was estimated; null or "observed" when it was measured.</summary>
    public string? EstimateCode { get; set; }

    public string? BudgetKind { get; set; }

    public decimal? EstimatedCostUsd { get; set; }
}
