using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// Where in each case's history the protected snapshot is taken - the cut point being the thing
/// the model predicts the future from.
/// </summary>
public enum MlCutKind
{
	/// <summary>
	/// Protect at every possible cut and let search sort out where each case peaks.
	/// </summary>
	Continuous,

	/// <summary>
	/// A declared milestone activity marks the cut.
	/// </summary>
	Milestone,

	/// <summary>
	/// The cut is always the <see cref="MlStudioTrainingConfig.AfterNSteps"/>-th activity.
	/// </summary>
	AfterNSteps
}

/// <summary>
/// The pipeline context a protected row is featurized for.
/// </summary>
public enum MlFeaturizationPurpose
{
	/// <summary>
	/// Featurizing for fitting or evaluating the model on protected rows.
	/// </summary>
	Training,

	/// <summary>
	/// Featurizing for applying the deployed model - one live row per scored case.
	/// </summary>
	Scoring
}

/// <summary>
/// The family a run trains the winning model from.
/// </summary>
public enum MlStudioTaskType
{
	/// <summary>
	/// The model answers yes or no about the case.
	/// </summary>
	Binary,

	/// <summary>
	/// The model answers with one of several categories.
	/// </summary>
	MultiClass,

	/// <summary>
	/// The model answers with a number.
	/// </summary>
	Regression
}

/// <summary>
/// What kind of event feature group a searchable activity group belongs to.
/// </summary>
public enum MlFeatureGroupKind
{
	/// <summary>
	/// Which activities the case performed and how recently.
	/// </summary>
	ActivityPatterns,

	/// <summary>
	/// How the case moved and how it repeated.
	/// </summary>
	FlowAndRework,

	/// <summary>
	/// How long things took.
	/// </summary>
	Timing,

	/// <summary>
	/// Who did it.
	/// </summary>
	Resources
}

/// <summary>
/// The in-flight workflow state of a notebook cell.
/// </summary>
public enum MlStudioCellStatus
{
	/// <summary>
	/// A cell that has never been trained.
	/// </summary>
	NotRun,
	Training,
	Done
}

/// <summary>
/// Whether deploying a model installed it or found it already installed.
/// </summary>
public enum MlStudioDeployOutcome
{
	Installed,
	AlreadyInstalled
}

/// <summary>
/// Where a feature comes from.
/// </summary>
public enum MlStudioFeatureProvenance
{
	/// <summary>
	/// Process-derived, enrichment-derived, or a raw column straight from the data.
	/// </summary>
	Process,
	Enrichment,
	Raw
}

/// <summary>
/// Where a background training attempt stands.
/// Queued/Running/Stopping are the active states; Completed/Failed/Stopped are terminal.
/// </summary>
public static class MlStudioTrainingStates
{
	/// <summary>
	/// Stored as strings, so renaming a value orphans every status already saved with the old one.
	/// </summary>
	public const string Queued = "MlTrainingQueued";
	public const string Running = "MlTrainingRunning";
	public const string Stopping = "MlTrainingStopping";
	public const string Stopped = "MlTrainingStopped";
	public const string Completed = "MlTrainingCompleted";
	public const string Failed = "MlTrainingFailed";

	/// <summary>
	/// True while the server still owns work on behalf of a claim.
	/// </summary>
	public static bool IsActive(string state)
	{
		// Stopping still counts as active because the server keeps working until the stop
		// completes.
		return state == Queued || state == Running || state == Stopping;
	}
}

/// <summary>
/// The head's description of a background claim: what the worker should train and the
/// properties of the cell the result belongs to. Mirrors the training popup's inputs - the worker
/// cannot ask the user any further questions, so everything it needs travels here.
/// </summary>
public sealed class MlStudioTrainingRequest
{
	/// <summary>
	/// The model family to train. Required.
	/// </summary>
	public MlStudioTaskType Task { get; set; }

	/// <summary>
	/// The column the model learns to predict.
	/// </summary>
	public string TargetColumnName { get; set; } = string.Empty;

	/// <summary>
	/// Where in each case's history the protected snapshot is taken.
	/// </summary>
	public MlCutKind CutKind { get; set; }

	/// <summary>
	/// The milestone activity the snapshot is taken at - used when CutKind is Milestone.
	/// </summary>
	public string MilestoneActivity { get; set; }

	/// <summary>
	/// Snapshot the case after this many steps - used when CutKind is AfterNSteps.
	/// </summary>
	public int AfterNSteps { get; set; } = 3;

	/// <summary>
	/// The floor on how far a case must have run before it is protected. Zero means use whatever
	/// the cut itself implies.
	/// </summary>
	public int MinimumSteps { get; set; }

	/// <summary>
	/// When true, MinimumSteps is only the head's rough starting value for the worker's own
	/// adaptive choice - the worker measures the early-versus-better moment and may raise it.
	/// When false, MinimumSteps is an exact operator request and is used as-is.
	/// </summary>
	public bool MinimumStepsIsAuto { get; set; }

	/// <summary>
	/// Which feature groups and individual activities may be used, and how many recent steps per
	/// case they see.
	/// </summary>
	public MlFeatureSelection FeatureSelection { get; set; } = new MlFeatureSelection();

	/// <summary>
	/// When true the attempt also measures the early-versus-better moment - retrains the winner
	/// at a range of cut points - and records the curve. When false, only the winner trains and
	/// the operator's minimum-step choice decides where the snapshot is protected.
	/// </summary>
	public bool MeasureMomentCurve { get; set; }

	/// <summary>
	/// The time budget for the search, in seconds.
	/// </summary>
	public double TimeBudgetSeconds { get; set; }

	/// <summary>
	/// The seed that makes the random stages - shuffling, cross-validation folds and OOF
	/// predictions - reproducible.
	/// </summary>
	public int Seed { get; set; } = 42;

	/// <summary>
	/// The name of the dataset the notebook is attached to, copied into the training record for
	/// provenance.
	/// </summary>
	public string DatasetName { get; set; } = string.Empty;

	/// <summary>
	/// The id of the dataset snapshot being trained.
	/// </summary>
	public Guid DatasetId { get; set; }

	/// <summary>
	/// Who requested the run.
	/// </summary>
	public string RequestedBy { get; set; } = string.Empty;
}

/// <summary>
/// Everything a trained cell stores, so that results can be reopened in a later session.
/// </summary>
public sealed class MlStudioTrainingRecord
{
	/// <summary>
	/// How many leaderboard entries the record keeps - the full enumeration runs to hundreds of
	/// models, so the record keeps only the leaders.
	/// </summary>
	public const int MaxLeaderboardEntries = 12;

	/// <summary>
	/// The cap on stored learning-curve points, keeping the stored record small.
	/// </summary>
	public const int MaxEpochPoints = 50;

	/// <summary>
	/// The settings the record was trained with.
	/// </summary>
	public MlStudioTrainingConfig Config { get; set; } = new MlStudioTrainingConfig();

	/// <summary>
	/// What the record was trained on - and by whom.
	/// </summary>
	public MlStudioDataSnapshot DataSnapshot { get; set; } = new MlStudioDataSnapshot();

	/// <summary>
	/// The winning model - its validation averages and the pass it came from.
	/// </summary>
	public MlStudioModelResult Winner { get; set; }

	/// <summary>
	/// The winner's evaluation on the sealed final window. Null when none was made.
	/// </summary>
	public MlStudioHoldoutEvaluation Holdout { get; set; }

	/// <summary>
	/// The top-fitting leaderboard, capped at <see cref="MaxLeaderboardEntries"/>.
	/// </summary>
	public List<MlStudioModelResult> Leaderboard { get; set; } = new List<MlStudioModelResult>();

	/// <summary>
	/// The winner's learning curve, capped at <see cref="MaxEpochPoints"/> when written.
	/// </summary>
	public List<MlStudioCheckpoint> EpochHistory { get; set; } = new List<MlStudioCheckpoint>();

	/// <summary>
	/// The winning configuration's feature importance, highest gain first.
	/// </summary>
	public List<MlStudioFeatureImportance> FeatureImportance { get; set; } = new List<MlStudioFeatureImportance>();

	/// <summary>
	/// The name of the feature set that produced the winning configuration.
	/// </summary>
	public string WinningFeatureSetName { get; set; } = string.Empty;

	/// <summary>
	/// Every choice the leakage screen made - the columns it removed and the columns it merely
	/// flagged. Null when the screen did not run.
	/// </summary>
	public MlStudioLeakageReport LeakageScreen { get; set; }

	/// <summary>
	/// How many distinct configurations the search scored.
	/// </summary>
	public int ConfigurationsScored { get; set; }

	/// <summary>
	/// The catalogue total.
	/// </summary>
	public int ConfigurationsTotal { get; set; }

	/// <summary>
	/// How many validation folds the winner averaged.
	/// </summary>
	public int CvFolds { get; set; }

	/// <summary>
	/// How long training took, in seconds.
	/// </summary>
	public double ElapsedSeconds { get; set; }

	/// <summary>
	/// The baseline score the learning curve is compared against.
	/// </summary>
	public double? BaselineScore { get; set; }

	/// <summary>
	/// The early-versus-better curve. Null when the curve was not measured.
	/// </summary>
	public MlStudioMomentCurve MomentCurve { get; set; }
}

/// <summary>
/// A summary of one training run, built from its record.
/// </summary>
public sealed class MlStudioRunSummary
{
	/// <summary>
	/// Taken from the record's data snapshot.
	/// </summary>
	public DateTime TrainedUtc { get; set; }
	public string TrainedBy { get; set; } = string.Empty;

	/// <summary>
	/// The winner's family name, informational.
	/// </summary>
	public string WinnerFamily { get; set; } = string.Empty;

	/// <summary>
	/// The winner's test score.
	/// </summary>
	public double TestScore { get; set; }

	/// <summary>
	/// The holdout's primary score. Null when no holdout was evaluated.
	/// </summary>
	public double? HoldoutPrimaryScore { get; set; }

	/// <summary>
	/// The holdout's metrics when there is a holdout, otherwise the winner's.
	/// </summary>
	public Dictionary<string, double> Metrics { get; set; } = new Dictionary<string, double>();

	/// <summary>
	/// Copied from the snapshot so the summary does not have to open the record to show the split.
	/// </summary>
	public int TrainRows { get; set; }
	public int TestRows { get; set; }

	/// <summary>
	/// The settings the run was trained with.
	/// </summary>
	public MlStudioTrainingConfig Config { get; set; } = new MlStudioTrainingConfig();
}
