/*
 * Turns caller options into an AutoML configuration, trains on a SuperLog through AutoMLTrainer,
 * and returns the trained models, report and JSON metadata, together with a ZIP of them, inside
 * one ActivityPredictionResult. ActivityPredictionOptions.ToAutoMLConfig picks a preset factory
 * and layers the caller's algorithm overrides on top. ActivityPredictionTrainer.Train validates
 * that configuration, trains, builds plain-text notes, and on success calls CreatePackage.
 * CreatePackage writes a folder tree under the system temp path, zips it, reads the archive bytes
 * back into the result, and then deletes both the folder and the archive. Configuration errors,
 * training failures and caught exceptions all come back as a result with Success false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Enrichment.AutoML
{
    /// <summary>
    /// Options for training an activity prediction model.
    /// </summary>
    public class ActivityPredictionOptions
    {
        /// <summary>
        /// The target activity to predict for (required).
        /// </summary>
        public required string TargetActivity { get; set; }

        /// <summary>
        /// Configuration preset: "Simple", "Default", "Quick", "Thorough", or "ShortProcesses".
        /// </summary>
        public string ConfigPreset { get; set; } = "Default";

        /// <summary>
        /// Whether to enable FastForest algorithm.
        /// </summary>
        public bool? EnableFastForest { get; set; }

        /// <summary>
        /// Whether to enable LightGBM algorithm.
        /// </summary>
        public bool? EnableLightGbm { get; set; }

        /// <summary>
        /// Whether to enable FastTree algorithm.
        /// </summary>
        public bool? EnableFastTree { get; set; }

        /// <summary>
        /// Whether to enable Linear algorithm.
        /// </summary>
        public bool? EnableLinear { get; set; }

        /// <summary>
        /// Optional dataset name for reports.
        /// </summary>
        public string DatasetName { get; set; }

        /// <summary>
        /// Dataset ID for metadata tracking.
        /// </summary>
        public Guid? DatasetId { get; set; }

        /// <summary>
        /// Action ID that triggered this training.
        /// </summary>
        public Guid? ActionId { get; set; }

        /// <summary>
        /// Execution ID that triggered this training.
        /// </summary>
        public Guid? ExecutionId { get; set; }

        /// <summary>
        /// Converts options to AutoMLConfig.
        /// </summary>
        internal AutoMLConfig ToAutoMLConfig()
        {
            // The preset name is matched after invariant lowercasing, so "Quick" and "QUICK" both
            // reach CreateQuick, and "ShortProcesses" becomes "shortprocesses" and reaches
            // CreateForShortProcesses. Any unrecognised name, including a misspelling, silently
            // falls through to CreateDefault.
            var config = ConfigPreset.ToLowerInvariant() switch
            {
                "quick" => AutoMLConfig.CreateQuick(TargetActivity),
                "thorough" => AutoMLConfig.CreateThorough(TargetActivity),
                "shortprocesses" => AutoMLConfig.CreateForShortProcesses(TargetActivity),
                "simple" => AutoMLConfig.CreateSimple(TargetActivity),
                _ => AutoMLConfig.CreateDefault(TargetActivity)
            };

            // These assignments run after the preset factory and take no account of it, so every
            // configuration built here asks for a detailed report and never opens the report after
            // generation, whatever the preset chose.
            config.DatasetName = DatasetName;
            config.GenerateDetailedReport = true;
            config.OpenReportAfterGeneration = false;

            // Override algorithm settings if specified
            if (EnableFastForest.HasValue)
                config.EnableFastForest = EnableFastForest.Value;
            // Each flag follows the same rule as EnableFastForest above: null keeps the preset's
            // choice, and true or false replaces it. For example, Quick with EnableLightGbm =
            // false trains without LightGBM even if Quick enables it.
            if (EnableLightGbm.HasValue)
                config.EnableLightGbm = EnableLightGbm.Value;
            if (EnableFastTree.HasValue)
                config.EnableFastTree = EnableFastTree.Value;
            if (EnableLinear.HasValue)
                config.EnableLinear = EnableLinear.Value;

            // The config is returned without validation; Train calls Validate on it before
            // training starts.
            return config;
        }
    }

    /// <summary>
    /// Result of training an activity prediction model.
    /// </summary>
    public class ActivityPredictionResult
    {
        /// <summary>
        /// Whether training succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Error message if training failed.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The trained model package bytes (ZIP format containing classifier + regressor + metadata).
        /// </summary>
        public byte[] PackageBytes { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Individual classifier model bytes (for Table output).
        /// </summary>
        public byte[] ClassifierModelBytes { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Individual regressor model bytes (for Table output).
        /// </summary>
        public byte[] RegressorModelBytes { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Training notes and statistics.
        /// </summary>
        public string Notes { get; set; } = string.Empty;

        /// <summary>
        /// Training report HTML content.
        /// </summary>
        public string ReportHtml { get; set; }

        /// <summary>
        /// Summary JSON content.
        /// </summary>
        public string SummaryJson { get; set; }

        /// <summary>
        /// Training info JSON content.
        /// </summary>
        public string TrainingInfoJson { get; set; }

        /// <summary>
        /// The underlying AutoML training result.
        /// </summary>
        public AutoMLTrainingResult TrainingResult { get; set; }

        /// <summary>
        /// Creates a failed result.
        /// </summary>
        public static ActivityPredictionResult Fail(string errorMessage)
        {
            // Only Success and ErrorMessage are set. The byte arrays stay empty arrays and Notes
            // stays an empty string, while ReportHtml, SummaryJson, TrainingInfoJson and
            // TrainingResult stay null. Train's invalid-configuration path returns this directly,
            // so that result carries no notes.
            return new ActivityPredictionResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }
    }

    /// <summary>
    /// Orchestrates AutoML training for activity prediction and packages the results.
    /// </summary>
    public class ActivityPredictionTrainer
    {
        /// <summary>
        /// The log and options are guaranteed non-null by the constructor, so Train and
        /// CreatePackage dereference them without further checks.
        /// </summary>
        private readonly SuperLog _log;
        private readonly ActivityPredictionOptions _options;
        /// <summary>
        /// Both callbacks are optional and are always invoked with ?. so that null means no
        /// reporting. They are also handed unchanged to AutoMLTrainer, so progress from the
        /// configuration search reaches the same caller.
        /// </summary>
        private readonly Action<string> _onProgress;
        private readonly Action<int, int> _onConfigProgress;

        /// <summary>
        /// Creates a new activity prediction trainer.
        /// </summary>
        /// <param name="log">The super log to train on.</param>
        /// <param name="options">Training options.</param>
        /// <param name="onProgress">Optional callback for progress updates.</param>
        /// <param name="onConfigProgress">Optional callback for configuration progress (completed, total).</param>
        public ActivityPredictionTrainer(
            SuperLog log,
            ActivityPredictionOptions options,
            Action<string> onProgress = null,
            Action<int, int> onConfigProgress = null)
        {
            // Null arguments are rejected here, at construction, rather than when Train is first
            // called.
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _onProgress = onProgress;
            _onConfigProgress = onConfigProgress;
        }

        /// <summary>
        /// Trains models and packages results.
        /// </summary>
        public ActivityPredictionResult Train()
        {
            // The result is filled step by step. Notes is assigned once at the end on every path
            // except the invalid-configuration early return.
            var result = new ActivityPredictionResult();
            var notesBuilder = new StringBuilder();

            // Add header
            notesBuilder.AppendLine($"Target Activity: {_options.TargetActivity}");
            // The preset is echoed exactly as the caller gave it, even when ToAutoMLConfig falls
            // back to the default for an unknown name.
            notesBuilder.AppendLine($"Config Preset: {_options.ConfigPreset}");
            if (!string.IsNullOrEmpty(_options.DatasetName))
            {
                notesBuilder.AppendLine($"Dataset: {_options.DatasetName}");
            }
            // This header runs before the try block, so an exception while reading the case count
            // reaches the caller rather than becoming a failed result. N0 adds the current
            // culture's group separators, for example 12345 printed as "12,345".
            notesBuilder.AppendLine($"Cases: {_log.CaseView.Rows.Count:N0}");
            notesBuilder.AppendLine();

            // Everything from config creation through packaging is guarded. Any exception turns
            // into Success false with a "Fatal error:" message, and the notes gathered so far are
            // kept.
            try
            {
                // Get effective configuration
                var config = _options.ToAutoMLConfig();

                // Validate configuration
                var errors = config.Validate();
                // Validate yields a collection of error strings, and any entry aborts before
                // training. For example, errors "A" and "B" produce "Invalid configuration: A, B".
                if (errors.Count > 0)
                {
                    return ActivityPredictionResult.Fail("Invalid configuration: " + string.Join(", ", errors));
                }

                // Train with AutoML
                _onProgress?.Invoke("Starting AutoML training...");
                notesBuilder.AppendLine("Starting AutoML training...");

                // A new AutoMLTrainer is built for each call to Train, and the call blocks until
                // its search finishes.
                var trainer = new AutoMLTrainer(_log, config, _onProgress, _onConfigProgress);
                var trainingResult = trainer.Train();

                // The raw training result is attached before success is checked, so callers can
                // inspect it on both the success and failure paths.
                result.TrainingResult = trainingResult;

                if (trainingResult.Success)
                {
                    notesBuilder.AppendLine();
                    notesBuilder.AppendLine("=== Training Succeeded ===");
                    notesBuilder.AppendLine($"Best Algorithm: {trainingResult.BestAlgorithmName}");
                    // P1 multiplies by 100 and keeps one decimal in the current culture, so an F1
                    // of 0.8234 is shown as about "82.3 %". AUC is printed as a plain F3 fraction
                    // instead.
                    notesBuilder.AppendLine($"F1 Score: {trainingResult.ClassificationF1:P1}");
                    notesBuilder.AppendLine($"Accuracy: {trainingResult.ClassificationAccuracy:P1}");
                    notesBuilder.AppendLine($"Precision: {trainingResult.ClassificationPrecision:P1}");
                    notesBuilder.AppendLine($"Recall: {trainingResult.ClassificationRecall:P1}");
                    notesBuilder.AppendLine($"AUC: {trainingResult.ClassificationAUC:F3}");
                    notesBuilder.AppendLine();
                    // FormatDuration treats RegressionMAE as a number of seconds.
                    notesBuilder.AppendLine($"Regression MAE: {FormatDuration(trainingResult.RegressionMAE)}");
                    notesBuilder.AppendLine($"Configurations Tested: {trainingResult.TotalConfigurationsTested}");
                    notesBuilder.AppendLine($"Training Duration: {trainingResult.TotalTrainingTime.TotalMinutes:F1} minutes");

                    // Create the package
                    _onProgress?.Invoke("Creating output package...");
                    // Packaging runs before Success is set. If it throws, the catch below leaves
                    // Success false even though TrainingResult already reports success.
                    CreatePackage(result, trainingResult);

                    notesBuilder.AppendLine();
                    // Integer division by 1024 truncates, so a 5000-byte package prints "4 KB" and
                    // anything under 1024 bytes prints "0 KB".
                    notesBuilder.AppendLine($"Package size: {result.PackageBytes.Length / 1024:N0} KB");

                    result.Success = true;
                }
                else
                {
                    notesBuilder.AppendLine();
                    notesBuilder.AppendLine("=== Training Failed ===");
                    notesBuilder.AppendLine($"Error: {trainingResult.ErrorMessage}");

                    // Warnings are written to the notes only on the failure path; a successful run
                    // does not list them.
                    if (trainingResult.Warnings.Count > 0)
                    {
                        notesBuilder.AppendLine();
                        notesBuilder.AppendLine("Warnings:");
                        foreach (var warning in trainingResult.Warnings)
                        {
                            notesBuilder.AppendLine($"  - {warning}");
                        }
                    }

                    result.Success = false;
                    // The trainer's own error text is passed through without a prefix, unlike the
                    // "Fatal error:" and "Invalid configuration:" messages.
                    result.ErrorMessage = trainingResult.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are converted to a failed result instead of being rethrown. Only the
                // message text is kept, not the stack trace.
                result.Success = false;
                result.ErrorMessage = $"Fatal error: {ex.Message}";
                notesBuilder.AppendLine();
                notesBuilder.AppendLine("=== Fatal Error ===");
                notesBuilder.AppendLine(ex.Message);
            }

            // This runs after both the try and catch paths, so success, training failure and
            // exceptions all return their accumulated notes.
            result.Notes = notesBuilder.ToString();
            return result;
        }

        /// <summary>
        /// Creates the output package (ZIP file with models + metadata).
        /// </summary>
        private void CreatePackage(ActivityPredictionResult result, AutoMLTrainingResult trainingResult)
        {
            // Create a temporary directory
            var tempDir = Path.Combine(Path.GetTempPath(), $"ActivityPrediction_{Guid.NewGuid():N}");

            // The outer finally removes the working folder even when a write or the zip step
            // throws. The exception itself still propagates to Train's catch.
            try
            {
                // The layout built here becomes the archive's structure: Report.html and
                // Summary.json at the root, classifier.bin and regressor.bin under Models, and
                // TrainingInfo.json under Metadata.
                Directory.CreateDirectory(tempDir);

                var modelsDir = Path.Combine(tempDir, "Models");
                var metadataDir = Path.Combine(tempDir, "Metadata");
                Directory.CreateDirectory(modelsDir);
                Directory.CreateDirectory(metadataDir);

                // 1. Add Report.html
                if (!string.IsNullOrEmpty(trainingResult.ReportHtml))
                {
                    // The report is written to disk and copied onto the result only when it is
                    // non-empty; otherwise result.ReportHtml stays null.
                    var reportPath = Path.Combine(tempDir, "Report.html");
                    File.WriteAllText(reportPath, trainingResult.ReportHtml);
                    result.ReportHtml = trainingResult.ReportHtml;
                }

                // 2. Create Summary.json
                var summary = new ActivityPredictionSummary
                {
                    TargetActivity = trainingResult.TargetActivity,
                    BestAlgorithm = trainingResult.BestAlgorithmName,
                    ClassificationF1 = trainingResult.ClassificationF1,
                    ClassificationAccuracy = trainingResult.ClassificationAccuracy,
                    ClassificationPrecision = trainingResult.ClassificationPrecision,
                    ClassificationRecall = trainingResult.ClassificationRecall,
                    ClassificationAUC = trainingResult.ClassificationAUC,
                    RegressionMAE = trainingResult.RegressionMAE,
                    RegressionRMSE = trainingResult.RegressionRMSE,
                    RegressionRSquared = trainingResult.RegressionRSquared,
                    TrainingDurationSeconds = trainingResult.TotalTrainingTime.TotalSeconds,
                    TotalConfigurationsTested = trainingResult.TotalConfigurationsTested,
                    TrainingDate = trainingResult.TrainingTimestamp,
                    ReliabilityLevel = GetReliabilityLevel(trainingResult.ClassificationF1)
                };

                // The same indented JSON string goes into the file and onto result.SummaryJson, so
                // both copies always match. The summary's ReliabilityLevel is derived from F1 by
                // GetReliabilityLevel.
                var summaryJson = JsonSerializer.Serialize(summary, new JsonSerializerOptions { WriteIndented = true });
                var summaryPath = Path.Combine(tempDir, "Summary.json");
                File.WriteAllText(summaryPath, summaryJson);
                result.SummaryJson = summaryJson;

                // 3. Add model files
                if (trainingResult.ClassifierModelBytes.Length > 0)
                {
                    // Each model is written and copied only when its byte array is non-empty. A
                    // missing model leaves the matching result array empty and its file absent
                    // from the package.
                    var classifierPath = Path.Combine(modelsDir, "classifier.bin");
                    File.WriteAllBytes(classifierPath, trainingResult.ClassifierModelBytes);
                    result.ClassifierModelBytes = trainingResult.ClassifierModelBytes;
                }

                if (trainingResult.RegressorModelBytes.Length > 0)
                {
                    var regressorPath = Path.Combine(modelsDir, "regressor.bin");
                    File.WriteAllBytes(regressorPath, trainingResult.RegressorModelBytes);
                    result.RegressorModelBytes = trainingResult.RegressorModelBytes;
                }

                // 4. Create TrainingInfo.json
                var trainingInfo = new ActivityPredictionTrainingInfo
                {
                    DatasetId = _options.DatasetId ?? Guid.Empty,
                    DatasetName = _options.DatasetName ?? "Unknown",
                    TargetActivity = _options.TargetActivity,
                    ConfigPreset = _options.ConfigPreset,
                    EnableFastForest = _options.EnableFastForest,
                    EnableLightGbm = _options.EnableLightGbm,
                    EnableFastTree = _options.EnableFastTree,
                    EnableLinear = _options.EnableLinear,
                    TotalCases = trainingResult.TotalCases,
                    PositiveCases = trainingResult.PositiveCasesUsed,
                    NegativeCases = trainingResult.NegativeCasesUsed,
                    TotalPrefixSamples = trainingResult.TotalPrefixSamples,
                    NumericFeatures = trainingResult.NumericFeaturesUsed,
                    CategoricalFeatures = trainingResult.CategoricalFeaturesUsed,
                    ActivityList = trainingResult.ActivityList,
                    BestConfiguration = trainingResult.BestConfiguration?.ToString(),
                    BestInSampleMonths = trainingResult.BestInSampleMonths,
                    BestOutOfSampleMonths = trainingResult.BestOutOfSampleMonths,
                    TrainingTimestamp = trainingResult.TrainingTimestamp,
                    ActionId = _options.ActionId ?? Guid.Empty,
                    ExecutionId = _options.ExecutionId ?? Guid.Empty
                };

                // TrainingInfo records the caller's raw options, not the effective config. Absent
                // IDs are written as Guid.Empty and a missing dataset name as "Unknown", and
                // algorithm flags stay null where the preset decided, so this file does not show
                // which algorithms actually ran.
                var trainingInfoJson = JsonSerializer.Serialize(trainingInfo, new JsonSerializerOptions { WriteIndented = true });
                var trainingInfoPath = Path.Combine(metadataDir, "TrainingInfo.json");
                File.WriteAllText(trainingInfoPath, trainingInfoJson);
                result.TrainingInfoJson = trainingInfoJson;

                // 5. Create the ZIP package
                var zipPath = Path.Combine(Path.GetTempPath(), $"ActivityPrediction_{Guid.NewGuid():N}.zip");

                // The archive path sits directly under the temp path with its own GUID, outside
                // tempDir, so the archive is not inside the directory being zipped. This inner
                // finally deletes the archive whether or not reading it back succeeds.
                try
                {
                    // The two-argument overload leaves out the base folder name, so entries are
                    // relative paths such as "Models/classifier.bin".
                    ZipFile.CreateFromDirectory(tempDir, zipPath);
                    // The whole archive is read into memory; the file on disk is only a temporary
                    // step.
                    result.PackageBytes = File.ReadAllBytes(zipPath);
                }
                finally
                {
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                }
            }
            finally
            {
                // Clean up temporary directory
                if (Directory.Exists(tempDir))
                {
                    try
                    {
                        // A recursive delete removes the models and metadata subfolders too.
                        // Failures are swallowed so that cleanup cannot replace a successful
                        // result or hide the original exception.
                        Directory.Delete(tempDir, recursive: true);
                    }
                    catch
                    {
                        // Ignore cleanup errors
                    }
                }
            }
        }

        /// <summary>
        /// Gets a reliability level description based on F1 score.
        /// </summary>
        private static string GetReliabilityLevel(double f1Score)
        {
            // Patterns are checked top to bottom and the first match wins. For example, 0.75 gives
            // "Good", 0.7499 gives "Moderate" and 0.39 gives "Poor". NaN matches no relational
            // pattern, so it also gives "Poor".
            return f1Score switch
            {
                >= 0.90 => "Excellent",
                >= 0.75 => "Good",
                >= 0.60 => "Moderate",
                >= 0.40 => "Limited",
                _ => "Poor"
            };
        }

        /// <summary>
        /// Formats a duration in seconds to a human-readable string.
        /// </summary>
        private static string FormatDuration(double seconds)
        {
            // Thresholds go from days to hours to minutes. 90000 s gives "1.0 days" and 5400 s
            // gives "1.5 hours". 3599 s stays below one hour, so F0 rounds 59.98 up and it prints
            // "60 minutes".
            var timeSpan = TimeSpan.FromSeconds(seconds);
            if (timeSpan.TotalDays >= 1)
                return $"{timeSpan.TotalDays:F1} days";
            if (timeSpan.TotalHours >= 1)
                return $"{timeSpan.TotalHours:F1} hours";
            return $"{timeSpan.TotalMinutes:F0} minutes";
        }
    }

    /// <summary>
    /// Summary of activity prediction training results.
    /// </summary>
    public class ActivityPredictionSummary
    {
        /// <summary>
        /// The summary is serialized with default System.Text.Json options, so the JSON keys keep
        /// these PascalCase names. Renaming a property changes the Summary.json format.
        /// </summary>
        public string TargetActivity { get; set; } = string.Empty;
        public string BestAlgorithm { get; set; } = string.Empty;
        public double ClassificationF1 { get; set; }
        public double ClassificationAccuracy { get; set; }
        public double ClassificationPrecision { get; set; }
        public double ClassificationRecall { get; set; }
        public double ClassificationAUC { get; set; }
        public double RegressionMAE { get; set; }
        public double RegressionRMSE { get; set; }
        public double RegressionRSquared { get; set; }
        public double TrainingDurationSeconds { get; set; }
        public int TotalConfigurationsTested { get; set; }
        public DateTime TrainingDate { get; set; }
        public string ReliabilityLevel { get; set; } = string.Empty;
    }

    /// <summary>
    /// Training metadata for activity prediction models.
    /// </summary>
    public class ActivityPredictionTrainingInfo
    {
        /// <summary>
        /// Guid fields hold Guid.Empty when the options carried no ID. BestConfiguration is the
        /// ToString of the trainer's best configuration, or null when there is none. Property names
        /// are serialized as declared into Metadata/TrainingInfo.json.
        /// </summary>
        public Guid DatasetId { get; set; }
        public string DatasetName { get; set; } = string.Empty;
        public string TargetActivity { get; set; } = string.Empty;
        public string ConfigPreset { get; set; } = string.Empty;
        public bool? EnableFastForest { get; set; }
        public bool? EnableLightGbm { get; set; }
        public bool? EnableFastTree { get; set; }
        public bool? EnableLinear { get; set; }
        public int TotalCases { get; set; }
        public int PositiveCases { get; set; }
        public int NegativeCases { get; set; }
        public int TotalPrefixSamples { get; set; }
        public List<string> NumericFeatures { get; set; } = new();
        public List<string> CategoricalFeatures { get; set; } = new();
        public List<string> ActivityList { get; set; } = new();
        public string BestConfiguration { get; set; }
        public int BestInSampleMonths { get; set; }
        public int BestOutOfSampleMonths { get; set; }
        public DateTime TrainingTimestamp { get; set; }
        public Guid ActionId { get; set; }
        public Guid ExecutionId { get; set; }
    }
}
