using System;
using System.Collections.Generic;
using valdetor.Engine.Enrichment.AutoML.Algorithms;

namespace valdetor.Engine.Enrichment.AutoML;

/// <summary>
/// Configuration settings for AutoML predictive model training.
/// </summary>
public class AutoMLConfig
{
    /// <summary>
    /// Gets or sets the target activity to predict.
    /// Cases with this activity are positive (1), all others are negative (0).
    /// This activity name is automatically excluded from features to prevent data leakage.
    /// </summary>
    public required string TargetActivity { get; set; }

    /// <summary>
    /// Gets or sets whether to include FastForest (random forest).
    /// </summary>
    public bool EnableFastForest { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to include LightGBM (Microsoft.ML.LightGbm).
    /// Typically the fastest and most accurate for tabular data.
    /// </summary>
    public bool EnableLightGbm { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to include FastTree (gradient boosting decision trees).
    /// </summary>
    public bool EnableFastTree { get; set; } = true;

    /// <summary>
    /// Gets or sets whether to include linear models (L-BFGS logistic regression).
    /// Often best for sparse text features like activity names.
    /// </summary>
    public bool EnableLinear { get; set; } = false;

    /// <summary>
    /// Gets or sets the holdout test ratio when UseSimpleHoldout is enabled.
    /// Default is 0.2 (20% of data reserved for testing).
    /// </summary>
    public double HoldoutTestRatio { get; set; } = 0.2;

    /// <summary>
    /// Gets or sets whether to use simple train/test holdout instead of walk-forward validation.
    /// When enabled, the data is split once into training and test sets without time-based windows.
    /// This is more suitable for short-duration processes that don't span multiple months.
    /// </summary>
    public bool UseSimpleHoldout { get; set; } = false;

    /// <summary>
    /// Gets or sets the in-sample window sizes to test in months.
    /// Multiple sizes are tested to find optimal training window.
    /// </summary>
    public int[] InSampleMonths { get; set; } = new[] { 6, 9, 12 };

    /// <summary>
    /// Gets or sets the out-of-sample window sizes to test in months.
    /// Multiple sizes are tested to find optimal testing window.
    /// </summary>
    public int[] OutOfSampleMonths { get; set; } = new[] { 2, 3 };

    /// <summary>
    /// Gets or sets whether to automatically select features using information gain.
    /// When enabled, features that don't improve model performance are excluded.
    /// </summary>
    public bool AutoSelectFeatures { get; set; } = true;

    /// <summary>
    /// Explicit list of numeric case attributes to use as features.
    /// If empty, all auto-detected numeric case attributes are used.
    /// </summary>
    public List<string> NumericCaseAttributes { get; set; } = new();

    /// <summary>
    /// Explicit list of categorical case attributes to use as features.
    /// If empty, all auto-detected categorical case attributes are used.
    /// </summary>
    public List<string> CategoricalCaseAttributes { get; set; } = new();

    /// <summary>
    /// Features to always include regardless of information gain score.
    /// Useful for domain-specific features that should be tested.
    /// </summary>
    public List<string> ForceIncludeFeatures { get; set; }

    /// <summary>
    /// Features to always exclude regardless of analysis results.
    /// Useful for known leakers or irrelevant features.
    /// </summary>
    public List<string> ForceExcludeFeatures { get; set; }

    /// <summary>
    /// Controls how extensively to search hyperparameters.
    /// Higher intensity finds potentially better models but takes longer.
    /// </summary>
    public SearchIntensity SearchIntensity { get; set; } = SearchIntensity.Medium;

    /// <summary>
    /// Maximum number of configurations to try per algorithm.
    /// </summary>
    public int MaxConfigurationsPerAlgorithm { get; set; } = 20;

    /// <summary>
    /// Maximum training time per algorithm.
    /// </summary>
    public TimeSpan MaxTrainingTimePerAlgorithm { get; set; } = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Whether to run algorithms in parallel when possible.
    /// </summary>
    public bool EnableParallelAlgorithms { get; set; } = false;

    /// <summary>
    /// Whether to generate detailed performance metrics.
    /// </summary>
    public bool GenerateDetailedReport { get; set; } = true;

    /// <summary>
    /// Output path for the HTML validation report.
    /// </summary>
    public string? ReportOutputPath { get; set; }

    /// <summary>
    /// Name of the dataset for the report.
    /// </summary>
    public string? DatasetName { get; set; }

    /// <summary>
    /// Whether to open the report in the default browser after generation.
    /// </summary>
    public bool OpenReportAfterGeneration { get; set; }

    /// <summary>
    /// Minimum number of positive (target activity) cases required.
    /// Training will abort if fewer cases have the target activity.
    /// </summary>
    public int MinPositiveCases { get; set; } = 30;

    /// <summary>
    /// Minimum number of negative (non-target activity) cases required.
    /// Training will abort if fewer cases do not have the target activity.
    /// </summary>
    public int MinNegativeCases { get; set; } = 10;

    /// <summary>
    /// Minimum number of training samples required after windowing/splitting.
    /// Training will abort if the training set is smaller than this.
    /// </summary>
    public int MinTrainingSamples { get; set; } = 100;

    /// <summary>
    /// Maximum prefixes generated per case for walk-forward validation.
    /// Ensures fair representation across all temporal windows by limiting
    /// how many activity-count snapshots any single case can contribute.
    /// </summary>
    public int MaxPrefixesPerCase { get; set; } = 10;

    /// <summary>
    /// Validates the configuration and returns any validation errors.
    /// </summary>
    /// <returns>A list of validation error messages, empty if valid.</returns>
    public List<string> Validate()
    {
        // All problems are collected rather than stopping at the first, so a caller can report
        // every error at once. An empty list means valid.
        var errors = new List<string>();

        // The target name defines the label and is also excluded from features. A blank name fails
        // here, even though the required modifier only forces the property to be set, not to hold
        // text.
        if (string.IsNullOrWhiteSpace(TargetActivity))
        {
            errors.Add("Target activity is required.");
        }

        // Every enable flag being false would leave nothing to train. The presets always keep
        // FastForest on, so they pass this check.
        if (!EnableFastForest && !EnableLightGbm && !EnableFastTree && !EnableLinear)
        {
            errors.Add("At least one algorithm must be enabled.");
        }

        // The window arrays are checked only under walk-forward validation and the ratio only
        // under holdout. A bad value in the inactive mode passes validation.
        if (!UseSimpleHoldout)
        {
            // Only emptiness is checked here. Zero, negative or duplicate month values pass
            // validation, as do the presets' sizes, so anything downstream must cope with them.
            if (InSampleMonths.Length == 0)
            {
                errors.Add("At least one in-sample window size is required for walk-forward validation.");
            }

            if (OutOfSampleMonths.Length == 0)
            {
                errors.Add("At least one out-of-sample window size is required for walk-forward validation.");
            }
        }
        else
        {
            // Both bounds are exclusive, so 0 and 1 are rejected: 0 leaves no test set and 1
            // leaves no training set. Values like 0.2 reserve about 20% for testing. NaN fails
            // both comparisons and is not caught here.
            if (HoldoutTestRatio <= 0 || HoldoutTestRatio >= 1)
            {
                errors.Add("Holdout test ratio must be between 0 and 1 (exclusive).");
            }
        }

        // Validation enforces floors of 10 positive and 5 negative cases. These are lower than the
        // defaults of 30 and 10, so callers may lower the defaults down to these floors but not
        // below. MinTrainingSamples, MaxPrefixesPerCase and the search limits have no check here.
        if (MinPositiveCases < 10)
        {
            errors.Add("Minimum positive cases must be at least 10.");
        }

        if (MinNegativeCases < 5)
        {
            errors.Add("Minimum negative cases must be at least 5.");
        }

        return errors;
    }

    /// <summary>
    /// Creates a default configuration for a target activity.
    /// </summary>
    /// <param name="targetActivity">The activity to predict.</param>
    /// <returns>A new AutoMLConfig with default settings.</returns>
    public static AutoMLConfig CreateDefault(string targetActivity)
    {
        // Returns the property defaults unchanged: FastForest, LightGBM and FastTree on, linear
        // off, walk-forward over 6/9/12 x 2/3 months, Medium search, 20 configurations, 30 minutes
        // per algorithm.
        return new AutoMLConfig { TargetActivity = targetActivity };
    }

    /// <summary>
    /// Creates a configuration for quick training with fewer algorithms and smaller search.
    /// Best for initial exploration. Uses walk-forward validation.
    /// </summary>
    /// <param name="targetActivity">The activity to predict.</param>
    /// <returns>A new AutoMLConfig optimized for speed.</returns>
    public static AutoMLConfig CreateQuick(string targetActivity)
    {
        // Drops FastTree and searches 2 x 1 = 2 window pairs at Low intensity with 10
        // configurations, against 6 pairs for the defaults.
        return new AutoMLConfig
        {
            TargetActivity = targetActivity,
            EnableFastForest = true,
            EnableLightGbm = true,
            EnableFastTree = false,
            EnableLinear = false,
            InSampleMonths = new[] { 6, 12 },
            OutOfSampleMonths = new[] { 3 },
            SearchIntensity = SearchIntensity.Low,
            MaxConfigurationsPerAlgorithm = 10
        };
    }

    /// <summary>
    /// Creates a simple configuration using a single algorithm without complexity.
    /// Best for getting a quick baseline model.
    /// </summary>
    /// <param name="targetActivity">The activity to predict.</param>
    /// <returns>A new AutoMLConfig optimized for simplicity.</returns>
    public static AutoMLConfig CreateSimple(string targetActivity)
    {
        // A single algorithm over a single 6/3 window pair with 5 configurations gives one
        // smallest search. Time limits and data minimums stay at their defaults.
        return new AutoMLConfig
        {
            TargetActivity = targetActivity,
            EnableFastForest = true,
            EnableLightGbm = false,
            EnableFastTree = false,
            EnableLinear = false,
            InSampleMonths = new[] { 6 },
            OutOfSampleMonths = new[] { 3 },
            SearchIntensity = SearchIntensity.Low,
            MaxConfigurationsPerAlgorithm = 5
        };
    }

    /// <summary>
    /// Creates a configuration for thorough training with all algorithms and extensive search.
    /// Best for production models where accuracy is critical.
    /// </summary>
    /// <param name="targetActivity">The activity to predict.</param>
    /// <returns>A new AutoMLConfig optimized for accuracy.</returns>
    public static AutoMLConfig CreateThorough(string targetActivity)
    {
        return new AutoMLConfig
        {
            TargetActivity = targetActivity,
            EnableFastForest = true,
            EnableLightGbm = true,
            EnableFastTree = true,
            EnableLinear = true,
            InSampleMonths = new[] { 6, 9, 12 },
            OutOfSampleMonths = new[] { 2, 3, 4 },
            SearchIntensity = SearchIntensity.High,
            MaxConfigurationsPerAlgorithm = 50,
            MaxTrainingTimePerAlgorithm = TimeSpan.FromMinutes(60)
        };
    }

    /// <summary>
    /// Creates a configuration optimized for short-duration processes.
    /// Uses simple holdout instead of walk-forward validation, which is more appropriate
    /// when all data spans a short time period (days or weeks rather than months/years).
    /// </summary>
    /// <param name="targetActivity">The activity to predict.</param>
    /// <returns>A new AutoMLConfig optimized for short processes.</returns>
    public static AutoMLConfig CreateForShortProcesses(string targetActivity)
    {
        // HoldoutTestRatio is set to the default 0.2 explicitly so the split is visible in the
        // preset. InSampleMonths and OutOfSampleMonths keep their defaults but are ignored,
        // because holdout mode skips them in both validation and splitting.
        return new AutoMLConfig
        {
            TargetActivity = targetActivity,
            UseSimpleHoldout = true,
            HoldoutTestRatio = 0.2,
            EnableFastForest = true,
            EnableLightGbm = true,
            EnableFastTree = false,
            EnableLinear = false,
            SearchIntensity = SearchIntensity.Low,
            MaxConfigurationsPerAlgorithm = 10
        };
    }
}
