/*
 * Trains an ML.NET FastForest regression model that predicts a case's remaining time in seconds
 * from a prefix of its events. It picks the window sizes and forest size by walk-forward
 * validation over the SuperLog's cases. Train first scans the log for its date range, activity
 * vocabulary and categorical value lists. Then, for each in-sample/out-of-sample month pair, it
 * splits cases at a cutoff into closed training cases and open validation cases, and calls
 * TrainAndEvaluate for every tree/leaf combination. TrainAndEvaluate and TrainFinalModel build
 * rows through GeneratePrefixTrainingData or GenerateValidationData, which share
 * ExtractPrefixFeatures, and use the same schema and feature columns, so array lengths and
 * declared vector sizes agree. The tree and leaf counts with the highest validation R-squared are
 * reused to retrain on every completed case, and those serialized bytes become the result model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Walk-forward trainer for event-based prefix regression model.
    /// Expands training data from completed cases into prefix rows using dynamic
    /// feature vectors (activity one-hot + time since first occurrence).
    /// </summary>
    public class WalkForwardTrainer
    {
        /// <summary>
        /// Source of cases and events; also used for column checks through CaseTable and for the
        /// case rows in CaseView.
        /// </summary>
        private readonly SuperLog _log;
        /// <summary>
        /// Supplies the candidate month windows, tree and leaf counts, and the minimum case and
        /// prefix-row counts that gate each configuration.
        /// </summary>
        private readonly WalkForwardConfig _config;
        private readonly Action<string> _onProgress;
        /// <summary>
        /// Receives (configurations handled so far, total configurations) once per combination,
        /// skipped ones included, so the first number reaches the second when Train finishes
        /// without an exception.
        /// </summary>
        private readonly Action<int, int> _onConfigProgress;
        /// <summary>
        /// Attribute-based completion only applies when both this and _completedIndicatorValue are
        /// non-empty; otherwise IsCompletedCase falls back to event count and duration.
        /// </summary>
        private readonly string _completedIndicatorAttribute;
        private readonly string _completedIndicatorValue;
        /// <summary>
        /// Case attribute names read as numbers; names absent from the case table are dropped
        /// wherever features, schema or columns are built.
        /// </summary>
        private readonly List<string> _numericCaseAttributes;
        /// <summary>
        /// Case attribute names one-hot encoded, using value lists built from every case row in the
        /// log.
        /// </summary>
        private readonly List<string> _categoricalCaseAttributes;

        public WalkForwardTrainer(SuperLog log, WalkForwardConfig config,
            string completedIndicatorAttribute = null, string completedIndicatorValue = null,
            List<string> numericCaseAttributes = null, List<string> categoricalCaseAttributes = null,
            Action<string> onProgress = null, Action<int, int> onConfigProgress = null)
        {
            _log = log;
            _config = config;
            _completedIndicatorAttribute = completedIndicatorAttribute;
            _completedIndicatorValue = completedIndicatorValue;
            // Null lists become empty so later LINQ calls and loops over them need no null checks.
            _numericCaseAttributes = numericCaseAttributes ?? new List<string>();
            _categoricalCaseAttributes = categoricalCaseAttributes ?? new List<string>();
            _onProgress = onProgress;
            _onConfigProgress = onConfigProgress;
        }

        /// <summary>
        /// Runs the whole search and does not let exceptions escape: any exception is logged and
        /// turned into ErrorMessage. Success is set true only on the final path after a model
        /// exists, so the early returns for an empty log or for no trainable configuration leave it
        /// unset.
        /// </summary>
        public WalkForwardResult Train()
        {
            var result = new WalkForwardResult();

            try
            {
                ReportProgress("Analyzing event log...");

                // Step 1: Determine date range
                DateTime? earliestDate = null;
                DateTime? latestDate = null;

                // The date range spans every event of every case, not just completed ones, so open
                // cases also widen the span that windows are checked against.
                foreach (var caseRow in _log.CaseView.Rows)
                {
                    foreach (var eventRow in caseRow.Events)
                    {
                        var eventTime = eventRow.TimeRaw;
                        if (earliestDate == null || eventTime < earliestDate.Value)
                            earliestDate = eventTime;
                        if (latestDate == null || eventTime > latestDate.Value)
                            latestDate = eventTime;
                    }
                }

                // Both stay null together, and only when no case has any event.
                if (earliestDate == null || latestDate == null)
                {
                    result.ErrorMessage = "No events found in the log.";
                    return result;
                }

                // Months are approximated as 30 days. A span of 365 days gives about 12.17, so a
                // 9/3 window fits and a 10/3 window is skipped.
                var logDurationMonths = (latestDate.Value - earliestDate.Value).TotalDays / 30.0;
                ReportProgress($"Date range: {earliestDate.Value:yyyy-MM-dd} to {latestDate.Value:yyyy-MM-dd} ({logDurationMonths:F0} months)");

                // Step 2: Build activity vocabulary
                var activitySet = new HashSet<string>();
                foreach (var caseRow in _log.CaseView.Rows)
                {
                    foreach (var evt in caseRow.Events)
                    {
                        // Null activities share the name Unknown here and in
                        // ExtractPrefixFeatures, so both agree on vocabulary positions.
                        var activity = evt.Activity ?? "Unknown";
                        activitySet.Add(activity);
                    }
                }
                // Sorting fixes each activity's position in the one-hot and first-seen vectors.
                // The same list is passed to every row extraction and returned as ActivityList, so
                // callers can rebuild vectors in that order.
                var activityList = activitySet.OrderBy(a => a).ToList();

                // Step 3: Build categorical value mappings
                var categoricalValueMappings = BuildCategoricalValueMappings(_log.CaseView.Rows);

                // Compute categorical feature size (one-hot total across all attributes)
                int categoricalFeatureSize = categoricalValueMappings.Values.Sum(v => v.Count);

                // Count total events
                int totalEvents = 0;
                foreach (var caseRow in _log.CaseView.Rows)
                    totalEvents += caseRow.Events.Length;

                result.EarliestDate = earliestDate;
                result.LatestDate = latestDate;
                result.TotalCases = _log.CaseView.Rows.Count;
                // TotalActivities receives the event count summed over cases, not the number of
                // distinct activities.
                result.TotalActivities = totalEvents;

                // Step 4: Walk-forward validation loop
                double bestRSquared = double.MinValue;
                byte[] bestModelBytes = null;
                double bestMAE = 0;
                double bestRMSE = 0;
                int bestInSample = 0;
                int bestOutOfSample = 0;
                int bestTrees = 0;
                int bestLeaves = 0;
                int bestOpenTested = 0;

                // Full grid size. On every path below, whether skipped or trained, configsTested
                // is incremented once per tree/leaf pair, so it can reach this total.
                int totalConfigs = _config.InSampleMonths.Length *
                                   _config.OutOfSampleMonths.Length *
                                   _config.NumberOfTrees.Length *
                                   _config.NumberOfLeaves.Length;
                int configsTested = 0;

                foreach (int inSampleMonths in _config.InSampleMonths)
                {
                    foreach (int outOfSampleMonths in _config.OutOfSampleMonths)
                    {
                        // Check if window fits in data
                        if (inSampleMonths + outOfSampleMonths > logDurationMonths)
                        {
                            // A window whose months sum past the log span cannot fill both parts,
                            // so every tree/leaf pair for it is recorded as skipped without
                            // splitting cases.
                            Log.Debug($"WalkForwardTrainer: Skipping {inSampleMonths}/{outOfSampleMonths} - exceeds data range ({logDurationMonths:F0} months)");
                            string windowReason = $"Window exceeds data range ({logDurationMonths:F0} months)";
                            foreach (int trees in _config.NumberOfTrees)
                            {
                                foreach (int leaves in _config.NumberOfLeaves)
                                {
                                    configsTested++;
                                    result.AllResults.Add(new ConfigurationTestResult
                                    {
                                        InSampleMonths = inSampleMonths,
                                        OutOfSampleMonths = outOfSampleMonths,
                                        NumberOfTrees = trees,
                                        NumberOfLeaves = leaves,
                                        Skipped = true,
                                        SkipReason = windowReason
                                    });
                                    _onConfigProgress?.Invoke(configsTested, totalConfigs);
                                }
                            }
                            continue;
                        }

                        // Split data: tCutoff = logEndDate - outOfSampleMonths
                        var tCutoff = latestDate.Value.AddMonths(-outOfSampleMonths);

                        // Split cases (by case end time for completed, by case start for filtering open)
                        var closedCases = new List<SuperCaseRow>();
                        var openCases = new List<SuperCaseRow>();

                        // AddMonths above uses calendar months, unlike the 30-day estimate. With
                        // outOfSampleMonths 3, tCutoff lies three calendar months before the last
                        // event in the log, and the in-sample window reaches inSampleMonths
                        // further back from there.
                        foreach (var caseRow in _log.CaseView.Rows)
                        {
                            var events = caseRow.Events;
                            if (events.Length == 0) continue;

                            var caseStart = caseRow.CalcCaseStartTime();
                            var caseEnd = events[events.Length - 1].TimeRaw;

                            // Closed cases: by attribute value when configured, otherwise by event count
                            bool isClosed = IsCompletedCase(caseRow);
                            // A closed case must be completed, end at or before tCutoff, and start
                            // no earlier than tCutoff minus inSampleMonths. A case that starts at
                            // or before tCutoff and ends after it is open whether or not it is
                            // completed, because its later events give the true remaining time at
                            // tCutoff. A completed case that started before the in-sample window,
                            // or any case lying entirely after tCutoff, goes into neither list.
                            if (isClosed && caseEnd <= tCutoff &&
                                caseStart >= tCutoff.AddMonths(-inSampleMonths))
                            {
                                closedCases.Add(caseRow);
                            }
                            else if (caseStart <= tCutoff && caseEnd > tCutoff)
                            {
                                openCases.Add(caseRow);
                            }
                            // Cases outside both windows are skipped
                        }

                        // Check minimum samples
                        if (closedCases.Count < _config.MinCompletedCases)
                        {
                            // MinCompletedCases is checked once per window, before any training,
                            // so every tree/leaf pair of the window gets this same skip reason.
                            Log.Debug($"WalkForwardTrainer: Skipping {inSampleMonths}/{outOfSampleMonths} - only {closedCases.Count} closed cases (need {_config.MinCompletedCases})");
                            string skipReason = $"Only {closedCases.Count} closed cases (need {_config.MinCompletedCases})";
                            foreach (int trees in _config.NumberOfTrees)
                            {
                                foreach (int leaves in _config.NumberOfLeaves)
                                {
                                    configsTested++;
                                    result.AllResults.Add(new ConfigurationTestResult
                                    {
                                        InSampleMonths = inSampleMonths,
                                        OutOfSampleMonths = outOfSampleMonths,
                                        NumberOfTrees = trees,
                                        NumberOfLeaves = leaves,
                                        ClosedCasesUsed = closedCases.Count,
                                        TCutoff = tCutoff,
                                        Skipped = true,
                                        SkipReason = skipReason
                                    });
                                    _onConfigProgress?.Invoke(configsTested, totalConfigs);
                                }
                            }
                            continue;
                        }

                        // Without open cases there is nothing to score R-squared on, so the window
                        // is skipped even when it has enough closed cases.
                        if (openCases.Count == 0)
                        {
                            Log.Debug($"WalkForwardTrainer: Skipping {inSampleMonths}/{outOfSampleMonths} - no open cases for validation");
                            string openReason = "No open cases for validation";
                            foreach (int trees in _config.NumberOfTrees)
                            {
                                foreach (int leaves in _config.NumberOfLeaves)
                                {
                                    configsTested++;
                                    result.AllResults.Add(new ConfigurationTestResult
                                    {
                                        InSampleMonths = inSampleMonths,
                                        OutOfSampleMonths = outOfSampleMonths,
                                        NumberOfTrees = trees,
                                        NumberOfLeaves = leaves,
                                        ClosedCasesUsed = closedCases.Count,
                                        TCutoff = tCutoff,
                                        Skipped = true,
                                        SkipReason = openReason
                                    });
                                    _onConfigProgress?.Invoke(configsTested, totalConfigs);
                                }
                            }
                            continue;
                        }

                        // Hyperparameter loop
                        foreach (int trees in _config.NumberOfTrees)
                        {
                            foreach (int leaves in _config.NumberOfLeaves)
                            {
                                configsTested++;
                                ReportProgress($"Testing configuration {configsTested}/{totalConfigs}: {inSampleMonths}-month in-sample / {outOfSampleMonths}-month out-of-sample, {trees} trees / {leaves} leaves...");

                                // Prefix rows are regenerated on each call, so every tree/leaf
                                // pair of a window rebuilds identical training and validation
                                // rows.
                                var configResult = TrainAndEvaluate(
                                    closedCases, openCases, tCutoff, activityList, categoricalValueMappings, categoricalFeatureSize, trees, leaves);

                                var testResult = new ConfigurationTestResult
                                {
                                    InSampleMonths = inSampleMonths,
                                    OutOfSampleMonths = outOfSampleMonths,
                                    NumberOfTrees = trees,
                                    NumberOfLeaves = leaves,
                                    ClosedCasesUsed = closedCases.Count,
                                    OpenCasesTested = openCases.Count,
                                    TCutoff = tCutoff
                                };

                                // A null result covers too few prefix rows, no validation rows, or
                                // an exception caught inside TrainAndEvaluate.
                                if (configResult == null)
                                {
                                    testResult.Skipped = true;
                                    testResult.SkipReason = "Training failed (insufficient samples or error)";
                                }
                                else
                                {
                                    testResult.RSquared = configResult.Value.rSquared;
                                    testResult.MAE = configResult.Value.mae;
                                    testResult.RMSE = configResult.Value.rmse;
                                    testResult.TrainingSamples = configResult.Value.trainingSamples;

                                    Log.Debug($"WalkForwardTrainer: Config {inSampleMonths}/{outOfSampleMonths}/{trees}/{leaves} -> R2={configResult.Value.rSquared:F4}, MAE={configResult.Value.mae:F1}s");

                                    // Selection uses validation R-squared alone; MAE and RMSE are
                                    // carried along with the winner, not compared. Because
                                    // bestRSquared starts at double.MinValue, the first
                                    // configuration that trains becomes best even with a negative
                                    // R-squared. Later ones replace it only when strictly greater,
                                    // so ties keep the earlier one.
                                    if (configResult.Value.rSquared > bestRSquared)
                                    {
                                        bestRSquared = configResult.Value.rSquared;
                                        bestMAE = configResult.Value.mae;
                                        bestRMSE = configResult.Value.rmse;
                                        bestModelBytes = configResult.Value.modelBytes;
                                        bestInSample = inSampleMonths;
                                        bestOutOfSample = outOfSampleMonths;
                                        bestTrees = trees;
                                        bestLeaves = leaves;
                                        bestOpenTested = openCases.Count;
                                    }
                                }

                                result.AllResults.Add(testResult);
                                _onConfigProgress?.Invoke(configsTested, totalConfigs);
                            }
                        }
                    }
                }

                // Mark the winner in AllResults
                foreach (var configResult in result.AllResults)
                {
                    // Marks the first non-skipped entry whose four settings match the best ones.
                    // The break keeps at most one winner even if the configured arrays repeat a
                    // value.
                    if (!configResult.Skipped &&
                        configResult.InSampleMonths == bestInSample &&
                        configResult.OutOfSampleMonths == bestOutOfSample &&
                        configResult.NumberOfTrees == bestTrees &&
                        configResult.NumberOfLeaves == bestLeaves)
                    {
                        configResult.IsWinner = true;
                        break;
                    }
                }

                // Stays null when every configuration was skipped or failed, because it is only
                // assigned together with a new best R-squared.
                if (bestModelBytes == null)
                {
                    result.ErrorMessage = "No valid model could be trained. Check that the dataset has enough completed and open cases.";
                    return result;
                }

                ReportProgress($"Best configuration: {bestInSample}-month / {bestOutOfSample}-month, {bestTrees} trees / {bestLeaves} leaves (R2={bestRSquared:F4})");

                // Step 5: Retrain final model on ALL completed cases
                ReportProgress("Retraining final model on all completed cases...");

                // Unlike the windowed split, the final training set takes every completed case
                // with events, whatever its dates.
                var allCompletedCases = new List<SuperCaseRow>();
                foreach (var caseRow in _log.CaseView.Rows)
                {
                    var events = caseRow.Events;
                    if (events.Length == 0) continue;
                    if (IsCompletedCase(caseRow))
                        allCompletedCases.Add(caseRow);
                }

                // Only the winning tree and leaf counts carry over; the winning window months have
                // no effect on the final model.
                var finalModelBytes = TrainFinalModel(
                    allCompletedCases, activityList, categoricalValueMappings, categoricalFeatureSize, bestTrees, bestLeaves);

                // TrainFinalModel returns null when it produces no rows or fails, and then the
                // model trained in the winning window is used. The metrics below still describe
                // that window's validation, not the final model.
                result.ModelBytes = finalModelBytes ?? bestModelBytes; // fallback to best config model
                // R-squared can be negative when predictions do worse than the mean, so the
                // reported value is clamped into 0..1, while the progress line above shows the raw
                // value.
                result.BestRSquared = Math.Max(0.0, Math.Min(1.0, bestRSquared));
                result.BestMAE = bestMAE;
                result.BestRMSE = bestRMSE;
                result.BestInSampleMonths = bestInSample;
                result.BestOutOfSampleMonths = bestOutOfSample;
                result.BestNumberOfTrees = bestTrees;
                result.BestNumberOfLeaves = bestLeaves;
                result.CompletedCasesUsed = allCompletedCases.Count;
                result.OpenCasesTested = bestOpenTested;
                result.ActivityList = activityList;
                result.TrainingTimestamp = DateTime.UtcNow;
                result.ConfigurationsTested = configsTested;
                // New lists copy the configured names, including numeric names that have no column
                // in the case table.
                result.NumericFeaturesUsed = new List<string>(_numericCaseAttributes);
                result.CategoricalFeaturesUsed = new List<string>(_categoricalCaseAttributes);
                result.Success = true;

                // MAE is in seconds and is shown here as days.hours:minutes.
                ReportProgress($"Training complete. R-squared: {result.BestRSquared:F4}, MAE: {TimeSpan.FromSeconds(result.BestMAE):d\\.hh\\:mm}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "WalkForwardTrainer: Training failed");
                result.ErrorMessage = "Training failed: " + ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Trains a model on closed-case prefix data and evaluates against open-case prefix data at tCutoff.
        /// </summary>
        private (double rSquared, double mae, double rmse, int trainingSamples, byte[] modelBytes)?
            TrainAndEvaluate(List<SuperCaseRow> closedCases, List<SuperCaseRow> openCases, DateTime tCutoff,
                            List<string> activityList, Dictionary<string, List<string>> categoricalValueMappings,
                            int categoricalFeatureSize,
                            int numTrees, int numLeaves)
        {
            // Returns null instead of throwing so Train can record the configuration as skipped
            // and continue the grid.
            try
            {
                // Generate all prefixes from closed cases (training data)
                var trainingRows = GeneratePrefixTrainingData(closedCases, activityList, categoricalValueMappings, categoricalFeatureSize);

                // MinTrainingSamples counts prefix rows, not cases; a closed case with N events
                // contributes at most N-1 rows.
                if (trainingRows.Count < _config.MinTrainingSamples)
                    return null;

                // Train on closed-case prefixes
                var mlContext = new MLContext(seed: 42);
                var validNumericAttrs = _numericCaseAttributes
                    .Where(a => _log.CaseTable.HasColumn(a)).ToList();
                // Vector columns in PrefixTrainingRow need explicit sizes. These must equal the
                // array lengths ExtractPrefixFeatures creates, or loading the rows fails.
                var schemaDefinition = CreateSchemaDefinition(activityList, categoricalFeatureSize, validNumericAttrs);
                var trainingData = mlContext.Data.LoadFromEnumerable(trainingRows, schemaDefinition);

                // The numeric and categorical vectors are only concatenated when they carry real
                // attributes, so their one-element placeholders stay out of Features.
                var featureColumns = BuildFeatureColumns();
                // Concatenate flattens the scalar and vector columns into one Features vector.
                // FastForest then predicts RemainingTimeSeconds, requiring at least 10 rows per
                // leaf.
                var pipeline = mlContext.Transforms.Concatenate("Features", featureColumns.ToArray())
                    .Append(mlContext.Regression.Trainers.FastForest(
                        labelColumnName: "RemainingTimeSeconds",
                        featureColumnName: "Features",
                        numberOfTrees: numTrees,
                        numberOfLeaves: numLeaves,
                        minimumExampleCountPerLeaf: 10));

                // The context is seeded with 42, so FastForest's random sampling repeats across
                // runs given the same rows and settings.
                var model = pipeline.Fit(trainingData);

                // Generate validation prefixes from open cases at tCutoff
                var validationRows = GenerateValidationData(openCases, tCutoff, activityList, categoricalValueMappings, categoricalFeatureSize);

                // Validation rows reuse the same vocabulary and categorical mappings, so vector
                // positions line up with training. An empty validation set ends the attempt as
                // null.
                if (validationRows.Count == 0)
                    return null;

                // Evaluate against open-case prefixes at tCutoff
                var validationData = mlContext.Data.LoadFromEnumerable(validationRows, schemaDefinition);
                // Validation rows are loaded with the training schema, so vector sizes match what
                // the fitted pipeline expects.
                var predictions = model.Transform(validationData);
                // Compares each open case's prediction at tCutoff with its known remaining time,
                // so MAE and RMSE are in seconds.
                var metrics = mlContext.Regression.Evaluate(predictions, "RemainingTimeSeconds");

                // Serialize model
                byte[] modelBytes;
                using (var memStream = new MemoryStream())
                {
                    // Saving with the training schema records the input columns and vector sizes
                    // that the loaded model expects.
                    mlContext.Model.Save(model, trainingData.Schema, memStream);
                    modelBytes = memStream.ToArray();
                }

                return (metrics.RSquared, metrics.MeanAbsoluteError, metrics.RootMeanSquaredError, trainingRows.Count, modelBytes);
            }
            catch (Exception ex)
            {
                Log.Warning("WalkForwardTrainer: TrainAndEvaluate failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Trains the final model on all completed cases.
        /// </summary>
        private byte[] TrainFinalModel(List<SuperCaseRow> allCompletedCases,
                                       List<string> activityList, Dictionary<string, List<string>> categoricalValueMappings,
                                       int categoricalFeatureSize,
                                       int numTrees, int numLeaves)
        {
            // Uses the same pipeline, seed and leaf minimum as TrainAndEvaluate, with no
            // validation step, and checks only for zero rows rather than MinTrainingSamples.
            try
            {
                var trainingRows = GeneratePrefixTrainingData(allCompletedCases, activityList, categoricalValueMappings, categoricalFeatureSize);

                if (trainingRows.Count == 0)
                    return null;

                var mlContext = new MLContext(seed: 42);
                var validNumericAttrs = _numericCaseAttributes
                    .Where(a => _log.CaseTable.HasColumn(a)).ToList();
                var schemaDefinition = CreateSchemaDefinition(activityList, categoricalFeatureSize, validNumericAttrs);
                var trainingData = mlContext.Data.LoadFromEnumerable(trainingRows, schemaDefinition);

                var featureColumns = BuildFeatureColumns();
                var pipeline = mlContext.Transforms.Concatenate("Features", featureColumns.ToArray())
                    .Append(mlContext.Regression.Trainers.FastForest(
                        labelColumnName: "RemainingTimeSeconds",
                        featureColumnName: "Features",
                        numberOfTrees: numTrees,
                        numberOfLeaves: numLeaves,
                        minimumExampleCountPerLeaf: 10));

                var model = pipeline.Fit(trainingData);

                using (var memStream = new MemoryStream())
                {
                    mlContext.Model.Save(model, trainingData.Schema, memStream);
                    return memStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Log.Warning("WalkForwardTrainer: TrainFinalModel failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates prefix rows from open cases at the cutoff point.
        /// For each open case, finds the last event at or before tCutoff, generates
        /// a prefix row, and uses true remaining time (case end - last event at tCutoff).
        /// </summary>
        private List<PrefixTrainingRow> GenerateValidationData(List<SuperCaseRow> openCases, DateTime tCutoff,
                                                                List<string> activityList, Dictionary<string, List<string>> categoricalValueMappings,
                                                                int categoricalFeatureSize)
        {
            var rows = new List<PrefixTrainingRow>();

            foreach (var caseRow in openCases)
            {
                var events = caseRow.Events;
                // Cases with fewer than two events are skipped, as on the training side.
                if (events.Length < 2) continue;

                // Find last event at or before tCutoff
                int prefixLength = 0;
                // Counts leading events at or before tCutoff and stops at the first later one, so
                // events are taken to be in time order. For events at tCutoff minus 2 days, minus
                // 1 day and plus 3 days, prefixLength is 2 and the label below is 4 days.
                for (int i = 0; i < events.Length; i++)
                {
                    if (events[i].TimeRaw <= tCutoff)
                        prefixLength = i + 1;
                    else
                        break;
                }

                // Covers cases whose first event falls after tCutoff even though their computed
                // start is not after it.
                if (prefixLength == 0) continue; // No events before tCutoff

                var prefixRow = ExtractPrefixFeatures(caseRow, prefixLength, activityList, categoricalValueMappings, categoricalFeatureSize);
                if (prefixRow == null) continue;

                // True remaining time: from last event at tCutoff to actual case end
                var lastEventTime = events[prefixLength - 1].TimeRaw;
                var caseEndTime = events[events.Length - 1].TimeRaw;
                // Measured from the last known event, not from tCutoff itself, matching training
                // labels, which are taken at event times.
                var trueRemaining = caseEndTime - lastEventTime;

                // A negative span could only come from out-of-order events; such rows are dropped
                // rather than clamped.
                if (trueRemaining.TotalSeconds >= 0)
                {
                    prefixRow.RemainingTimeSeconds = (float)trueRemaining.TotalSeconds;
                    rows.Add(prefixRow);
                }
            }

            return rows;
        }

        /// <summary>
        /// Expands completed cases into prefix training rows.
        /// For each completed case with N events, generates N-1 prefix rows (prefix lengths 1 through N-1).
        /// Each row represents the state at prefix i, with label = T_end - T_i.
        /// </summary>
        private List<PrefixTrainingRow> GeneratePrefixTrainingData(List<SuperCaseRow> completedCases,
                                                                     List<string> activityList, Dictionary<string, List<string>> categoricalValueMappings,
                                                                     int categoricalFeatureSize)
        {
            var rows = new List<PrefixTrainingRow>();

            foreach (var caseRow in completedCases)
            {
                var events = caseRow.Events;
                // A single-event case has no later event to predict, so it yields no rows.
                if (events.Length < 2) continue;

                // Case end = last event, case start = first event
                var caseDuration = caseRow.GetCaseDuration();
                var caseStartTime = caseRow.CalcCaseStartTime();

                // Generate prefixes from 1 to N-1
                for (int prefixLen = 1; prefixLen < events.Length; prefixLen++)
                {
                    // Runs for prefix lengths 1 to N-1. The full-case prefix is left out, since
                    // its remaining time would be zero when the duration ends at the last event.
                    var prefixRow = ExtractPrefixFeatures(caseRow, prefixLen, activityList, categoricalValueMappings, categoricalFeatureSize);
                    if (prefixRow == null) continue;

                    // Label: remaining time = case end time - time at prefix position
                    var elapsedAtPrefix = events[prefixLen - 1].TimeRaw - caseStartTime;
                    // With events at 0h, 2h and 5h and a 5-hour duration, prefix 1 gets 5h and
                    // prefix 2 gets 3h.
                    var remainingTime = caseDuration - elapsedAtPrefix;

                    // Rows with negative remaining time, possible if an event lies past the case
                    // duration, are dropped rather than clamped.
                    if (remainingTime.TotalSeconds >= 0)
                    {
                        prefixRow.RemainingTimeSeconds = (float)remainingTime.TotalSeconds;
                        rows.Add(prefixRow);
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Extracts features for a prefix of a case (first N events).
        /// </summary>
        private PrefixTrainingRow ExtractPrefixFeatures(SuperCaseRow caseRow, int prefixLength,
                                                         List<string> activityList, Dictionary<string, List<string>> categoricalValueMappings,
                                                         int categoricalFeatureSize)
        {
            var events = caseRow.Events;
            // Returns null for a length outside 1..events.Length; both generators skip such rows.
            if (prefixLength <= 0 || prefixLength > events.Length)
                return null;

            var caseStartTime = caseRow.CalcCaseStartTime();
            var currentEvent = events[prefixLength - 1];
            // Elapsed time is measured to the prefix's last event, the same point from which
            // callers take the label.
            var elapsedTime = currentEvent.TimeRaw - caseStartTime;

            // Activity one-hot encoding (activity occurred in prefix)
            var activityOneHot = new float[activityList.Count];
            var activityFirstSeen = new float[activityList.Count];
            // Track first-seen time per activity
            var firstSeenMap = new Dictionary<string, DateTime>();

            // With vocabulary [A, B, C] and a prefix of A at 0s, B at 60s and A at 120s, the
            // one-hot becomes [1, 1, 0] and time since first occurrence becomes [120, 60, 0]. An
            // unseen activity keeps 0, the same value as one first seen at the current event; the
            // one-hot tells the two apart.
            for (int i = 0; i < prefixLength; i++)
            {
                string activity = events[i].Activity ?? "Unknown";
                // Linear lookup per event. A name missing from the vocabulary is ignored, though
                // Train builds the vocabulary from every event in the log.
                int idx = activityList.IndexOf(activity);
                if (idx >= 0)
                {
                    activityOneHot[idx] = 1.0f; // Binary (activity occurred at least once)
                    // Only the first occurrence is stored, so repeats do not reset that activity's
                    // clock.
                    if (!firstSeenMap.ContainsKey(activity))
                    {
                        firstSeenMap[activity] = events[i].TimeRaw;
                    }
                }
            }

            // Time since first occurrence for each activity
            for (int i = 0; i < activityList.Count; i++)
            {
                string activity = activityList[i];
                if (firstSeenMap.TryGetValue(activity, out var firstTime))
                {
                    activityFirstSeen[i] = (float)(currentEvent.TimeRaw - firstTime).TotalSeconds;
                }
            }

            // Bigram feature (reserved for future use)
            var bigramOneHot = new float[1];

            // Numeric and categorical case features
            var validNumericAttrs = _numericCaseAttributes.Where(a => caseRow.Table.HasColumn(a)).ToList();
            // Length is at least 1 so it matches the schema even with no attributes. A null value
            // leaves 0, and a value Convert.ToSingle cannot convert throws, ending the calling
            // training attempt through its catch.
            var numericFeatures = new float[Math.Max(1, validNumericAttrs.Count)];
            for (int i = 0; i < validNumericAttrs.Count; i++)
            {
                var value = caseRow.GetValue(validNumericAttrs[i]);
                if (value != null)
                    numericFeatures[i] = Convert.ToSingle(value);
            }

            // Width is the summed value count passed from Train, at least 1 to match the schema;
            // two attributes with 2 and 3 distinct values give 5 positions.
            var categoricalFeatures = new float[Math.Max(1, categoricalFeatureSize)];
            int catOffset = 0;
            // Each attribute owns a block as wide as its value count, laid out in dictionary
            // enumeration order. The same dictionary instance is passed to every call, so offsets
            // stay fixed. With blocks of 2 and 3, the second attribute's third value sets position
            // 2 + 2 = 4.
            foreach (var kvp in categoricalValueMappings)
            {
                var attrName = kvp.Key;
                var values = kvp.Value;
                var attrValueObj = caseRow.GetValue(attrName);
                var attrValue = attrValueObj == null ? "" : attrValueObj.ToString();
                if (attrValue == null) attrValue = "";

                // A value absent from the attribute's list sets nothing, leaving its block all
                // zeros.
                var idx = values.IndexOf(attrValue);
                if (idx >= 0)
                {
                    categoricalFeatures[catOffset + idx] = 1.0f;
                }

                catOffset += values.Count;
            }

            // HourOfDay and DayOfWeek come from the prefix's last event, with Sunday as 0.
            return new PrefixTrainingRow
            {
                ElapsedTimeSeconds = (float)elapsedTime.TotalSeconds,
                EventCount = prefixLength,
                HourOfDay = currentEvent.TimeRaw.Hour,
                DayOfWeek = (int)currentEvent.TimeRaw.DayOfWeek,
                ActivityOneHot = activityOneHot,
                TimeSinceFirstOccurrence = activityFirstSeen,
                BigramOneHot = bigramOneHot,
                NumericCaseFeatures = numericFeatures,
                CategoricalCaseFeatures = categoricalFeatures,
                RemainingTimeSeconds = 0f, // Set by caller
            };
        }

        /// <summary>
        /// Includes in-sample cases where an indicator exists, has a non-null value, and that value equals the configured completed indicator.
        /// Falls back to event count > 1 when no completed indicator is configured.
        /// </summary>
        private bool IsCompletedCase(SuperCaseRow caseRow)
        {
            // Attribute mode compares the value's text exactly, case-sensitively, with the
            // configured value; a null value counts as not completed.
            if (!string.IsNullOrEmpty(_completedIndicatorAttribute) && !string.IsNullOrEmpty(_completedIndicatorValue))
            {
                var value = caseRow.GetValue(_completedIndicatorAttribute);
                return value != null && value.ToString() == _completedIndicatorValue;
            }
            // Fallback: case has more than one event AND positive duration (valid training data)
            return caseRow.Events.Length > 1 && caseRow.GetCaseDuration().TotalSeconds > 0;
        }

        /// <summary>
        /// Collects each configured categorical attribute's distinct non-null values as text,
        /// sorted, and skips attributes with no column or no values. Sorting fixes one-hot
        /// positions within the attribute's block. Train and BuildFeatureColumns both call it on
        /// the full case view, so their mappings agree.
        /// </summary>
        private Dictionary<string, List<string>> BuildCategoricalValueMappings(List<SuperCaseRow> rows)
        {
            var result = new Dictionary<string, List<string>>();
            foreach (var attrName in _categoricalCaseAttributes)
            {
                if (!_log.CaseTable.HasColumn(attrName))
                    continue;
                var distinctValues = new HashSet<string>();
                foreach (var row in rows)
                {
                    var value = row.GetValue(attrName);
                    if (value != null)
                        distinctValues.Add(value.ToString() ?? "");
                }
                if (distinctValues.Count > 0)
                {
                    result[attrName] = distinctValues.OrderBy(v => v).ToList();
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from the schema inferred from PrefixTrainingRow and gives each vector column a
        /// fixed length, so the concatenated Features column has a known size.
        /// </summary>
        private SchemaDefinition CreateSchemaDefinition(List<string> activityList, int categoricalFeatureSize, List<string> validNumericAttrs)
        {
            var schemaDefinition = SchemaDefinition.Create(typeof(PrefixTrainingRow));

            // Override vector sizes to match actual arrays
            schemaDefinition["ActivityOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            schemaDefinition["TimeSinceFirstOccurrence"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            schemaDefinition["BigramOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, 1); // Bigram
            schemaDefinition["NumericCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, validNumericAttrs.Count));
            schemaDefinition["CategoricalCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, categoricalFeatureSize));

            return schemaDefinition;
        }

        /// <summary>
        /// The column list depends only on the log and the configured attributes, not on the rows
        /// passed in, so windowed and final training concatenate the same columns. The scalar and
        /// activity columns are always included.
        /// </summary>
        private List<string> BuildFeatureColumns()
        {
            var columns = new List<string>
            {
                nameof(PrefixTrainingRow.ElapsedTimeSeconds),
                nameof(PrefixTrainingRow.EventCount),
                nameof(PrefixTrainingRow.HourOfDay),
                nameof(PrefixTrainingRow.DayOfWeek),
                nameof(PrefixTrainingRow.ActivityOneHot),
                nameof(PrefixTrainingRow.TimeSinceFirstOccurrence),
            };

            // Add case feature columns if we have case features
            var validNumericAttrs = _numericCaseAttributes.Where(a => _log.CaseTable.HasColumn(a)).ToList();
            if (validNumericAttrs.Count > 0)
            {
                columns.Add(nameof(PrefixTrainingRow.NumericCaseFeatures));
            }

            // Rebuilt here only to learn whether any categorical positions exist; it matches
            // Train's mapping because both read every case row.
            var categoricalValueMappings = BuildCategoricalValueMappings(_log.CaseView.Rows);
            if (categoricalValueMappings.Values.Sum(v => v.Count) > 0)
            {
                columns.Add(nameof(PrefixTrainingRow.CategoricalCaseFeatures));
            }

            return columns;
        }

        /// <summary>
        /// Sends the message to the optional callback and also writes it to the debug log, so
        /// progress is logged even with no listener.
        /// </summary>
        private void ReportProgress(string message)
        {
            _onProgress?.Invoke(message);
            Log.Debug($"WalkForwardTrainer: {message}");
        }
    }
}
