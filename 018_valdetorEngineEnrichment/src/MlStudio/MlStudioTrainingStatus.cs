using System;

namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// The worker-side record of a background attempt - what was asked, how far it has got, and the
/// result it finished with.
/// </summary>
public sealed class MlStudioTrainingStatus
{
	/// <summary>
	/// Where this attempt stands. One of the strings defined on
	/// <see cref="MlStudioTrainingStates"/>.
	/// </summary>
	public string TrainingState { get; set; } = MlStudioTrainingStates.Queued;

	/// <summary>
	/// What the attempt was asked to train - the cell's settings plus the dataset snapshot it
	/// must train on.
	/// </summary>
	public MlStudioTrainingRequest Request { get; set; } = new MlStudioTrainingRequest();

	/// <summary>
	/// True when the client has asked the attempt to stop.
	/// </summary>
	public bool StopRequested { get; set; }

	/// <summary>The claim identity issued (or renewed) for this attempt.</summary>
	public Guid ClaimId { get; set; }

	// Claim-lifecycle timestamps.

	public DateTime? QueuedUtc { get; set; }
	/// <summary>
	/// Each attempt moves queued, then started, then completed. HeartbeatUtc is renewed while work
	/// is in progress.
	/// </summary>
	public DateTime? StartedUtc { get; set; }
	public DateTime? HeartbeatUtc { get; set; }
	public DateTime? CompletedUtc { get; set; }
	/// <summary>
	/// Stays null until the deploy step has run.
	/// </summary>
	public DateTime? ResultDeployedUtc { get; set; }

	/// <summary>
	/// The training-run id a <see cref="MlStudioClaimDecision.FinishDeployedRun"/> verdict
	/// resolved.
	/// </summary>
	public Guid DeployedRunId { get; set; }

	/// <summary>
	/// How many times the attempt has been claimed.
	/// </summary>
	public int ClaimCount { get; set; }

	/// <summary>
	/// The step-by-step narrative the head's tile and epoch screen draw from.
	/// </summary>
	public MlStudioProgress Progress { get; set; }

	/// <summary>
	/// Filled when the attempt finishes without a deployable result.
	/// </summary>
	public string ErrorMessage { get; set; }

	/// <summary>
	/// How long the attempt has been working, in seconds.
	/// </summary>
	public double AccumulatedSeconds { get; set; }

	/// <summary>
	/// The scored-configuration checkpoint a continuation resumes from. Null when there is none.
	/// </summary>
	public MlStudioSearchCheckpoint Checkpoint { get; set; }

	/// <summary>Outcome of the server's deploy step - null until the run has been deployed.</summary>
	public MlStudioDeploySummary DeploySummary { get; set; }

	/// <summary>Diagnostic only - the machine currently supervising the run.</summary>
	public string MachineName { get; set; } = string.Empty;
}
