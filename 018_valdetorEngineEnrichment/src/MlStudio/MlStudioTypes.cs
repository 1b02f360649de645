using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.MlStudio
{
    /// <summary>
    /// One feature column, named and typed, independent of how a framework wraps it.
    /// </summary>
    public sealed class MlStudioFeatureColumn
    {
        public required string Name { get; init; }
        public required bool IsNumeric { get; init; }

        /// <summary>
        /// Not required, so a column built without it carries the enum's default value.
        /// </summary>
        public MlStudioFeatureProvenance Provenance { get; init; }
    }

    /// <summary>
    /// One sample: a numeric vector and a categorical vector aligned with the column lists, and the
    /// label.
    /// </summary>
    public sealed class MlStudioRow
    {
        /// <summary>
        /// Each entry lines up by position with the dataset's NumericColumns; the Categorical array
        /// lines up with CategoricalColumns the same way.
        /// </summary>
        public required double[] Numeric { get; init; }
        public required string[] Categorical { get; init; }
        public required string Label { get; init; }
    }

    /// <summary>
    /// A complete training input: the task, the target name, the two typed column lists and the
    /// rows whose vectors follow their order.
    /// </summary>
    public sealed class MlStudioDataset
    {
        public required MlStudioTaskType Task { get; init; }
        public required string TargetName { get; init; }
        public required IReadOnlyList<MlStudioFeatureColumn> NumericColumns { get; init; }
        public required IReadOnlyList<MlStudioFeatureColumn> CategoricalColumns { get; init; }
        public required IReadOnlyList<MlStudioRow> Rows { get; init; }
    }

    /// <summary>
    /// Search settings; every property has a default, so an empty initializer gives a 30% holdout,
    /// seed 42 and a 12-minute budget.
    /// </summary>
    public sealed class MlStudioOptions
    {
        /// <summary>
        /// Holdout share.
        /// </summary>
        public double HoldoutRatio { get; init; } = 0.30;

        /// <summary>
        /// Fixed seed, so the same run picks its holdout the same way every time.
        /// </summary>
        public int Seed { get; init; } = 42;

        /// <summary>
        /// Round counts where the learning curve is watched, and the largest count of the run.
        /// </summary>
        public int[] CheckpointLadder { get; init; } = { 10, 25, 50, 100, 200 };

        /// <summary>
        /// The finish-by budget for the whole search.
        /// </summary>
        public TimeSpan TimeBudget { get; init; } = TimeSpan.FromMinutes(12);

        /// <summary>
        /// The time budget for a single model family.
        /// </summary>
        public TimeSpan PerFamilyTimeBudget { get; init; } = TimeSpan.FromMinutes(3);

        /// <summary>Folds for the cross-validated confirmation.</summary>
        public int CvFolds { get; init; } = 5;

        /// <summary>Randomized-search candidates.</summary>
        public int GridIterations { get; init; } = 100;
    }

    /// <summary>
    /// A checkpoint on the learning curve: a score at a round count.
    /// </summary>
    public sealed class MlStudioCheckpoint
    {
        /// <summary>
        /// Index is the checkpoint's position on the curve; Iterations is the round count it was
        /// taken at.
        /// </summary>
        public int Index { get; init; }
        public int Iterations { get; init; }
        public double TrainScore { get; init; }
        public double TestScore { get; init; }
        public double TrainLoss { get; init; }
        public double TestLoss { get; init; }
    }

    public sealed class MlStudioFeatureImportance
    {
        public required string Feature { get; init; }
        public double Importance { get; init; }
    }

    /// <summary>
    /// One leaderboard row: a model family scored over one feature set, with its curve, its metrics
    /// and a winner flag.
    /// </summary>
    public sealed class MlStudioModelResult
    {
        /// <summary>
        /// Display name of the model family on the leaderboard.
        /// </summary>
        public required string ModelFamily { get; init; }

        /// <summary>The task's primary score, in its own direction, on the holdout.</summary>
        public double TestScore { get; set; }

        /// <summary>Fold spread when CV decided the winner; zero for a single-split score.</summary>
        public double TestScoreStdDev { get; set; }

        /// <summary>
        /// Folds the winner was confirmed on, 1 for a single-split score.
        /// </summary>
        public int FoldsUsed { get; set; }

        public double TrainScore { get; set; }

        public int FeaturesUsed { get; set; }

        public double TimeSeconds { get; set; }

        /// <summary>The column set this model was scored over - one cell, one leaderboard row.</summary>
        public string FeatureSetName { get; set; } = string.Empty;

        /// <summary>
        /// The model's setting at its best checkpoint, readable ("depth 3, learning rate 0.1,
        /// 200 trees").
        /// </summary>
        public string KeySettings { get; set; } = string.Empty;

        public List<MlStudioCheckpoint> Checkpoints { get; set; } = new();
        public Dictionary<string, double> Metrics { get; set; } = new();
        public bool IsBest { get; set; }
    }

    /// <summary>
    /// One cell of the (model family x feature set) grid.
    /// </summary>
    public sealed class MlStudioGridCell
    {
        public required string ModelFamily { get; init; }
        public required string FeatureSetName { get; init; }
        public double Score { get; set; }
        public double ScoreStdDev { get; set; }
        public bool HasScore { get; set; }
        public MlStudioCellStatus Status { get; set; }
    }

    /// <summary>
    /// One progress beat of the search.
    /// </summary>
    public sealed class MlStudioProgress
    {
        public string Phase { get; init; } = string.Empty;
        public int ModelsTried { get; init; }
        public int ModelsTotal { get; init; }
        public int CheckpointsDone { get; init; }

        /// <summary>Cells in the (family x feature set) grid, and how many carry a confirmed score.</summary>
        public int ConfigurationsTotal { get; init; }
        public int ConfigurationsScored { get; init; }

        /// <summary>Feature sets in play.</summary>
        public int FeatureSetsTotal { get; init; }

        public string CurrentModel { get; init; } = string.Empty;
        public string CurrentFeatureSet { get; init; } = string.Empty;
        public string CurrentSettings { get; init; } = string.Empty;
        public double ElapsedSeconds { get; init; }
        public double TimeBudgetSeconds { get; init; }

        /// <summary>The best result so far.</summary>
        public string BestModelFamily { get; init; } = string.Empty;
        public string BestFeatureSet { get; init; } = string.Empty;
        public double BestTestScore { get; init; }

        public List<string> FeatureSetNames { get; init; } = new();
        public List<string> ModelFamilyNames { get; init; } = new();
        public List<MlStudioGridCell> GridCells { get; init; } = new();
        public List<MlStudioCheckpoint> BestCurve { get; init; } = new();
    }

    /// <summary>
    /// The winning model measured once on the untouched holdout.
    /// </summary>
    public sealed class MlStudioHoldoutEvaluation
    {
        /// <summary>The task's primary score, in its own direction, on the holdout.</summary>
        public double PrimaryScore { get; set; }

        /// <summary>
        /// The same score re-measured over the training rows the winner was fitted on, in the same
        /// direction as PrimaryScore.
        /// </summary>
        public double TrainPrimaryScore { get; set; }

        /// <summary>The named metrics of the task.</summary>
        public Dictionary<string, double> Metrics { get; set; } = new();

        public int TestRows { get; set; }

        /// <summary>
        /// Chance accuracy on the holdout - the majority class share - carried for classification.
        /// </summary>
        public double? BaselineAccuracy { get; set; }
    }

    /// <summary>
    /// The search result, before it is installed.
    /// </summary>
    public sealed class MlStudioResult
    {
        public bool Success { get; init; }
        public string? ErrorMessage { get; init; }

        public string TargetName { get; init; } = string.Empty;
        public MlStudioTaskType Task { get; init; }

        public int TrainRows { get; init; }
        public int TestRows { get; init; }
        public int FeatureCount { get; init; }

        /// <summary>Winner of the search.</summary>
        public MlStudioModelResult? Best { get; init; }

        /// <summary>All (model family x feature set) cells, winner marked.</summary>
        public List<MlStudioModelResult> Leaderboard { get; init; } = new();
        public List<MlStudioFeatureImportance> TopDrivers { get; init; } = new();

        /// <summary>Grid axes.</summary>
        public List<string> FeatureSetNames { get; init; } = new();
        public List<string> ModelFamilyNames { get; init; } = new();
        public List<MlStudioGridCell> GridCells { get; init; } = new();
        public string WinningFeatureSetName { get; init; } = string.Empty;

        public int ConfigurationsTotal { get; init; }
        public int ConfigurationsScored { get; init; }
        public int FeatureSetsCompared { get; init; }

        public double ElapsedSeconds { get; init; }
        public double TimeBudgetSeconds { get; init; }
        public int CvFolds { get; init; }

        /// <summary>
        /// What always predicting the majority class would score on the holdout (classification
        /// only).
        /// </summary>
        public double? BaselineScore { get; init; }

        /// <summary>
        /// The winning model packed for storage at deploy.
        /// </summary>
        public byte[]? ModelBytes { get; init; }

        /// <summary>The featurization the winner was fitted with.</summary>
        public MlStudioFeaturizationSpec? FeaturizationSpec { get; init; }

        /// <summary>The winner measured once on the holdout it never saw.</summary>
        public MlStudioHoldoutEvaluation? Holdout { get; init; }

        /// <summary>The leakage screen of the final dataset shape.</summary>
        public MlStudioLeakageReport? LeakageScreen { get; init; }

        /// <summary>
        /// What the automatic leakage prevention removed.
        /// </summary>
        public List<MlStudioLeakageFinding> LeakageExclusions { get; init; } = new();

        /// <summary>
        /// Builds a failed result; Best, Holdout and ModelBytes stay null.
        /// </summary>
        public static MlStudioResult Failure(string message)
            => new MlStudioResult { Success = false, ErrorMessage = message };
    }
}
