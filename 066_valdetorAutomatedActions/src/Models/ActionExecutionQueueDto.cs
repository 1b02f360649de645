using System;
using System.Diagnostics.CodeAnalysis;

namespace valdetor.AutomatedActions.Models;

/// <summary>
/// Data transfer object representing an action execution in the queue.
/// Contains identity, status, and timing information for tracking action execution progress.
/// </summary>
public record ActionExecutionQueueDto
{
    /// <summary>
    /// Unique identifier for this specific action execution instance.
    /// Used to track a single execution run of an action, including its status, results, and logs.
    /// </summary>
    public required Guid ActionExecutionId { get; set; }

    /// <summary>
    /// Identifier of the action being executed.
    /// References the parent action that originated this execution instance.
    /// </summary>
    public required Guid ActionId { get; set; }

    /// <summary>
    /// Current status of the action execution.
    /// The values "Error" and "Success" mark a completed execution.
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Additional notes or details about the execution.
    /// May contain progress information, error details, or other contextual information.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Date and time when the execution was queued or initialized.
    /// Represents the point when the action execution was first created and placed in the queue.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Date and time when the execution was actually started.
    /// Null if the execution has not yet begun, populated when execution starts.
    /// </summary>
    public DateTime? DateStarted { get; set; }

    /// <summary>
    /// Date and time when the execution completed.
    /// Null if the execution is still running or has not yet finished,
    /// populated when execution succeeds or fails.
    /// </summary>
    public DateTime? DateEnded { get; set; }

    /// <summary>
    /// Indicates whether the execution resulted in an error.
    /// A convenience property based on the Status field being set to "Error".
    /// </summary>
    public bool HasErrors => this.Status == "Error";

    /// <summary>
    /// Determines if the execution has completed, either successfully or with errors.
    /// A convenience property that checks if Status is either "Error" or "Success".
    /// </summary>
    [MemberNotNullWhen(true, nameof(Status), nameof(DateStarted), nameof(DateEnded))]
    public bool IsCompleted =>
        this.Status != null &&
        (this.Status == "Error" || this.Status == "Success");

    /// <summary>
    /// Gets the total execution duration.
    /// Calculates the time span between DateStarted and DateEnded.
    /// Returns null if either start or end time is not available.
    /// </summary>
    public TimeSpan? Duration =>
        this.DateEnded.HasValue && this.DateStarted.HasValue
            ? this.DateEnded.Value - this.DateStarted.Value
            : null;
}
