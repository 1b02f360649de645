/*
 * Trains a model that predicts, from a partial case, whether the configured target activity will
 * occur and how long until it does. It tries every enabled algorithm over its hyperparameter grid
 * and keeps the one with the highest F1. Train is the only entry point: it validates the config,
 * analyzes the dataset, checks the target, selects features, and builds the activity list and
 * categorical value mappings. It then evaluates all algorithms with either a shuffled holdout or
 * month-based walk-forward windows, picks the winner, retrains it on every case and writes an HTML
 * report. Every sample passes through ExtractPrefixes and ExtractSinglePrefix, whose vector layout
 * depends on the activity list and categorical mappings, so both must be built before any
 * extraction and reused unchanged for the final model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using valdetor.Engine.Enrichment.AutoML.Algorithms;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment.AutoML;

/// <summary>
/// Main orchestrator for AutoML training.
/// Runs all selected algorithms with walk-forward validation and selects the best model.
/// </summary>
public class AutoMLTrainer
{
    /// <summary>
    /// Event log that every phase reads; cases come from its CaseView rows, and column existence is
    /// checked against its CaseTable.
    /// </summary>
    private readonly SuperLog _log;
    private readonly AutoMLConfig _config;
    /// <summary>
    /// Receives free-text progress lines, including blank separators; it may be null, which is why
    /// every call goes through ReportProgress.
    /// </summary>
    private readonly Action<string>? _onProgress;
    /// <summary>
    /// Receives (completed, total) counts per hyperparameter configuration, skipped ones included;
    /// the total is computed up front for each validation mode.
    /// </summary>
    private readonly Action<int, int>? _onConfigProgress;
    /// <summary>
    /// Total width of the concatenated categorical one-hot blocks, the sum of distinct-value counts
    /// over mapped attributes; set by BuildCategoricalValueMappings and passed to each algorithm's
    /// Train so the model knows how wide the categorical array is.
    /// </summary>
    private int _categoricalFeatureSize;
    /// <summary>
    /// Maps each usable categorical attribute to its sorted distinct values; a value's index in its
    /// list is its bit position within that attribute's block. Rebuilt on every Train call.
    /// </summary>
    private Dictionary<string, List<string>> _categoricalValueMappings = new();

    /// <summary>
    /// Creates a new AutoML trainer.
    /// </summary>
    /// <param name="log">The SuperLog containing event data</param>
    /// <param name="config">AutoML configuration</param>
    /// <param name="onProgress">Optional callback for progress updates</param>
    /// <param name="onConfigProgress">Optional callback for configuration-level progress updates (completed, total)</param>
    public AutoMLTrainer(SuperLog log, AutoMLConfig config, Action<string>? onProgress = null, Action<int, int>? onConfigProgress = null)
    {
        // A null log or config throws here, so the rest of the class uses both without further
        // checks.
        _log = log ?? throw new ArgumentNullException(nameof(log));
        _config = config ?? throw new ArgumentNullException(nameof(config));
        _onProgress = onProgress;
        _onConfigProgress = onConfigProgress;
    }

    /// <summary>
    /// Runs the complete AutoML training pipeline.
    /// </summary>
    /// <returns>Comprehensive training results</returns>
    public AutoMLTrainingResult Train()
    {
        // Timing covers the whole pipeline, including failures caught below, but not the report
        // writing done after the stopwatch stops.
        var stopwatch = Stopwatch.StartNew();
        var result = new AutoMLTrainingResult
        {
            TargetActivity = _config.TargetActivity
        };

        // Early returns inside this block hand back a fresh failure result directly, so those
        // paths skip the timing, summary and report steps at the end; only exceptions fall through
        // to them.
        try
        {
            // Validate configuration
            var configErrors = _config.Validate();
            if (configErrors.Count > 0)
            {
                return AutoMLTrainingResult.Fail(string.Join(" ", configErrors));
            }

            // Phase 1: Analyze dataset
            ReportProgress("Phase 1: Analyzing dataset...");
            LogMessage(result, "=== Phase 1: Dataset Analysis ===");

            // Analyzer messages are indented two spaces so they nest under the phase heading in
            // progress output.
            var analysis = DatasetAnalyzer.Analyze(_log, msg => ReportProgress("  " + msg));
            result.DatasetAnalysis = analysis;

            LogDatasetAnalysis(result, analysis);

            // Check viability
            // Note: If UseSimpleHoldout bypass is enabled, we may continue with limited duration
            if (analysis.Viability == DatasetViability.NotViable)
            {
                // Check if this is ONLY due to limited duration (bypassable)
                var isTimeLimitationOnly = analysis.Warnings.Count == 1 &&
                    analysis.Warnings[0].Contains("months (need at least");

                // Only a dataset rejected solely for being too short may continue, and only when
                // simple holdout is on, because walk-forward needs month windows a short log
                // cannot supply. The test is a substring match on the single warning's text, so
                // rewording that analyzer message stops this bypass from applying.
                if (_config.UseSimpleHoldout && isTimeLimitationOnly)
                {
                    LogMessage(result, "WARNING: Dataset duration is short but using simple holdout validation");
                    result.Warnings.Add("Dataset duration is short - using simple holdout instead of walk-forward validation");
                }
                else
                {
                    // Every analyzer warning is joined into the failure reason so the caller sees
                    // all of them.
                    var reason = string.Join(" ", analysis.Warnings);
                    return AutoMLTrainingResult.Fail("Dataset not viable for prediction: " + reason);
                }
            }

            // Phase 2: Validate target activity
            ReportProgress("Phase 2: Validating target activity...");
            LogMessage(result, "");
            LogMessage(result, "=== Phase 2: Target Activity Validation ===");

            // The dataset analysis is passed along for the advisor's judgment; Invalid stops the
            // run here, while NotRecommended only adds a warning and continues.
            var activityRecommendation = ActivityAdvisor.ValidateTarget(_log, _config.TargetActivity, analysis);
            result.TargetActivityRecommendation = activityRecommendation;

            LogMessage(result, $"Target: '{_config.TargetActivity}'");
            LogMessage(result, $"Recommendation: {activityRecommendation.Level}");
            LogMessage(result, $"Reason: {activityRecommendation.Reason}");

            if (activityRecommendation.Level == RecommendationLevel.Invalid)
            {
                return AutoMLTrainingResult.Fail(activityRecommendation.Reason);
            }

            // Log warning if not recommended but continue
            if (activityRecommendation.Level == RecommendationLevel.NotRecommended)
            {
                result.Warnings.Add("Target activity '" + _config.TargetActivity + "' is not recommended: " + activityRecommendation.Reason);
            }

            // Phase 3: Feature selection
            ReportProgress("Phase 3: Selecting features...");
            LogMessage(result, "");
            LogMessage(result, "=== Phase 3: Feature Selection ===");

            // Either automatic selection or the manually configured lists; the chosen numeric
            // names fix the order of the numeric feature array, and the categorical names decide
            // which attributes get one-hot blocks.
            FeatureSelectionResult featureSelection = SelectFeatures(analysis);
            result.FeatureSelection = featureSelection;

            LogFeatureSelection(result, featureSelection);

            // Phase 4: Get algorithms
            ReportProgress("Phase 4: Running algorithms...");
            LogMessage(result, "");
            LogMessage(result, "=== Phase 4: Algorithm Training ===");

            // The order of this list is the order algorithms run in, and it breaks F1 ties in
            // SelectBestModel because the earlier algorithm is kept.
            var algorithms = AlgorithmRegistry.GetEnabledAlgorithms(_config);
            LogMessage(result, $"Algorithms to test: {string.Join(", ", algorithms.Select(a => a.AlgorithmName))}");

            // Collect unique activity list
            var activityList = CollectUniqueActivities();
            // The sorted activity list fixes the one-hot, count and time-since-first positions in
            // every sample, and storing it records those positions alongside the model. The
            // categorical mappings built next must also exist before any sample is extracted,
            // since ExtractSinglePrefix reads them.
            result.ActivityList = activityList;

            // Build categorical value mappings
            BuildCategoricalValueMappings(featureSelection.SelectedCategoricalFeatures);

            // Analyze target activity distribution
            var (casesWithTarget, casesWithoutTarget) = AnalyzeTargetActivity();
            // These counts are per case, not per prefix sample; the sample-level balance is
            // checked again inside the holdout path and per window in walk-forward.
            LogMessage(result, $"Target activity: {casesWithTarget.Count} positive, {casesWithoutTarget.Count} negative cases");
            result.TotalCases = _log.CaseView.Rows.Count;
            result.PositiveCasesUsed = casesWithTarget.Count;
            result.NegativeCasesUsed = casesWithoutTarget.Count;

            // CRITICAL: Check if we have both positive AND negative samples
            // Without both, the model cannot learn to distinguish outcomes
            if (casesWithoutTarget.Count == 0)
            {
                var errorReason = $"Cannot train: ALL {casesWithTarget.Count} cases contain the target activity '{_config.TargetActivity}'. " +
                                 "ML models require both positive cases (activity happens) AND negative cases (activity does not happen) to learn patterns. " +
                                 "Choose a different target activity that has varied outcomes across cases.";
                LogMessage(result, "ERROR: " + errorReason);
                return AutoMLTrainingResult.Fail(errorReason);
            }

            if (casesWithTarget.Count == 0)
            {
                var errorReason = "Cannot train: NO cases contain the target activity '" + _config.TargetActivity + "'. " +
                                 "The activity must exist in at least some cases to train a prediction model.";
                LogMessage(result, "ERROR: " + errorReason);
                return AutoMLTrainingResult.Fail(errorReason);
            }

            // Check for extremely skewed distribution (< 5% minority class)
            var minorityRatio = (double)Math.Min(casesWithTarget.Count, casesWithoutTarget.Count) / result.TotalCases;
            // Example: 3 positive and 97 negative cases give 3/100 = 0.03, below 0.05, so a
            // warning is recorded but training still proceeds. The denominator is all case rows,
            // which equals positives plus negatives because every case lands in one of the two
            // lists.
            if (minorityRatio < 0.05)
            {
                var warning = $"Class imbalance warning: {minorityRatio:P1} minority class. " +
                             $"({casesWithTarget.Count} positive, {casesWithoutTarget.Count} negative). Model quality may be poor.";
                LogMessage(result, "WARNING: " + warning);
                result.Warnings.Add(warning);
            }

            // Run all algorithms
            var algorithmResults = RunAllAlgorithms(algorithms, activityList, featureSelection, analysis, result);

            // Phase 5: Select best model
            ReportProgress("Phase 5: Selecting best model...");
            LogMessage(result, "");
            LogMessage(result, "=== Phase 5: Model Selection ===");

            // SelectBestModel sets Success, the winning algorithm and its validation metrics; a
            // run where no algorithm scored F1 above zero ends here as a failure and skips
            // retraining.
            SelectBestModel(algorithmResults, result);

            // Retrain final model on all data
            if (result.Success && result.BestConfiguration != null)
            {
                // The name was copied from one of these algorithm instances when its comparison
                // result was built, so First finds the same instance that won evaluation.
                RetrainFinalModel(algorithms.First(a => a.AlgorithmName == result.BestAlgorithmName),
                    activityList, featureSelection, result);
            }

            // Feature lists are recorded only when the pipeline reaches this point without an
            // exception.
            result.NumericFeaturesUsed = featureSelection.SelectedNumericFeatures;
            result.CategoricalFeaturesUsed = featureSelection.SelectedCategoricalFeatures;
        }
        catch (Exception ex)
        {
            // Any exception in the phases above becomes a failed result instead of propagating;
            // the summary and report below are still produced and carry the error message.
            Log.Error(ex, "AutoMLTrainer: Training failed");
            result.Success = false;
            result.ErrorMessage = "Training failed: " + ex.Message;
            LogMessage(result, "ERROR: " + ex.Message);
        }

        stopwatch.Stop();
        result.TotalTrainingTime = stopwatch.Elapsed;
        // Completion time in UTC, set on both success and caught failure.
        result.TrainingTimestamp = DateTime.UtcNow;

        ReportProgress("");
        ReportProgress(result.GenerateSummary());

        // Generate and save HTML report
        GenerateReport(result);

        // GenerateReport has already run and catches its own errors, so report problems show up
        // only as warnings on the returned result.
        return result;
    }

    /// <summary>
    /// Generates the HTML report and optionally saves it to disk.
    /// </summary>
    private void GenerateReport(AutoMLTrainingResult result)
    {
        // Every failure while building or writing the report is caught below and turned into a
        // warning, so a report problem never fails an otherwise successful training run.
        try
        {
            // Always generate the HTML content
            if (result.Success)
            {
                // Successful and failed runs alike get HTML content, rendered with the configured
                // dataset name.
                result.ReportHtml = result.ToHtmlReport(_config.DatasetName);
            }
            else
            {
                result.ReportHtml = result.ToHtmlReport(_config.DatasetName);
            }

            // Save to disk if output directory specified
            if (!string.IsNullOrEmpty(_config.ReportOutputPath))
            {
                // Ensure directory exists
                System.IO.Directory.CreateDirectory(_config.ReportOutputPath);

                // Determine filename
                var filename = AutoMLReportGenerator.GetDefaultFilename(result, "AutoML_Report");
                // The file name comes from the result through the report generator and is combined
                // with the configured directory; CreateDirectory above does nothing when the
                // directory already exists.
                var fullPath = System.IO.Path.Combine(_config.ReportOutputPath, filename);

                // Save the report
                if (_config.GenerateDetailedReport)
                {
                    // The detailed flag chooses between the full report and a summary, but both
                    // are written to the same computed path.
                    result.SaveHtmlReport(fullPath, _config.DatasetName);
                }
                else
                {
                    result.SaveHtmlSummary(fullPath, _config.DatasetName);
                }

                // The path is recorded only after a write returns; if writing throws, execution
                // jumps to the catch and ReportFilePath is not set here.
                result.ReportFilePath = fullPath;
                LogMessage(result, $"Report saved to: {fullPath}");
                ReportProgress($"Report saved to: {fullPath}");

                // Open in browser if requested
                if (_config.OpenReportAfterGeneration)
                {
                    try
                    {
                        // UseShellExecute lets the operating system open the HTML file with its
                        // associated program; a failure here only adds a warning and leaves the
                        // saved file in place.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fullPath)
                        {
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        result.Warnings.Add($"Failed to open report in browser: {ex.Message}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            result.Warnings.Add($"Failed to generate/save report: {ex.Message}");
            Log.Error(ex, "AutoMLTrainer: Failed to generate report");
        }
    }

    /// <summary>
    /// Returns the features used for every sample. With automatic selection the selector sees the
    /// dataset analysis plus the forced include and exclude lists; otherwise the configured
    /// attribute lists are copied with ToList, so later changes to the config's lists do not alter
    /// this selection.
    /// </summary>
    private FeatureSelectionResult SelectFeatures(DatasetAnalysisResult analysis)
    {
        if (_config.AutoSelectFeatures)
        {
            var featureConfig = new FeatureSelectionConfig
            {
                ForceIncludeFeatures = _config.ForceIncludeFeatures,
                ForceExcludeFeatures = _config.ForceExcludeFeatures
            };
            return FeatureSelector.SelectFeatures(_log, analysis, featureConfig);
        }
        else
        {
            return new FeatureSelectionResult
            {
                SelectedNumericFeatures = _config.NumericCaseAttributes.ToList(),
                SelectedCategoricalFeatures = _config.CategoricalCaseAttributes.ToList(),
                Summary = $"Using {_config.NumericCaseAttributes.Count} numeric and {_config.CategoricalCaseAttributes.Count} categorical features (manual selection)"
            };
        }
    }

    /// <summary>
    /// Chooses the validation mode from the config alone; both branches fill the result's tested,
    /// skipped and per-algorithm fields and return one comparison result per algorithm that ran.
    /// </summary>
    private List<AlgorithmComparisonResult> RunAllAlgorithms(
        List<IActivityPredictor> algorithms,
        List<string> activityList,
        FeatureSelectionResult featureSelection,
        DatasetAnalysisResult analysis,
        AutoMLTrainingResult result)
    {
        if (_config.UseSimpleHoldout)
        {
            return RunWithSimpleHoldout(algorithms, activityList, featureSelection, result);
        }

        return RunWithWalkForward(algorithms, activityList, featureSelection, analysis, result);
    }

    /// <summary>
    /// Runs algorithms using simple holdout validation (no walk-forward, no temporal constraint).
    /// Use this for short datasets where temporal validation is not feasible.
    /// </summary>
    private List<AlgorithmComparisonResult> RunWithSimpleHoldout(
        List<IActivityPredictor> algorithms,
        List<string> activityList,
        FeatureSelectionResult featureSelection,
        AutoMLTrainingResult result)
    {
        var algorithmResults = new List<AlgorithmComparisonResult>();
        var totalConfigsTested = 0;
        var totalConfigsSkipped = 0;

        // Extract all samples without date filtering
        var allCases = _log.CaseView.Rows.ToList();
        // No cutoff is applied, so every case contributes prefixes, and positive prefixes ending
        // at or after the target event are dropped inside ExtractPrefixes.
        var allSamples = ExtractPrefixes(allCases, activityList, featureSelection, freezeAtCutoff: null);

        // Returning an empty list leaves every algorithm untried, so SelectBestModel finds no
        // winner.
        if (allSamples.Count < _config.MinTrainingSamples)
        {
            LogMessage(result, $"ERROR: Only {allSamples.Count} samples extracted, minimum is {_config.MinTrainingSamples}");
            return algorithmResults;
        }

        // Check class distribution before training
        var positiveCount = allSamples.Count(s => s.ClassificationLabel);
        var negativeCount = allSamples.Count - positiveCount;
        // Ratio of the smaller class to all prefix samples; because it counts prefixes, a case
        // with many events weighs more than a short one.
        var minorityRatio = (double)Math.Min(positiveCount, negativeCount) / allSamples.Count;

        LogMessage(result, $"Sample distribution: {positiveCount} positive, {negativeCount} negative ({minorityRatio:P1} minority class)");

        if (negativeCount == 0)
        {
            result.ErrorMessage = $"Cannot train: ALL {positiveCount} samples are positive (activity happens). " +
                                 "ML models require both positive AND negative training samples. Choose a different target activity with more varied outcomes.";
            LogMessage(result, "ERROR: " + result.ErrorMessage);
            result.Success = false;
            return algorithmResults;
        }

        if (positiveCount == 0)
        {
            result.ErrorMessage = $"Cannot train: ALL {negativeCount} samples are negative (activity never happens). " +
                                 "The target activity must occur in some cases to train a prediction model.";
            LogMessage(result, "ERROR: " + result.ErrorMessage);
            result.Success = false;
            return algorithmResults;
        }

        if (minorityRatio < 0.05)
        {
            var warning = $"Extreme class imbalance ({minorityRatio:P1} minority). Training may fail or produce poor results.";
            LogMessage(result, "WARNING: " + warning);
            result.Warnings.Add(warning);
        }

        // Split into train/test once (no stratification needed for simple holdout)
        var random = new Random(42);
        // The fixed seed makes the shuffle, and so the split, repeat between runs on the same
        // data; ordering by a random key shuffles the whole sample list at prefix level.
        var shuffled = allSamples.OrderBy(x => random.Next()).ToList();
        // The cast truncates: 1,000 samples with a ratio of 0.2 give 200 test and 800 training
        // samples, and 9 samples with 0.2 give 1 test sample.
        var testCount = (int)(shuffled.Count * _config.HoldoutTestRatio);

        var testSamples = shuffled.Take(testCount).ToList();
        var trainSamples = shuffled.Skip(testCount).ToList();

        LogMessage(result, $"Simple holdout: {trainSamples.Count} training, {testSamples.Count} test samples");
        // RetrainFinalModel overwrites this with its own sample count if a winner is retrained.
        result.TotalPrefixSamples = allSamples.Count;

        // Calculate total configurations
        var totalConfigs = 0;
        foreach (var algorithm in algorithms)
        {
            var grid = algorithm.GetHyperparameterGrid(_config.SearchIntensity);
            // A limit of zero or less means the whole grid. Example: a 12-entry grid with a limit
            // of 8 counts 8 configurations.
            var configCount = Math.Min(grid.Length, _config.MaxConfigurationsPerAlgorithm > 0
                ? _config.MaxConfigurationsPerAlgorithm
                : int.MaxValue);
            // This total feeds the configuration progress callback, one unit per configuration
            // tried, since holdout has no windows.
            totalConfigs += configCount;
        }
        var configsCompleted = 0;

        foreach (var algorithm in algorithms)
        {
            var algorithmStopwatch = Stopwatch.StartNew();

            ReportProgress("");
            ReportProgress($"Running {algorithm.AlgorithmName}...");
            LogMessage(result, "");
            LogMessage(result, $"--- {algorithm.AlgorithmName} ---");

            var algorithmResult = new AlgorithmComparisonResult
            {
                AlgorithmName = algorithm.AlgorithmName
            };

            // The grid is requested again with the same intensity, and its first configLimit
            // entries are tried in order.
            var configurations = algorithm.GetHyperparameterGrid(_config.SearchIntensity);

            var configLimit = _config.MaxConfigurationsPerAlgorithm > 0 ? Math.Min(configurations.Length, _config.MaxConfigurationsPerAlgorithm) : configurations.Length;
            LogMessage(result, $"Testing {configLimit} configurations with simple holdout");

            // Starts below any real score so the first successful configuration becomes the best;
            // only a strictly higher F1 replaces it, so ties keep the earlier configuration.
            var bestF1 = double.MinValue;
            var consecutiveFailures = 0;

            {
                // Test all configurations (no window loop needed)
                for (int i = 0; i < Math.Min(configurations.Length, configLimit); i++)
                {
                    configsCompleted++;
                    totalConfigsTested++;
                    algorithmResult.ConfigurationsTested++;
                    // Counters advance before training, so a configuration that then fails still
                    // counts as tested and as progress.
                    _onConfigProgress?.Invoke(configsCompleted, totalConfigs);

                    var config = configurations[i];
                    // The same shuffled train and test lists are reused for every configuration
                    // and algorithm, so scores differ only by algorithm and hyperparameters. The
                    // numeric count and categorical width tell the algorithm how each sample's
                    // feature arrays are laid out.
                    var trainResult = algorithm.Train(
                        trainSamples,
                        testSamples,
                        activityList,
                        config,
                        featureSelection.SelectedNumericFeatures.Count,
                        _categoricalFeatureSize,
                        msg => ReportProgress("    " + msg));

                    var configResult = new ConfigurationResult
                    {
                        AlgorithmName = algorithm.AlgorithmName,
                        InSampleMonths = 0,  // Not applicable for simple holdout
                        OutOfSampleMonths = 0,  // Not applicable for simple holdout
                        Configuration = config,
                        TrainingTime = trainResult.TrainingTime
                    };

                    if (trainResult.Success)
                    {
                        // A success resets the failure streak, so only an unbroken run of failures
                        // triggers the abort below.
                        consecutiveFailures = 0;
                        configResult.F1Score = trainResult.ClassificationF1;
                        configResult.Accuracy = trainResult.ClassificationAccuracy;
                        configResult.Precision = trainResult.ClassificationPrecision;
                        configResult.Recall = trainResult.ClassificationRecall;
                        configResult.AUC = trainResult.ClassificationAUC;
                        configResult.MAE = trainResult.RegressionMAE;

                        if (trainResult.ClassificationF1 > bestF1)
                        {
                            bestF1 = trainResult.ClassificationF1;
                            algorithmResult.BestConfiguration = config;
                            algorithmResult.BestF1Score = trainResult.ClassificationF1;
                            algorithmResult.BestAccuracy = trainResult.ClassificationAccuracy;
                            algorithmResult.BestPrecision = trainResult.ClassificationPrecision;
                            algorithmResult.BestRecall = trainResult.ClassificationRecall;
                            algorithmResult.BestAUC = trainResult.ClassificationAUC;
                            algorithmResult.BestMAE = trainResult.RegressionMAE;

                            LogMessage(result, $"  New best: F1={trainResult.ClassificationF1:P1}, {config}");
                        }
                    }
                    else
                    {
                        consecutiveFailures++;
                        // A failed configuration is recorded with its reason and counted both as
                        // tested, above, and as skipped.
                        configResult.Skipped = true;
                        configResult.SkipReason = trainResult.ErrorMessage ?? "Training failed";
                        totalConfigsSkipped++;
                    }

                    algorithmResult.ConfigurationResults.Add(configResult);

                    // Check time limit
                    if (algorithmStopwatch.Elapsed > _config.MaxTrainingTimePerAlgorithm)
                    {
                        // The limit is checked after each configuration, so the configuration in
                        // progress always finishes and one slow configuration can run past the
                        // limit.
                        LogMessage(result, $"  Time limit reached, stopping {algorithm.AlgorithmName}");
                        break;
                    }

                    // Early abort: consecutive failures indicate systematic issue
                    if (consecutiveFailures >= 10)
                    {
                        // Ten failures in a row stop this algorithm; the untried remainder is
                        // counted as skipped but gets no entry in ConfigurationResults. Example:
                        // with 30 configurations failing at indices 0 to 9, indices 10 to 29 add
                        // 20 skips.
                        LogMessage(result, $"  {10} consecutive failures - aborting {algorithm.AlgorithmName} (likely data issue)");
                        // Mark remaining configs as skipped
                        for (int j = i + 1; j < Math.Min(configurations.Length, configLimit); j++)
                        {
                            totalConfigsSkipped++;
                            algorithmResult.ConfigurationsSkipped++;
                        }
                        break;
                    }
                }
            }

            algorithmStopwatch.Stop();
            // Per-algorithm time covers every configuration tried, up to the time limit or abort.
            algorithmResult.TrainingTime = algorithmStopwatch.Elapsed;

            LogMessage(result, $"  {algorithm.AlgorithmName} complete: " +
                $"Best F1={algorithmResult.BestF1Score:P1}, " +
                $"Configs tested={algorithmResult.ConfigurationsTested}, " +
                $"Time={algorithmResult.TrainingTime.TotalMinutes:F1}min");

            algorithmResults.Add(algorithmResult);
        }

        result.TotalConfigurationsTested = totalConfigsTested;
        result.ConfigurationsSkipped = totalConfigsSkipped;
        result.AlgorithmResults = algorithmResults;

        return algorithmResults;
    }

    /// <summary>
    /// Runs algorithms using walk-forward validation (time-based windows).
    /// Use this for larger datasets with temporal patterns.
    /// </summary>
    private List<AlgorithmComparisonResult> RunWithWalkForward(
        List<IActivityPredictor> algorithms,
        List<string> activityList,
        FeatureSelectionResult featureSelection,
        DatasetAnalysisResult analysis,
        AutoMLTrainingResult result)
    {
        var algorithmResults = new List<AlgorithmComparisonResult>();
        var totalConfigsTested = 0;
        var totalConfigsSkipped = 0;

        // Calculate total configurations for progress tracking
        var totalConfigs = 0;
        foreach (var algorithm in algorithms)
        {
            var grid = algorithm.GetHyperparameterGrid(_config.SearchIntensity);
            var configCount = Math.Min(grid.Length, _config.MaxConfigurationsPerAlgorithm > 0
                ? _config.MaxConfigurationsPerAlgorithm
                : int.MaxValue);
            // Each configuration is counted once per window pair. Example: 8 configurations with 2
            // in-sample and 2 out-of-sample lengths give 32 progress units for that algorithm.
            totalConfigs += configCount * _config.InSampleMonths.Length * _config.OutOfSampleMonths.Length;
        }
        var configsCompleted = 0;

        foreach (var algorithm in algorithms)
        {
            var algorithmStopwatch = Stopwatch.StartNew();

            ReportProgress("");
            ReportProgress($"Running {algorithm.AlgorithmName}...");
            LogMessage(result, "");
            LogMessage(result, $"--- {algorithm.AlgorithmName} ---");

            var algorithmResult = new AlgorithmComparisonResult
            {
                AlgorithmName = algorithm.AlgorithmName
            };

            var configurations = algorithm.GetHyperparameterGrid(_config.SearchIntensity);

            var configLimit = _config.MaxConfigurationsPerAlgorithm > 0 ? Math.Min(configurations.Length, _config.MaxConfigurationsPerAlgorithm) : configurations.Length;
            LogMessage(result, $"Testing {configLimit} configurations across {_config.InSampleMonths.Length * _config.OutOfSampleMonths.Length} window combinations");

            // The best F1 is tracked across all windows, so the algorithm's best configuration may
            // come from any window pair.
            var bestF1 = double.MinValue;
            // The failure streak is not reset between windows, so failures at the end of one
            // window and the start of the next add up toward the abort.
            var consecutiveFailures = 0;
            // Set when the streak reaches ten; like the time limit, it is rechecked after the
            // inner and middle loops so one break leaves all three loop levels.
            var windowAborted = false;

            // Test each window combination
            foreach (var inSampleMonths in _config.InSampleMonths)
            {
                foreach (var outOfSampleMonths in _config.OutOfSampleMonths)
                {
                    // Check if window fits in data
                    if (analysis.DatasetDurationMonths < inSampleMonths + outOfSampleMonths)
                    {
                        // A window pair longer than the dataset is not extracted, yet each
                        // configuration still gets a skipped entry and a progress tick. Example: a
                        // 14-month log skips the 12/3 pair, since 14 is below 15, but runs 12/1.
                        for (int i = 0; i < Math.Min(configurations.Length, configLimit); i++)
                        {
                            configsCompleted++;
                            totalConfigsSkipped++;
                            algorithmResult.ConfigurationsSkipped++;
                            _onConfigProgress?.Invoke(configsCompleted, totalConfigs);
                            algorithmResult.ConfigurationResults.Add(new ConfigurationResult
                            {
                                AlgorithmName = algorithm.AlgorithmName,
                                InSampleMonths = inSampleMonths,
                                OutOfSampleMonths = outOfSampleMonths,
                                Configuration = configurations[i],
                                Skipped = true,
                                SkipReason = "Window exceeds dataset duration"
                            });
                        }
                        continue;
                    }

                    // Extract samples for this window
                    var (trainSamples, testSamples) = ExtractSamples(
                        inSampleMonths, outOfSampleMonths, activityList, featureSelection);

                    // Samples are extracted from the whole log again for every algorithm and
                    // window pair. Too few training prefix samples skips every configuration for
                    // this window, with the count in the reason; the size of the test set is not
                    // checked.
                    if (trainSamples.Count < _config.MinTrainingSamples)
                    {
                        for (int i = 0; i < Math.Min(configurations.Length, configLimit); i++)
                        {
                            configsCompleted++;
                            totalConfigsSkipped++;
                            algorithmResult.ConfigurationsSkipped++;
                            _onConfigProgress?.Invoke(configsCompleted, totalConfigs);
                            algorithmResult.ConfigurationResults.Add(new ConfigurationResult
                            {
                                AlgorithmName = algorithm.AlgorithmName,
                                InSampleMonths = inSampleMonths,
                                OutOfSampleMonths = outOfSampleMonths,
                                Configuration = configurations[i],
                                Skipped = true,
                                SkipReason = $"Insufficient training samples ({trainSamples.Count})"
                            });
                        }
                        continue;
                    }

                    // Check for valid class distribution (both positive AND negative needed for training)
                    var positiveCount = trainSamples.Count(s => s.ClassificationLabel);
                    var negativeCount = trainSamples.Count - positiveCount;

                    // Training needs both labels, so a window whose training prefixes are all one
                    // class is skipped for every configuration, with the reason naming the missing
                    // class.
                    if (positiveCount == 0 || negativeCount == 0)
                    {
                        var skipReason = negativeCount != 0
                            ? $"No positive samples (all {negativeCount} samples are negative)"
                            : $"No negative samples (all {positiveCount} samples are positive)";

                        for (int i = 0; i < Math.Min(configurations.Length, configLimit); i++)
                        {
                            configsCompleted++;
                            totalConfigsSkipped++;
                            algorithmResult.ConfigurationsSkipped++;
                            _onConfigProgress?.Invoke(configsCompleted, totalConfigs);
                            algorithmResult.ConfigurationResults.Add(new ConfigurationResult
                            {
                                AlgorithmName = algorithm.AlgorithmName,
                                InSampleMonths = inSampleMonths,
                                OutOfSampleMonths = outOfSampleMonths,
                                Configuration = configurations[i],
                                Skipped = true,
                                SkipReason = skipReason
                            });
                        }
                        continue;
                    }

                    for (int i = 0; i < Math.Min(configurations.Length, configLimit); i++)
                    {
                        configsCompleted++;
                        totalConfigsTested++;
                        algorithmResult.ConfigurationsTested++;
                        _onConfigProgress?.Invoke(configsCompleted, totalConfigs);

                        var config = configurations[i];
                        // Test samples here are frozen at the window cutoff, so scores reflect
                        // predictions made from cases as they stood at that moment.
                        var trainResult = algorithm.Train(
                            trainSamples,
                            testSamples,
                            activityList,
                            config,
                            featureSelection.SelectedNumericFeatures.Count,
                            _categoricalFeatureSize,
                            msg => ReportProgress("    " + msg));

                        // Window lengths are stored with each result so SelectBestModel can report
                        // the window of the winning configuration.
                        var configResult = new ConfigurationResult
                        {
                            AlgorithmName = algorithm.AlgorithmName,
                            InSampleMonths = inSampleMonths,
                            OutOfSampleMonths = outOfSampleMonths,
                            Configuration = config,
                            TrainingTime = trainResult.TrainingTime
                        };

                        if (trainResult.Success)
                        {
                            consecutiveFailures = 0;
                            configResult.F1Score = trainResult.ClassificationF1;
                            configResult.Accuracy = trainResult.ClassificationAccuracy;
                            configResult.Precision = trainResult.ClassificationPrecision;
                            configResult.Recall = trainResult.ClassificationRecall;
                            configResult.AUC = trainResult.ClassificationAUC;
                            configResult.MAE = trainResult.RegressionMAE;

                            // Track best configuration
                            if (trainResult.ClassificationF1 > bestF1)
                            {
                                bestF1 = trainResult.ClassificationF1;
                                algorithmResult.BestConfiguration = config;
                                algorithmResult.BestF1Score = trainResult.ClassificationF1;
                                algorithmResult.BestAccuracy = trainResult.ClassificationAccuracy;
                                algorithmResult.BestPrecision = trainResult.ClassificationPrecision;
                                algorithmResult.BestRecall = trainResult.ClassificationRecall;
                                algorithmResult.BestAUC = trainResult.ClassificationAUC;
                                algorithmResult.BestMAE = trainResult.RegressionMAE;

                                LogMessage(result, $"  New best: F1={trainResult.ClassificationF1:P1}, " +
                                    $"Window={inSampleMonths}/{outOfSampleMonths}, {config}");
                            }
                        }
                        else
                        {
                            consecutiveFailures++;
                            configResult.Skipped = true;
                            configResult.SkipReason = trainResult.ErrorMessage ?? "Training failed";
                            totalConfigsSkipped++;
                        }

                        algorithmResult.ConfigurationResults.Add(configResult);

                        // Check time limit
                        if (algorithmStopwatch.Elapsed > _config.MaxTrainingTimePerAlgorithm)
                        {
                            LogMessage(result, $"  Time limit reached, stopping {algorithm.AlgorithmName}");
                            break;
                        }

                        // Early abort: consecutive failures indicate systematic issue
                        if (consecutiveFailures >= 10)
                        {
                            LogMessage(result, $"  {10} consecutive failures - aborting {algorithm.AlgorithmName} (likely data issue)");
                            windowAborted = true;
                            break;
                        }
                    }

                    // Carries a time-limit stop or abort out of the out-of-sample loop; the
                    // matching test below leaves the in-sample loop.
                    if (algorithmStopwatch.Elapsed > _config.MaxTrainingTimePerAlgorithm || windowAborted)
                        break;
                }

                if (algorithmStopwatch.Elapsed > _config.MaxTrainingTimePerAlgorithm || windowAborted)
                    break;
            }

            algorithmStopwatch.Stop();
            algorithmResult.TrainingTime = algorithmStopwatch.Elapsed;

            LogMessage(result, $"  {algorithm.AlgorithmName} complete: " +
                $"Best F1={algorithmResult.BestF1Score:P1}, " +
                $"Configs tested={algorithmResult.ConfigurationsTested}, " +
                $"Time={algorithmResult.TrainingTime.TotalMinutes:F1}min");

            algorithmResults.Add(algorithmResult);
        }

        result.TotalConfigurationsTested = totalConfigsTested;
        result.ConfigurationsSkipped = totalConfigsSkipped;
        result.AlgorithmResults = algorithmResults;

        return algorithmResults;
    }

    private (List<ActivityPredictionSample> trainSamples, List<ActivityPredictionSample> testSamples)
        ExtractSamples(int inSampleMonths, int outOfSampleMonths, List<string> activityList, FeatureSelectionResult featureSelection)
    {
        // Find the dataset's latest event time (not start time) so the out-of-sample window
        // extends to capture all test cases. Using start time would compress all cases to t=0
        // and cut off most of the data.
        DateTime? earliestEvent = null;
        DateTime? latestEvent = null;

        foreach (var caseRow in _log.CaseView.Rows)
        {
            var events = caseRow.Events;
            if (events.Length == 0) continue;

            foreach (var evt in events)
            {
                if (earliestEvent == null || evt.TimeRaw < earliestEvent.Value)
                    earliestEvent = evt.TimeRaw;
                if (latestEvent == null || evt.TimeRaw > latestEvent.Value)
                    latestEvent = evt.TimeRaw;
            }
        }

        // Both stay null only when no case has any events; then both sample lists come back empty.
        if (earliestEvent == null || latestEvent == null)
            return (new List<ActivityPredictionSample>(), new List<ActivityPredictionSample>());

        // Windows are anchored at the latest event in the whole log. Example: with 12 in-sample
        // and 3 out-of-sample months, testing covers the last 3 months up to that event and
        // training the 12 months before, so anything before 15 months back is left out.
        var outOfSampleEnd = latestEvent.Value;
        var outOfSampleStart = outOfSampleEnd.AddMonths(-outOfSampleMonths);
        var inSampleStart = outOfSampleStart.AddMonths(-inSampleMonths);

        // Cases that COMPLETE (via target activity) before outOfSampleStart -> training
        // Cases that COMPLETE (via target activity) after outOfSampleStart -> testing
        // Cases that never complete: staged by CaseStart time
        var trainingCases = new List<SuperCaseRow>();
        var testCases = new List<SuperCaseRow>();

        // The second pass assigns each case to at most one set; cases fitting neither are dropped.
        foreach (var caseRow in _log.CaseView.Rows)
        {
            var events = caseRow.Events;
            if (events.Length == 0) continue;

            var caseStartTime = caseRow.CalcCaseStartTime();
            // This is the first event in Events order whose activity equals the target, ignoring
            // case.
            var targetTime = GetTargetActivityTime(caseRow);

            if (targetTime != null)
            {
                // Positive case: stage by target activity completion time
                if (targetTime.Value < outOfSampleStart)
                {
                    // Positives that reached the target before the training window are dropped,
                    // while every positive reaching it at or after the cutoff goes to test,
                    // however early it started.
                    if (targetTime.Value >= inSampleStart)
                        trainingCases.Add(caseRow);
                }
                else
                    testCases.Add(caseRow);
            }
            else
            {
                // Negative case (never completes): stage by start time
                // Negatives still active at the out-of-sample start go to the test set,
                // frozen at that cutoff like the positive test cases
                if (caseStartTime < outOfSampleStart && events.Max(e => e.TimeRaw) >= outOfSampleStart)
                    testCases.Add(caseRow);
                // Train on negatives that started in the training window
                else if (caseStartTime >= inSampleStart && caseStartTime < outOfSampleStart)
                    trainingCases.Add(caseRow);
                // Negatives starting in the test window have no events before the cutoff
                // and would yield no frozen test sample
            }
        }

        // Training cases keep all their events, while test cases are cut at the window start, so
        // no test prefix sees events after the cutoff. A negative still running at the cutoff
        // lands in test even if it started before the training window.
        var trainSamples = ExtractPrefixes(trainingCases, activityList, featureSelection, freezeAtCutoff: null);
        var testSamples = ExtractPrefixes(testCases, activityList, featureSelection, freezeAtCutoff: outOfSampleStart);

        return (trainSamples, testSamples);
    }

    private List<ActivityPredictionSample> ExtractPrefixes(
        List<SuperCaseRow> cases,
        List<string> activityList,
        FeatureSelectionResult featureSelection,
        DateTime? freezeAtCutoff)
    {
        // Builds the labeled samples for a list of cases. The label is whether the case contains
        // the target anywhere, not whether it has already happened within the prefix.
        var samples = new List<ActivityPredictionSample>();

        foreach (var caseRow in cases)
        {
            var events = caseRow.Events;
            if (events.Length == 0) continue;

            var hasTargetActivity = CaseHasTargetActivity(caseRow);
            // Only positives need the target time; negatives leave it null and take the else
            // branch below.
            var targetTime = hasTargetActivity ? GetTargetActivityTime(caseRow) : null;
            var caseStartTime = caseRow.CalcCaseStartTime();

            // For test samples (freeze mode), only use events up to the cutoff
            var eventCount = events.Length;
            if (freezeAtCutoff != null)
            {
                // Counts the leading events at or before the cutoff and stops at the first later
                // one. Example: events at cutoff minus 2 days, minus 1 day and plus 1 day give
                // eventCount 2, so prefixes of length 1 and 2 are built.
                eventCount = 0;
                for (int i = 0; i < events.Length; i++)
                {
                    if (events[i].TimeRaw <= freezeAtCutoff.Value)
                        eventCount = i + 1;
                    else
                        break;
                }
            }

            // A case with no event at or before the cutoff yields no samples.
            if (eventCount == 0) continue;

            // Determine step size for this case
            var stepSize = 1;
            if (_config.MaxPrefixesPerCase > 0 && eventCount > _config.MaxPrefixesPerCase)
            {
                // Integer division thins long cases but can still exceed the cap. Example: 25
                // events with a cap of 10 give a step of 2 and prefixes 1, 3, ..., 25, which is 13
                // samples; 9 events keep a step of 1 and all 9 prefixes.
                stepSize = eventCount / _config.MaxPrefixesPerCase;
            }

            // Extract prefix at each step
            for (int prefixLength = 1; prefixLength <= eventCount; prefixLength += stepSize)
            {
                var sample = ExtractSinglePrefix(caseRow, prefixLength, activityList, featureSelection);
                // ExtractSinglePrefix returns null only for an out-of-range length, which this
                // loop never passes, because lengths run from 1 to eventCount.
                if (sample == null) continue;

                sample.ClassificationLabel = hasTargetActivity;

                // Calculate time until target
                if (hasTargetActivity && targetTime != null)
                {
                    // Measured from the last event in this prefix to the first target event.
                    var prefixEndTime = events[prefixLength - 1].TimeRaw;
                    var timeUntilTarget = targetTime.Value - prefixEndTime;

                    // Outside freeze mode, positive prefixes ending at or after the target are
                    // dropped, so training regresses only on time still ahead. Example: events at
                    // 0 s and 10 s with the target at 20 s give prefixes with 20 s and 10 s left;
                    // the third prefix, ending at the target, is discarded.
                    if (timeUntilTarget.TotalSeconds > 0)
                    {
                        sample.TimeUntilTargetSeconds = (float)timeUntilTarget.TotalSeconds;
                        samples.Add(sample);
                    }
                    else if (freezeAtCutoff != null)
                    {
                        // Target activity already completed before the cutoff.
                        // Keep the sample as positive with 0 remaining time.
                        sample.TimeUntilTargetSeconds = 0f;
                        samples.Add(sample);
                    }
                }
                else
                {
                    // Negatives get the label false and a zero time target.
                    sample.TimeUntilTargetSeconds = 0f;
                    samples.Add(sample);
                }
            }
        }

        return samples;
    }

    private ActivityPredictionSample? ExtractSinglePrefix(
        SuperCaseRow caseRow,
        int prefixLength,
        List<string> activityList,
        FeatureSelectionResult featureSelection)
    {
        var events = caseRow.Events;
        // Guards the prefix length; the callers pass values from 1 up to the event count.
        if (prefixLength <= 0 || prefixLength > events.Length) return null;

        var caseStartTime = caseRow.CalcCaseStartTime();
        var lastEvent = events[prefixLength - 1];
        // Elapsed time runs from the case start to the last event in the prefix, not to the end of
        // the case.
        var elapsed = lastEvent.TimeRaw - caseStartTime;

        // Activity features
        var activityOneHot = new float[activityList.Count];
        var activityCounts = new float[activityList.Count];
        // All three arrays share the activity list's indexing: a presence flag, an occurrence
        // count, and the seconds from the activity's first occurrence to the prefix's last event.
        var timeSinceFirst = new float[activityList.Count];

        // Track first occurrence times
        var firstOccurrence = new Dictionary<string, DateTime>();

        for (int i = 0; i < prefixLength; i++)
        {
            // Null activities map to the same placeholder CollectUniqueActivities uses; an
            // activity missing from the list, compared case-sensitively, contributes nothing.
            var activity = events[i].Activity ?? "Unknown";
            var idx = activityList.IndexOf(activity);
            if (idx >= 0)
            {
                activityOneHot[idx] = 1f;
                activityCounts[idx] += 1f;

                if (!firstOccurrence.ContainsKey(activity))
                    firstOccurrence[activity] = events[i].TimeRaw;
            }
        }

        // Calculate time since first occurrence
        for (int i = 0; i < activityList.Count; i++)
        {
            if (firstOccurrence.TryGetValue(activityList[i], out var firstTime))
            {
                // Example: an activity first seen 300 s before the last prefix event gets 300;
                // activities not yet seen stay 0, as does one whose first occurrence is the last
                // event itself.
                timeSinceFirst[i] = (float)(lastEvent.TimeRaw - firstTime).TotalSeconds;
            }
        }

        // Numeric case features
        var numericFeatures = new float[Math.Max(featureSelection.SelectedNumericFeatures.Count, 1)];
        // The numeric array has at least one slot, so with no numeric features selected it holds a
        // single zero; entries follow the selected-feature order.
        for (int i = 0; i < featureSelection.SelectedNumericFeatures.Count; i++)
        {
            var attrName = featureSelection.SelectedNumericFeatures[i];
            var value = caseRow.GetValue(attrName);
            if (value != null)
            {
                try
                {
                    // Missing values stay 0, and any value Convert.ToSingle cannot convert is
                    // replaced by 0, so bad attribute data does not stop extraction.
                    numericFeatures[i] = Convert.ToSingle(value);
                }
                catch
                {
                    numericFeatures[i] = 0f;
                }
            }
        }

        // Categorical case features (one-hot)
        var categoricalFeatures = new float[Math.Max(_categoricalFeatureSize, 1)];
        // Blocks sit one after another in the mapping's enumeration order, each as wide as that
        // attribute's value list. Example: Region with East, West then Tier with Gold, Silver, Std
        // give five slots, and a case with West and Silver yields 0,1,0,1,0.
        var catOffset = 0;
        foreach (var (attrName, values) in _categoricalValueMappings)
        {
            // A missing value becomes the empty string, which sets no bit unless the empty string
            // itself was among the collected values.
            var value = caseRow.GetValue(attrName)?.ToString() ?? "";
            var idx = values.IndexOf(value);
            if (idx >= 0)
            {
                categoricalFeatures[catOffset + idx] = 1f;
            }
            catOffset += values.Count;
        }

        // Hour and day of week come from the last prefix event's raw time as stored, with Sunday
        // as 0.
        return new ActivityPredictionSample
        {
            ElapsedTimeSeconds = (float)elapsed.TotalSeconds,
            EventCount = prefixLength,
            HourOfDay = lastEvent.TimeRaw.Hour,
            DayOfWeek = (int)lastEvent.TimeRaw.DayOfWeek,
            ActivityOneHot = activityOneHot,
            ActivityCounts = activityCounts,
            TimeSinceFirstOccurrence = timeSinceFirst,
            NumericCaseFeatures = numericFeatures,
            CategoricalCaseFeatures = categoricalFeatures
        };
    }

    private void SelectBestModel(List<AlgorithmComparisonResult> algorithmResults, AutoMLTrainingResult result)
    {
        // Find the algorithm with the best F1
        var bestF1 = double.MinValue;
        AlgorithmComparisonResult? bestAlgorithm = null;

        foreach (var algResult in algorithmResults)
        {
            // Strictly greater keeps the earlier algorithm on a tie.
            if (algResult.BestF1Score > bestF1)
            {
                bestF1 = algResult.BestF1Score;
                bestAlgorithm = algResult;
            }
        }

        // With an empty list or no algorithm scoring above zero, the run fails here and Train
        // skips retraining.
        if (bestAlgorithm == null || bestF1 <= 0)
        {
            result.Success = false;
            result.ErrorMessage = "No valid model could be trained. Check dataset viability and target activity.";
            return;
        }

        bestAlgorithm.IsWinner = true;

        // Find the best configuration result
        foreach (var configResult in bestAlgorithm.ConfigurationResults)
        {
            // The first configuration whose F1 equals the best exactly is marked; exact comparison
            // works because the best score was copied from one of these results. Its window
            // lengths become the reported best window, 0 and 0 under simple holdout.
            if (configResult.F1Score == bestF1)
            {
                configResult.IsWinner = true;
                result.BestInSampleMonths = configResult.InSampleMonths;
                result.BestOutOfSampleMonths = configResult.OutOfSampleMonths;
                break;
            }
        }

        result.Success = true;
        result.BestAlgorithmName = bestAlgorithm.AlgorithmName;
        // The metrics reported on the result are the winner's validation scores, not scores from
        // the final retrained model.
        result.BestConfiguration = bestAlgorithm.BestConfiguration;
        result.ClassificationF1 = bestAlgorithm.BestF1Score;
        result.ClassificationAccuracy = bestAlgorithm.BestAccuracy;
        result.ClassificationPrecision = bestAlgorithm.BestPrecision;
        result.ClassificationRecall = bestAlgorithm.BestRecall;
        result.ClassificationAUC = bestAlgorithm.BestAUC;
        result.RegressionMAE = bestAlgorithm.BestMAE;

        LogMessage(result, $"Best model: {bestAlgorithm.AlgorithmName} with F1={bestF1:P1}");
    }

    private void RetrainFinalModel(
        IActivityPredictor algorithm,
        List<string> activityList,
        FeatureSelectionResult featureSelection,
        AutoMLTrainingResult result)
    {
        ReportProgress("");
        ReportProgress("Retraining final model on all data...");
        LogMessage(result, "");
        LogMessage(result, "Retraining final model on all data...");

        // Extract all samples (no window constraint)
        var allCases = _log.CaseView.Rows.ToList();
        // Passing default means no cutoff, so all cases contribute training prefixes as in simple
        // holdout, with positive prefixes at or after the target dropped.
        var allSamples = ExtractPrefixes(allCases, activityList, featureSelection, default);

        // The sample count reported for the run is the one used to build the final model.
        result.TotalPrefixSamples = allSamples.Count;

        // Train with all data as training set
        var trainResult = algorithm.Train(
            allSamples,
            new List<ActivityPredictionSample>(),
            activityList,
            result.BestConfiguration!,
            featureSelection.SelectedNumericFeatures.Count,
            _categoricalFeatureSize,
            msg => ReportProgress("  " + msg));

        // An empty test list is passed, so this step yields the saved model bytes and training
        // result but no new validation scores. If retraining fails, Success stays true from
        // selection and only a warning is added, with the model bytes not set here.
        if (trainResult.Success)
        {
            result.ClassifierModelBytes = trainResult.ClassifierModelBytes;
            result.RegressorModelBytes = trainResult.RegressorModelBytes;
            result.BestResult = trainResult;
            LogMessage(result, "Final model trained successfully");
        }
        else
        {
            LogMessage(result, "WARNING: Final model training failed: " + trainResult.ErrorMessage);
            result.Warnings.Add("Final model retraining failed: " + trainResult.ErrorMessage);
        }
    }

    private List<string> CollectUniqueActivities()
    {
        // Distinct activity names across all cases, null ones as the placeholder, sorted with the
        // default string comparer so each activity's index is stable for the same log; the set is
        // case-sensitive, so names differing only in case become separate entries.
        var activitySet = new HashSet<string>();
        foreach (var caseRow in _log.CaseView.Rows)
        {
            foreach (var evt in caseRow.Events)
            {
                activitySet.Add(evt.Activity ?? "Unknown");
            }
        }
        return activitySet.OrderBy(a => a).ToList();
    }

    private void BuildCategoricalValueMappings(List<string> categoricalAttributes)
    {
        // Clearing first makes the mappings reflect only this run's selection even when Train is
        // called again on the same instance.
        _categoricalValueMappings.Clear();
        _categoricalFeatureSize = 0;

        foreach (var attrName in categoricalAttributes)
        {
            // Attributes without a case table column are skipped and get no block at all.
            if (!_log.CaseTable.HasColumn(attrName)) continue;

            var uniqueValues = new HashSet<string>();
            foreach (var caseRow in _log.CaseView.Rows)
            {
                var value = caseRow.GetValue(attrName);
                // Null values are not collected; a value whose ToString returns null is stored as
                // the empty string.
                if (value != null)
                    uniqueValues.Add(value.ToString() ?? "");
            }

            // An attribute with no non-null value gets no block, so there can be fewer blocks than
            // selected attributes.
            if (uniqueValues.Count > 0)
            {
                var sortedValues = uniqueValues.OrderBy(v => v).ToList();
                _categoricalValueMappings[attrName] = sortedValues;
                // Example: Region with West, East and Tier with Std, Gold, Silver give a width of
                // 5, with values sorted East, West and Gold, Silver, Std.
                _categoricalFeatureSize += sortedValues.Count;
            }
        }
    }

    private (List<SuperCaseRow> casesWithTarget, List<SuperCaseRow> casesWithoutTarget)
        AnalyzeTargetActivity()
    {
        var casesWithTarget = new List<SuperCaseRow>();
        var casesWithoutTarget = new List<SuperCaseRow>();

        // Each case lands in exactly one list, so the two counts add up to the number of case
        // rows; cases without events count as negative.
        foreach (var caseRow in _log.CaseView.Rows)
        {
            if (CaseHasTargetActivity(caseRow))
                casesWithTarget.Add(caseRow);
            else
                casesWithoutTarget.Add(caseRow);
        }

        return (casesWithTarget, casesWithoutTarget);
    }

    private bool CaseHasTargetActivity(SuperCaseRow caseRow)
    {
        foreach (var evt in caseRow.Events)
        {
            // Matching ignores case, unlike the case-sensitive activity list used for features.
            if (string.Equals(evt.Activity, _config.TargetActivity, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    private DateTime? GetTargetActivityTime(SuperCaseRow caseRow)
    {
        foreach (var evt in caseRow.Events)
        {
            // Returns the first match in Events order, so with a repeated target activity only its
            // first occurrence decides window placement and time targets.
            if (string.Equals(evt.Activity, _config.TargetActivity, StringComparison.OrdinalIgnoreCase))
                return evt.TimeRaw;
        }
        return null;
    }

    private void ReportProgress(string message)
    {
        // The callback may be null; the debug log receives every message, blank lines included.
        _onProgress?.Invoke(message);
        Log.Debug("AutoMLTrainer: " + message);
    }

    private static void LogMessage(AutoMLTrainingResult result, string message)
    {
        // Messages go only to the result's own training log, which travels with the returned
        // result.
        result.TrainingLog.Add(message);
    }

    private static void LogDatasetAnalysis(AutoMLTrainingResult result, DatasetAnalysisResult analysis)
    {
        LogMessage(result, $"Total cases: {analysis.TotalCases}");
        LogMessage(result, $"Total events: {analysis.TotalEvents}");
        // Dates are written year-month-day.
        LogMessage(result, $"Date range: {analysis.EarliestDate:yyyy-MM-dd} to {analysis.LatestDate:yyyy-MM-dd}");
        LogMessage(result, $"Duration: {analysis.DatasetDurationMonths:F1} months");
        LogMessage(result, $"Viability: {analysis.Viability}");

        if (analysis.Warnings.Count > 0)
        {
            LogMessage(result, "Warnings:");
            foreach (var warning in analysis.Warnings)
            {
                LogMessage(result, "  - " + warning);
            }
        }
    }

    private static void LogFeatureSelection(AutoMLTrainingResult result, FeatureSelectionResult featureSelection)
    {
        LogMessage(result, featureSelection.Summary);
        LogMessage(result, "Numeric features: " + string.Join(", ", featureSelection.SelectedNumericFeatures));
        LogMessage(result, "Categorical features: " + string.Join(", ", featureSelection.SelectedCategoricalFeatures));

        // Only the number of excluded attributes is logged, not their names.
        if (featureSelection.ExcludedFeatures.Count > 0)
        {
            LogMessage(result, $"Excluded: {featureSelection.ExcludedFeatures.Count} attributes");
        }
    }
}
