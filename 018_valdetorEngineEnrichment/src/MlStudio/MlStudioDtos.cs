using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio;

/// <summary>
/// The settings a training run used - what was predicted, where the snapshot was cut, and the
/// search's limits.
/// </summary>
public sealed class MlStudioTrainingConfig
{
	/// <summary>
	/// Kept alongside the rest of the settings so a stored record shows what kind of answer its
	/// winner was trained to give.
	/// </summary>
	public MlStudioTaskType Task { get; set; }

	public MlCutKind CutKind { get; set; }

	/// <summary>
	/// Meaningful only when CutKind is Milestone and may be null otherwise.
	/// </summary>
	public string MilestoneActivity { get; set; }

	/// <summary>
	/// Zero means the cut itself decides how far a case must have run before it is protected.
	/// </summary>
	public int MinimumSteps { get; set; }

	/// <summary>
	/// When true, MinimumSteps was only a starting value that the worker was free to raise.
	/// </summary>
	public bool MinimumStepsIsAuto { get; set; }

	public bool MinimumStepsFromCurve { get; set; }

	/// <summary>
	/// A fraction of the rows, so it is expected to lie between zero and one.
	/// </summary>
	public double HoldoutRatio { get; set; }

	/// <summary>
	/// Reusing the same seed reproduces the run's shuffles and folds.
	/// </summary>
	public int Seed { get; set; }

	public double TimeBudgetSeconds { get; set; }

	public string TargetColumnName { get; set; } = string.Empty;

	/// <summary>
	/// Read only when CutKind is AfterNSteps. The default of 3 matches the default on the training
	/// request.
	/// </summary>
	public int AfterNSteps { get; set; } = 3;

	/// <summary>
	/// Initialised here so a record deserialised without this section never holds a null selection.
	/// </summary>
	public MlFeatureSelection FeatureSelection { get; set; } = new MlFeatureSelection();

	/// <summary>
	/// The features the leakage screen excluded, each with its reason.
	/// </summary>
	public List<MlStudioExcludedFeature> LeakageExclusions { get; set; } = new List<MlStudioExcludedFeature>();
}

/// <summary>
/// One feature left out of training and why.
/// </summary>
public sealed class MlStudioExcludedFeature
{
	public string Feature { get; set; } = string.Empty;

	public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// What a record was trained on - and by whom.
/// </summary>
public sealed class MlStudioDataSnapshot
{
	public int RowCount { get; set; }

	public int TrainRows { get; set; }

	public int TestRows { get; set; }

	public DateTime TrainedUtc { get; set; }

	public string DatasetName { get; set; } = string.Empty;

	public string TargetSummary { get; set; } = string.Empty;

	public string TrainedBy { get; set; } = string.Empty;
}

/// <summary>
/// The outcome of deploying a trained model into the dataset.
/// </summary>
public sealed class MlStudioDeploySummary
{
	public int CasesInDataset { get; set; }

	public Guid TargetDatasetId { get; set; }

	public string PipelineErrorMessage { get; set; }

	public string EnrichmentName { get; set; } = string.Empty;

	public string NotebookName { get; set; } = string.Empty;

	public string PredictedColumn { get; set; } = string.Empty;

	public string ConfidenceColumn { get; set; } = string.Empty;
}

/// <summary>
/// One configuration the search has already scored.
/// </summary>
public sealed class MlStudioScoredConfiguration
{
	/// <summary>
	/// The validation score averaged over FoldsUsed folds, with Std as its spread.
	/// </summary>
	public double Mean { get; set; }

	public double Std { get; set; }

	/// <summary>
	/// Compare with Mean to see how far the training score runs ahead of the validation score.
	/// </summary>
	public double TrainMean { get; set; }

	public int FoldsUsed { get; set; }

	public double ElapsedSeconds { get; set; }

	public string ModelFamily { get; set; } = string.Empty;

	public string FeatureSetName { get; set; } = string.Empty;

	public string Settings { get; set; } = string.Empty;

	public Dictionary<string, double> Metrics { get; set; } = new Dictionary<string, double>();
}

/// <summary>
/// The configurations scored so far, so a continuation can resume the search.
/// </summary>
public sealed class MlStudioSearchCheckpoint
{
	/// <summary>
	/// Starts as an empty list, so a new checkpoint resumes with nothing already scored.
	/// </summary>
	public List<MlStudioScoredConfiguration> ScoredConfigurations { get; set; } = new List<MlStudioScoredConfiguration>();
}
