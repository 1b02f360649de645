/*
 * Records one gateway job execution: its overall start, end, result, message and state. It also
 * keeps a separate result, notes and optional start and end times for the stitch step and for the
 * transform step.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblGatewayJobExecution
{
    public Guid ExecutionId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid JobId { get; set; }

    /// <summary>
    /// DateStarted and DateEnded are required, unlike the nullable stitch and transform times.
    /// </summary>
    public DateTime DateStarted { get; set; }

    public DateTime DateEnded { get; set; }

    public string Result { get; set; }

    public string Message { get; set; }

    public string ExecutionState { get; set; }

    public string StitchResult { get; set; }

    public string StitchNotes { get; set; }

    public DateTime? StitchStarted { get; set; }

    public DateTime? StitchEnded { get; set; }

    public string TransformResult { get; set; }

    public string TransformNotes { get; set; }

    public DateTime? TransformStarted { get; set; }

    public DateTime? TransformEnded { get; set; }

    public virtual TblGatewayJob Job { get; set; }
}
