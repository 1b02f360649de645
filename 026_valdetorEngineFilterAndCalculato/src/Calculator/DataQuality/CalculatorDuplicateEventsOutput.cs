using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Model.Super;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculator.DataQuality;

/// <summary>
/// Represents a duplicate event group.
/// </summary>
/// <param name="CaseId">The case identifier.</param>
/// <param name="Activity">The activity name.</param>
/// <param name="Timestamp">The event timestamp.</param>
/// <param name="Count">The number of occurrences.</param>
public record DuplicateEventGroup(
    string CaseId,
    string Activity,
    DateTime? Timestamp,
    int Count);

/// <summary>
/// Represents a case with duplicate events.
/// </summary>
/// <param name="CaseId">The case identifier.</param>
/// <param name="DuplicateEventCount">Number of duplicate event instances.</param>
/// <param name="TotalEvents">Total events in the case.</param>
public record CaseWithDuplicates(
    string CaseId,
    int DuplicateEventCount,
    int TotalEvents);

/// <summary>
/// Contains the output from the duplicate events calculator.
/// </summary>
public class CalculatorDuplicateEventsOutput : CalculatorOutputBase
{
    /// <summary>Gets or sets the total event count.</summary>
    public int TotalEventCount { get; set; }

    /// <summary>Gets or sets the number of duplicate events.</summary>
    public int DuplicateEventCount { get; set; }

    /// <summary>Gets or sets the number of cases with duplicates.</summary>
    public int CasesWithDuplicates { get; set; }

    /// <summary>Gets or sets the list of duplicate event groups.</summary>
    public List<DuplicateEventGroup> Duplicates { get; set; } = new();

    /// <summary>Gets or sets the list of affected cases.</summary>
    public List<CaseWithDuplicates> AffectedCases { get; set; } = new();

    /// <summary>Gets or sets the count of unique events.</summary>
    public int UniqueEventCount { get; set; }

    /// <summary>Gets the percentage of events that are duplicates.</summary>
    public double DuplicatePercentage => TotalEventCount > 0
        ? (double)DuplicateEventCount / TotalEventCount * 100
        : 0;
}
