using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using Newtonsoft.Json;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Enrichment operator that predicts the remaining time for a case using ML (FastForest regression).
    /// Uses a prefix-based approach: for each completed case, generates multiple training samples at different
    /// prefix lengths, each predicting the remaining time to case completion.
    /// Running cases then pass through the same prefix extraction and prediction pipeline.
    /// </summary>
    public class OperatorPredictedRemainingTimeML : IEnrichmentOperator
    {
        /// <summary>
        /// Gets the name of the enrichment block
        /// </summary>
        [JsonIgnore]
        public string OperatorName => GetType().Name;

        /// <summary>
        /// Name of the new attribute to add to the Super Log case table (stores predicted remaining time)
        /// </summary>
        public string NewAttributeName { get; set; } = "~PredictedRemainingTime";

        /// <summary>
        /// Name of the attribute to store predicted completion timestamp
        /// </summary>
        public string PredictedEndTimeAttributeName { get; set; } = "~PredictedEndTime";

        /// <summary>
        /// Name of the attribute to store prediction confidence (R-squared value)
        /// </summary>
        public string ConfidenceAttributeName { get; set; } = "~PredictionConfidence";

        /// <summary>
        /// Include the confidence score in the output
        /// </summary>
        public bool IncludeConfidence { get; set; } = true;

        /// <summary>
        /// Number of trees in the FastForest regression model
        /// </summary>
        public int NumberOfTrees { get; set; } = 100;

        /// <summary>
        /// Number of leaves per tree in FastForest
        /// </summary>
        public int NumberOfLeaves { get; set; } = 20;

        /// <summary>
        /// Minimum number of training samples required to train the model
        /// </summary>
        public int MinTrainingSamples { get; set; } = 100;

        /// <summary>
        /// Minimum number of completed cases required to train
        /// </summary>
        public int MinCompletedCases { get; set; } = 10;

        /// <summary>
        /// Attribute name that indicates if a case is completed (e.g., "CoreProcessCompleted")
        /// </summary>
        public string CompletedIndicatorAttribute { get; set; }

        /// <summary>
        /// Value of the completed indicator attribute that means "completed" (e.g., "true")
        /// </summary>
        public string CompletedIndicatorValue { get; set; }

        /// <summary>
        /// Include time-since-first-occurrence features for each activity in the prefix
        /// </summary>
        public bool IncludeTimeSinceFirstOccurrence { get; set; } = true;

        /// <summary>
        /// Include bigram features (activity A -> activity B consecutive pairs) in the prefix
        /// </summary>
        public bool IncludeBigrams { get; set; } = false;

        /// <summary>
        /// Numeric case attributes to include as features (e.g., case value, priority)
        /// </summary>
        public List<string> NumericCaseAttributes { get; set; } = new List<string>();

        /// <summary>
        /// Categorical case attributes to include as features via one-hot encoding (e.g., Department, SalesDocumentRejectionStatus)
        /// </summary>
        public List<string> CategoricalCaseAttributes { get; set; } = new List<string>();

        [JsonIgnore]
        private double _modelRSquared = 0;

        /// <summary>
        /// Categorical value to index mappings built at training time, used for one-hot encoding at prediction time.
        /// Key = attribute name, Value = ordered list of unique string values.
        /// </summary>
        [JsonIgnore]
        private Dictionary<string, List<string>> _categoricalValueMappings = new Dictionary<string, List<string>>();

        /// <summary>
        /// Total one-hot feature size across all categorical attributes
        /// </summary>
        [JsonIgnore]
        private int _categoricalFeatureSize = 0;

        // ===== Pre-trained model properties =====

        /// <summary>
        /// Use a pre-trained model from the Enrichment designer instead of training on the current log
        /// </summary>
        public bool UsePreTrainedModel { get; set; } = false;

        /// <summary>
        /// ID of the pre-trained enrichment model file (set by the designer)
        /// </summary>
        public Guid? EnrichmentModelId { get; set; } = null;

        /// <summary>
        /// Stored training metrics as JSON string (set by the designer). Not used at runtime;
        /// kept on the operator so saved enrichment settings round-trip without losing the field.
        /// </summary>
        public string TrainingMetricsJson { get; set; } = null;

        /// <summary>
        /// List of activity names the model was trained on (must match order and content at prediction time)
        /// </summary>
        public List<string> SavedActivityList { get; set; } = null;

        // ===== Activity prediction properties =====

        /// <summary>
        /// Target activity name for activity prediction mode. When set with classifier model,
        /// outputs P_{ActivityName}_Likelihood and P_{ActivityName}_Time attributes.
        /// </summary>
        public string TargetActivityName { get; set; } = null;

        /// <summary>
        /// Custom output attribute name for the activity probability
        /// </summary>
        public string OutputLikelihoodAttributeName { get; set; } = null;

        /// <summary>
        /// Custom output attribute name for the predicted time until activity
        /// </summary>
        public string OutputTimeAttributeName { get; set; } = null;

        /// <summary>
        /// Classifier model ID for activity prediction (binary classification)
        /// </summary>
        public Guid? ClassifierModelId { get; set; } = null;

        /// <summary>
        /// Regressor model ID for activity time prediction (evaluated only on positive class cases)
        /// </summary>
        public Guid? RegressorModelId { get; set; } = null;

        /// <summary>
        /// Executes the ML-based remaining time prediction using prefix-based multi-sample approach
        /// </summary>
        public SuperLog Execute(SuperLog log, Guid enrichmentBlockId, EnrichmentExecutionSettings executionSettings)
        {
            // Modes are checked in a fixed order: activity prediction wins over a pre-trained
            // model, which wins over training on this log. The three output columns are added
            // first, so they exist whichever mode runs.
            Log.Debug("OperatorPredictedRemainingTimeML: Starting execution with prefix-based approach");

            // Ensure the attributes exist in the Super Log
            if (!log.CaseTable.HasColumn(NewAttributeName))
            {
                // The column is only queued here. Rows are filled further down through SetValue.
                log.CaseTable.AddColumnLater(NewAttributeName, TypeEnum.TimeSpan, false, SuperColumnType.Calculated, new[] { "ActivityTime" }, null, "Predicted Remaining Time", Types.DisplayFormatEnum.TimeSpan);
            }

            if (!log.CaseTable.HasColumn(PredictedEndTimeAttributeName))
            {
                log.CaseTable.AddColumnLater(PredictedEndTimeAttributeName, TypeEnum.DateTime, false, SuperColumnType.Calculated, new[] { "ActivityTime" }, null, "Predicted End Time", Types.DisplayFormatEnum.DateAndTime);
            }

            if (IncludeConfidence && !log.CaseTable.HasColumn(ConfidenceAttributeName))
            {
                log.CaseTable.AddColumnLater(ConfidenceAttributeName, TypeEnum.Double, false, SuperColumnType.Calculated, null, null, "Prediction Confidence (R-squared)", Types.DisplayFormatEnum.Percentage);
            }

            // ===== Activity prediction mode =====
            if (!string.IsNullOrEmpty(TargetActivityName) && ClassifierModelId != null)
            {
                // Activity mode writes its own likelihood and time columns. The remaining-time
                // columns added above stay empty in this mode.
                return ExecuteActivityPrediction(log, executionSettings);
            }

            // ===== Pre-trained model path =====
            if (UsePreTrainedModel && EnrichmentModelId != null)
            {
                return ExecuteWithPreTrainedModel(log, executionSettings);
            }

            // Phase 1: Identify completed vs running cases and collect activity vocabulary
            var allActivities = new HashSet<string>();
            var allBigrams = new HashSet<string>();
            var completedCases = new List<SuperCaseRow>();
            var runningCases = new List<SuperCaseRow>();

            foreach (var caseRow in log.CaseView.Rows)
            {
                // A case with no events gives no activities and no prefix, so it is neither
                // training data nor a prediction target.
                if (caseRow.Events.Length == 0)
                {
                    continue;
                }

                string previousActivity = null;
                foreach (var evt in caseRow.Events)
                {
                    // A null activity is counted as "Unknown". ExtractPrefixFeatures and the
                    // pre-trained paths use the same substitute, so these events land on the same
                    // one-hot slot.
                    var activity = evt.Activity ?? "Unknown";
                    allActivities.Add(activity);

                    if (IncludeBigrams && previousActivity != null)
                    {
                        // The bigram key is "A->B". ExtractPrefixFeatures builds the identical
                        // string, so the two must be changed together.
                        allBigrams.Add($"{previousActivity}->{activity}");
                    }

                    previousActivity = activity;
                }

                if (IsCompletedCase(caseRow))
                {
                    completedCases.Add(caseRow);
                }
                else if (caseRow.GetValue(NewAttributeName) == null)
                {
                    runningCases.Add(caseRow);
                }
            }

            Log.Debug($"OperatorPredictedRemainingTimeML: Found {allActivities.Count} unique activities, {completedCases.Count} completed cases, {runningCases.Count} running cases");

            // Below MinCompletedCases nothing is trained and the log is returned with the new
            // columns still empty.
            if (completedCases.Count < MinCompletedCases)
            {
                Log.Warning($"OperatorPredictedRemainingTimeML: Not enough completed cases ({completedCases.Count} < {MinCompletedCases}), skipping ML prediction");
                return log;
            }

            // Sort activities and bigrams for consistent ordering
            var activityList = allActivities.OrderBy(a => a).ToList();
            var bigramList = allBigrams.OrderBy(b => b).ToList();

            // Build categorical value mappings (one-hot encoding)
            _categoricalValueMappings.Clear();
            _categoricalFeatureSize = 0;
            foreach (var categoricalAttr in CategoricalCaseAttributes)
            {
                if (log.CaseTable.HasColumn(categoricalAttr))
                {
                    var uniqueValues = new HashSet<string>();
                    foreach (var caseRow in completedCases)
                    {
                        var value = caseRow.GetValue(categoricalAttr);
                        // Null values are left out of the vocabulary. At prediction time they
                        // become an all-zero block unless their text matches a known value.
                        if (value != null)
                            uniqueValues.Add(value?.ToString() ?? "");
                    }
                    if (uniqueValues.Count > 0)
                    {
                        // Sorting makes the one-hot positions depend only on the set of values,
                        // not on the order the rows are read.
                        var sorted = uniqueValues.OrderBy(v => v).ToList();
                        _categoricalValueMappings[categoricalAttr] = sorted;
                        // The total size is the sum of all value counts. Example: 2 values for one
                        // attribute and 3 for another give 5 features.
                        _categoricalFeatureSize += sorted.Count;
                        Log.Debug($"OperatorPredictedRemainingTimeML: Categorical attribute '{categoricalAttr}' has {sorted.Count} unique values");
                    }
                }
            }

            // Validate requested numeric case attributes exist
            var validNumericAttributes = NumericCaseAttributes.Where(a => log.CaseTable.HasColumn(a)).ToList();
            // Missing numeric attributes are only logged. They are dropped from the features
            // instead of stopping the run.
            if (validNumericAttributes.Count != NumericCaseAttributes.Count)
            {
                var missing = NumericCaseAttributes.Except(validNumericAttributes);
                Log.Warning($"OperatorPredictedRemainingTimeML: Numeric attributes not found: {string.Join(", ", missing)}");
            }

            Log.Debug($"OperatorPredictedRemainingTimeML: Using {validNumericAttributes.Count} numeric attributes, {_categoricalValueMappings.Count} categorical attributes ({_categoricalFeatureSize} one-hot features)");

            // Phase 2: Generate prefix-based training samples from completed cases
            var trainingSamples = GeneratePrefixTrainingData(completedCases, activityList, bigramList);

            Log.Debug($"OperatorPredictedRemainingTimeML: Generated {trainingSamples.Count} training samples from {completedCases.Count} completed cases");

            // Each completed case with n events gives n-1 samples, so 10 cases of 11 events give
            // exactly 100 samples, the default minimum.
            if (trainingSamples.Count < MinTrainingSamples)
            {
                Log.Warning($"OperatorPredictedRemainingTimeML: Not enough training samples ({trainingSamples.Count} < {MinTrainingSamples}), skipping ML prediction");
                return log;
            }

            // Phase 3: Create MLContext and load training data
            var mlContext = new MLContext(seed: 42);
            var validNumericAttrs = NumericCaseAttributes.Where(a => log.CaseTable.HasColumn(a)).ToList();
            var schemaDefinition = SchemaDefinition.Create(typeof(PrefixTrainingRow), SchemaDefinition.Direction.Both);
            // Every vector size declared here must equal the array length that
            // ExtractPrefixFeatures produces for that column. Otherwise loading or prediction
            // fails on a size mismatch.
            schemaDefinition["ActivityOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            schemaDefinition["TimeSinceFirstOccurrence"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            // Vectors are at least 1 long, matching the Math.Max(1, ...) arrays in
            // ExtractPrefixFeatures. When a group is empty the column still exists but is kept out
            // of the feature list below.
            schemaDefinition["BigramOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, bigramList.Count));
            schemaDefinition["NumericCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, validNumericAttrs.Count));
            schemaDefinition["CategoricalCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, _categoricalFeatureSize));
            var trainingData = mlContext.Data.LoadFromEnumerable(trainingSamples, schemaDefinition);

            // Phase 4: Build feature pipeline and train
            var featureColumns = new List<string>
            {
                "ElapsedTimeSeconds",
                "EventCount",
                "HourOfDay",
                "DayOfWeek",
                "ActivityOneHot"
            };

            // TimeSinceFirstOccurrence is always filled into the row. This switch only decides
            // whether the model sees it; when the flag is off the vector is all zeros.
            if (IncludeTimeSinceFirstOccurrence)
            {
                featureColumns.Add("TimeSinceFirstOccurrence");
            }

            // Bigrams are used only when enabled and at least one pair was seen. A 1-long
            // placeholder vector is never concatenated.
            if (IncludeBigrams && bigramList.Count > 0)
            {
                featureColumns.Add("BigramOneHot");
            }

            if (validNumericAttrs.Count > 0)
            {
                featureColumns.Add("NumericCaseFeatures");
            }

            if (_categoricalFeatureSize > 0)
            {
                featureColumns.Add("CategoricalCaseFeatures");
            }

            // The order of featureColumns sets the layout of "Features". A saved model expects the
            // same groups in the same order.
            var pipeline = mlContext.Transforms
                .Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.Regression.Trainers.FastForest(
                    labelColumnName: "RemainingTimeSeconds",
                    featureColumnName: "Features",
                    numberOfLeaves: NumberOfLeaves,
                    numberOfTrees: NumberOfTrees,
                    minimumExampleCountPerLeaf: 10));

            Log.Debug($"OperatorPredictedRemainingTimeML: Training FastForest model with {NumberOfTrees} trees, {featureColumns.Count} feature groups");
            var model = pipeline.Fit(trainingData);

            // Phase 5: Evaluate model on training data to get R-squared
            var trainingPredictions = model.Transform(trainingData);
            // R-squared is measured on the same samples the model was trained on, not on held-out
            // data.
            var metrics = mlContext.Regression.Evaluate(trainingPredictions, "RemainingTimeSeconds", "Score");
            // R-squared can be negative or, in rare cases, outside [0,1]. It is clamped so the
            // Percentage column stays between 0% and 100%.
            _modelRSquared = Math.Max(0, Math.Min(1, metrics.RSquared));

            Log.Debug($"OperatorPredictedRemainingTimeML: Model R-squared = {_modelRSquared:F4}, MAE = {metrics.MeanAbsoluteError:F2}s");

            // Phase 6: Create prediction engine and predict for running cases
            var predictionEngine = mlContext.Model.CreatePredictionEngine<PrefixTrainingRow, RemainingTimePrediction>(model, inputSchemaDefinition: schemaDefinition);

            var casesProcessed = 0;
            foreach (var caseRow in runningCases)
            {
                // A running case uses all of its events as the prefix, the same way each training
                // sample was built from its first N events.
                var prefixRow = ExtractPrefixFeatures(caseRow, caseRow.Events.Length, activityList, bigramList);
                if (prefixRow == null)
                {
                    continue;
                }

                var prediction = predictionEngine.Predict(prefixRow);
                var predictedSeconds = prediction.PredictedRemainingTimeSeconds;

                // NaN or infinite scores are skipped. The case then keeps all three outputs empty
                // instead of getting a partial result.
                if (!float.IsNaN(predictedSeconds) && !float.IsInfinity(predictedSeconds))
                {
                    // A negative score is raised to 0 so the TimeSpan and the end time never lie
                    // before the last event.
                    predictedSeconds = Math.Max(0, predictedSeconds);

                    var predictedTimeSpan = TimeSpan.FromSeconds(predictedSeconds);
                    caseRow.SetValue(NewAttributeName, predictedTimeSpan);

                    if (caseRow.Events.Length > 0)
                    {
                        var lastEventTime = caseRow.Events[caseRow.Events.Length - 1].TimeRaw;
                        // The predicted end is measured from the last event, not from now.
                        // Example: last event 10:00 plus 3.5 hours gives 13:30.
                        var predictedEndTime = lastEventTime + predictedTimeSpan;
                        caseRow.SetValue(PredictedEndTimeAttributeName, predictedEndTime);
                    }

                    if (IncludeConfidence)
                    {
                        // Every case gets the same model-wide R-squared. It is not a confidence
                        // for each case.
                        caseRow.SetValue(ConfidenceAttributeName, _modelRSquared);
                    }

                    casesProcessed++;
                }
            }

            Log.Debug($"OperatorPredictedRemainingTimeML: Predicted remaining time for {casesProcessed} cases");

            return log;
        }

        /// <summary>
        /// Generates training rows at every prefix length for each completed case.
        /// Each prefix of length N>=1 produces a row with the full prefix's features and
        /// RemainingTimeSeconds = totalCaseDuration - timeElapsedUpToPrefix.
        /// </summary>
        private List<PrefixTrainingRow> GeneratePrefixTrainingData(
            List<SuperCaseRow> completedCases,
            List<string> activityList,
            List<string> bigramList)
        {
            var trainingSamples = new List<PrefixTrainingRow>();

            foreach (var caseRow in completedCases)
            {
                var events = caseRow.Events;

                // Skip very short cases (need at least 2 events for a meaningful training sample)
                if (events.Length < 2)
                {
                    continue;
                }

                // Remaining time is measured against this duration. The label below is only
                // correct while the duration runs from the case start to the last event.
                var totalDuration = caseRow.GetCaseDuration();
                var caseStartTime = caseRow.CalcCaseStartTime();

                // Generate one training sample per prefix length
                for (int prefixLen = 1; prefixLen < events.Length; prefixLen++)
                {
                    var prefixRow = ExtractPrefixFeatures(caseRow, prefixLen, activityList, bigramList);

                    if (prefixRow != null)
                    {
                        // The cut point is the time of the last event inside the prefix, matching
                        // ElapsedTimeSeconds in ExtractPrefixFeatures.
                        var timeElapsedAtCutPoint = events[prefixLen - 1].TimeRaw - caseStartTime;
                        var remainingTime = totalDuration - timeElapsedAtCutPoint;

                        // Samples with negative remaining time are dropped, so they can never pull
                        // the labels below zero.
                        if (remainingTime.TotalSeconds >= 0)
                        {
                            // The label is stored as float seconds. Very long cases lose
                            // sub-second precision, which does not affect hour-scale predictions.
                            prefixRow.RemainingTimeSeconds = (float)remainingTime.TotalSeconds;
                            trainingSamples.Add(prefixRow);
                        }
                    }
                }
            }

            return trainingSamples;
        }

        /// <summary>
        /// Extracts features for a specific prefix of a case (the first prefixLength events).
        /// Works identically for training data construction and prediction for running cases.
        /// </summary>
        private PrefixTrainingRow ExtractPrefixFeatures(
            SuperCaseRow caseRow,
            int prefixLength,
            List<string> activityList,
            List<string> bigramList)
        {
            var events = caseRow.Events;
            // Valid prefix lengths run from 1 to the event count. Anything else returns null, and
            // every caller skips those cases.
            if (prefixLength <= 0 || prefixLength > events.Length)
            {
                return null;
            }

            // The elapsed time is counted from the case start, not from the first event of the
            // prefix. Both are the same only when the start is the first event.
            var caseStartTime = caseRow.CalcCaseStartTime();
            var lastEvent = events[prefixLength - 1];

            var timeElapsed = lastEvent.TimeRaw - caseStartTime;

            // Build activity one-hot vector and compute TimeSinceFirstOccurrence in the same pass
            var activityOneHot = new float[activityList.Count];
            var timeSinceFirst = new float[activityList.Count];

            // Track first occurrence time for each activity within the prefix
            var firstOccurrenceMap = new Dictionary<string, DateTime>();

            // Bigram tracking
            string previousActivity = null;
            var usedBigrams = new HashSet<string>();

            for (int i = 0; i < prefixLength; i++)
            {
                var activity = events[i].Activity ?? "Unknown";
                // An activity missing from activityList, for example one not in a saved list, sets
                // no one-hot slot and no first-occurrence time. It still counts toward EventCount
                // and bigrams.
                int index = activityList.IndexOf(activity);
                if (index >= 0)
                {
                    activityOneHot[index] = 1;

                    // Only the first occurrence is kept, so later repeats of an activity do not
                    // reset its clock.
                    if (!firstOccurrenceMap.ContainsKey(activity))
                    {
                        firstOccurrenceMap[activity] = events[i].TimeRaw;
                    }
                }

                if (IncludeBigrams && previousActivity != null)
                {
                    usedBigrams.Add($"{previousActivity}->{activity}");
                }

                previousActivity = activity;
            }

            // Compute TimeSinceFirstOccurrence after the full prefix is known (end-time reference)
            if (IncludeTimeSinceFirstOccurrence)
            {
                for (int i = 0; i < activityList.Count; i++)
                {
                    var activity = activityList[i];
                    if (firstOccurrenceMap.TryGetValue(activity, out var firstTime))
                    {
                        // The value is measured back from the last event of the prefix. Example:
                        // first seen at 10:00 with the prefix ending at 12:30 gives 9000 seconds.
                        // Activities not seen in the prefix stay at 0.
                        timeSinceFirst[i] = (float)(lastEvent.TimeRaw - firstTime).TotalSeconds;
                    }
                }
            }

            // Build bigram one-hot vector
            var bigramOneHot = new float[Math.Max(1, bigramList.Count)];
            if (IncludeBigrams)
            {
                for (int i = 0; i < bigramList.Count; i++)
                {
                    if (usedBigrams.Contains(bigramList[i]))
                    {
                        bigramOneHot[i] = 1;
                    }
                }
            }

            // Extract numeric case attribute features
            var numericAttrs = NumericCaseAttributes.Where(a => caseRow.Table.HasColumn(a)).ToList();
            var numericFeatures = new float[Math.Max(1, numericAttrs.Count)];
            for (int i = 0; i < numericAttrs.Count; i++)
            {
                var value = caseRow.GetValue(numericAttrs[i]);
                // A null numeric value is encoded as 0, so it cannot be told apart from a real 0.
                if (value != null)
                {
                    // Convert.ToSingle throws on a value that cannot be turned into a number,
                    // which ends the whole run.
                    numericFeatures[i] = Convert.ToSingle(value);
                }
            }

            // Extract categorical case attribute features (one-hot encoded)
            var categoricalFeatures = new float[Math.Max(1, _categoricalFeatureSize)];
            // Each attribute takes a block the size of its known values, in dictionary order.
            // Example: A with [x,y] and B with [p,q,r] use slots 0–1 and 2–4, and B = "q" sets
            // slot 3.
            int categoricalOffset = 0;
            foreach (var catAttr in _categoricalValueMappings)
            {
                var attrName = catAttr.Key;
                var knownValues = catAttr.Value;
                var rawValue = caseRow.GetValue(attrName);
                var strValue = rawValue?.ToString() ?? "";
                // A value not seen when the mappings were built leaves its whole block at zero.
                var valueIndex = knownValues.IndexOf(strValue);
                if (valueIndex >= 0)
                {
                    categoricalFeatures[categoricalOffset + valueIndex] = 1;
                }
                categoricalOffset += knownValues.Count;
            }

            return new PrefixTrainingRow
            {
                ElapsedTimeSeconds = (float)timeElapsed.TotalSeconds,
                EventCount = prefixLength,
                HourOfDay = lastEvent.TimeRaw.Hour,
                DayOfWeek = (int)lastEvent.TimeRaw.DayOfWeek,
                ActivityOneHot = activityOneHot,
                TimeSinceFirstOccurrence = timeSinceFirst,
                BigramOneHot = bigramOneHot,
                NumericCaseFeatures = numericFeatures,
                CategoricalCaseFeatures = categoricalFeatures,
                RemainingTimeSeconds = 0
            };
        }

        /// <summary>
        /// Executes remaining time prediction using a pre-trained model from the enrichment designer.
        /// Only running cases that have no prediction yet are scored, using all of their events as the prefix.
        /// </summary>
        private SuperLog ExecuteWithPreTrainedModel(SuperLog log, EnrichmentExecutionSettings executionSettings)
        {
            Log.Debug($"OperatorPredictedRemainingTimeML: Using pre-trained model {EnrichmentModelId}");

            // Load the saved model file
            var modelPath = EnrichmentExecutionSettings.GetEnrichmentModelFile(executionSettings.ProjectDir, EnrichmentModelId.Value);
            // If the model file is missing, the method returns without scoring anything and leaves
            // the new columns empty.
            if (!System.IO.File.Exists(modelPath))
            {
                Log.Warning($"OperatorPredictedRemainingTimeML: Pre-trained model file not found at {modelPath}");
                return log;
            }

            // Use saved activity list from training if available, otherwise derive from current log
            List<string> activityList;
            // The saved list has to carry the activities in the same order and number as at
            // training, because its length sets the vector sizes below.
            if (SavedActivityList != null && SavedActivityList.Count > 0)
            {
                activityList = SavedActivityList;
            }
            else
            {
                Log.Warning($"OperatorPredictedRemainingTimeML: SavedActivityList not provided for pre-trained model {EnrichmentModelId}, deriving from current log. This may cause feature schema mismatch.");
                var derivedActivities = new HashSet<string>();
                foreach (var caseRow in log.CaseView.Rows)
                {
                    foreach (var evt in caseRow.Events)
                    {
                        derivedActivities.Add(evt.Activity ?? "Unknown");
                    }
                }
                activityList = derivedActivities.OrderBy(a => a).ToList();
            }

            // The bigram list is empty, so the bigram vector is always one zero. The schema below
            // fixes its size at 1 to match.
            var bigramList = new List<string>(); // Bigrams not used in pre-trained model path

            // Build categorical value mappings from current log (must match training encoding)
            _categoricalValueMappings.Clear();
            _categoricalFeatureSize = 0;
            // Here the categorical mappings come from every case in the current log, so the
            // one-hot sizes depend on the values present in this log.
            foreach (var categoricalAttr in CategoricalCaseAttributes)
            {
                if (log.CaseTable.HasColumn(categoricalAttr))
                {
                    var uniqueValues = new HashSet<string>();
                    foreach (var caseRow in log.CaseView.Rows)
                    {
                        var value = caseRow.GetValue(categoricalAttr);
                        if (value != null)
                            uniqueValues.Add(value?.ToString() ?? "");
                    }
                    if (uniqueValues.Count > 0)
                    {
                        var sorted = uniqueValues.OrderBy(v => v).ToList();
                        _categoricalValueMappings[categoricalAttr] = sorted;
                        _categoricalFeatureSize += sorted.Count;
                    }
                }
            }

            // Load model
            var mlContext = new MLContext(seed: 42);
            ITransformer model;
            DataViewSchema modelSchema;
            using (var stream = System.IO.File.OpenRead(modelPath))
            {
                model = mlContext.Model.Load(stream, out modelSchema);
            }

            var validNumericAttrs = NumericCaseAttributes.Where(a => log.CaseTable.HasColumn(a)).ToList();
            var predictionSchema = SchemaDefinition.Create(typeof(PrefixTrainingRow), SchemaDefinition.Direction.Both);
            // The vector sizes must be what the loaded model was trained with, or creating the
            // engine or predicting fails.
            predictionSchema["ActivityOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            predictionSchema["TimeSinceFirstOccurrence"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            predictionSchema["BigramOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, 1);
            predictionSchema["NumericCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, validNumericAttrs.Count));
            predictionSchema["CategoricalCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, _categoricalFeatureSize));
            var predictionEngine = mlContext.Model.CreatePredictionEngine<PrefixTrainingRow, RemainingTimePrediction>(model, inputSchemaDefinition: predictionSchema);

            var predictedCount = 0;

            foreach (var caseRow in log.CaseView.Rows)
            {
                // The same cases are chosen as in the training path: non-empty, not completed, and
                // not yet predicted.
                if (caseRow.Events.Length == 0 || IsCompletedCase(caseRow) || caseRow.GetValue(NewAttributeName) != null)
                {
                    continue;
                }

                var prefixRow = ExtractPrefixFeatures(caseRow, caseRow.Events.Length, activityList, bigramList);
                if (prefixRow == null)
                {
                    continue;
                }

                var prediction = predictionEngine.Predict(prefixRow);
                var predictedSeconds = prediction.PredictedRemainingTimeSeconds;

                if (!float.IsNaN(predictedSeconds) && !float.IsInfinity(predictedSeconds))
                {
                    predictedSeconds = Math.Max(0, predictedSeconds);

                    var predictedTimeSpan = TimeSpan.FromSeconds(predictedSeconds);
                    caseRow.SetValue(NewAttributeName, predictedTimeSpan);

                    if (caseRow.Events.Length > 0)
                    {
                        var lastEventTime = caseRow.Events[caseRow.Events.Length - 1].TimeRaw;
                        var predictedEnd = lastEventTime + predictedTimeSpan;
                        caseRow.SetValue(PredictedEndTimeAttributeName, predictedEnd);
                    }

                    if (IncludeConfidence)
                    {
                        // No model is trained here, so this writes whatever R-squared this
                        // instance still holds from an earlier training run, or 0 if there was
                        // none.
                        caseRow.SetValue(ConfidenceAttributeName, _modelRSquared);
                    }

                    predictedCount++;
                }
            }

            Log.Debug($"OperatorPredictedRemainingTimeML: Predicted remaining time for {predictedCount} cases using pre-trained model");

            return log;
        }

        /// <summary>
        /// Executes per-activity binary prediction using a trained classifier model.
        /// Outputs P_{ActivityName}_Likelihood (probability) and P_{ActivityName}_Time (hours) for running cases.
        /// Cases that already contain the activity get 100% and 0 hours; completed cases without it are left unchanged.
        /// </summary>
        private SuperLog ExecuteActivityPrediction(SuperLog log, EnrichmentExecutionSettings executionSettings)
        {
            Log.Debug($"OperatorPredictedRemainingTimeML: Activity prediction mode for '{TargetActivityName}'");

            // A custom name wins. Otherwise the activity name is stripped to letters and digits,
            // so "Send Invoice" gives "P_SendInvoice_Likelihood".
            var likelihoodAttrName = OutputLikelihoodAttributeName ?? $"P_{SanitizeAttributeName(TargetActivityName)}_Likelihood";
            var timeAttrName = OutputTimeAttributeName ?? $"P_{SanitizeAttributeName(TargetActivityName)}_Time";

            // Ensure output columns exist
            if (!log.CaseTable.HasColumn(likelihoodAttrName))
            {
                log.CaseTable.AddColumnLater(likelihoodAttrName, TypeEnum.Double, false, SuperColumnType.Calculated, null, null, $"Probability of '{TargetActivityName}' occurring", Types.DisplayFormatEnum.Percentage);
            }

            if (!log.CaseTable.HasColumn(timeAttrName))
            {
                log.CaseTable.AddColumnLater(timeAttrName, TypeEnum.Double, false, SuperColumnType.Calculated, null, null, $"Predicted hours until '{TargetActivityName}'", Types.DisplayFormatEnum.Number2);
            }

            // Load classifier model
            var classifierPath = EnrichmentExecutionSettings.GetEnrichmentModelFile(executionSettings.ProjectDir, ClassifierModelId.Value);
            // Without the classifier nothing is written in this mode. The regressor below only
            // adds the time column.
            if (!System.IO.File.Exists(classifierPath))
            {
                Log.Warning($"OperatorPredictedRemainingTimeML: Classifier model file not found at {classifierPath}");
                return log;
            }

            // Load regressor model (optional)
            string regressorPath = null;
            var hasRegressor = RegressorModelId != null;
            if (hasRegressor)
            {
                regressorPath = EnrichmentExecutionSettings.GetEnrichmentModelFile(executionSettings.ProjectDir, RegressorModelId.Value);
                if (!System.IO.File.Exists(regressorPath))
                {
                    Log.Warning($"OperatorPredictedRemainingTimeML: Regressor model file not found at {regressorPath}, skipping time prediction");
                    // A missing regressor file only turns off the time output. Likelihoods are
                    // still written.
                    hasRegressor = false;
                }
            }

            // Build activity list — use SavedActivityList from training if available, otherwise derive from log
            List<string> activityList;
            if (SavedActivityList != null && SavedActivityList.Count > 0)
            {
                activityList = SavedActivityList;
            }
            else
            {
                Log.Warning($"OperatorPredictedRemainingTimeML: SavedActivityList not provided for '{TargetActivityName}', deriving from current log. This may cause feature schema mismatch with trained model.");
                var allActivities = new HashSet<string>();
                foreach (var caseRow in log.CaseView.Rows)
                {
                    foreach (var evt in caseRow.Events)
                    {
                        allActivities.Add(evt.Activity ?? "Unknown");
                    }
                }
                activityList = allActivities.OrderBy(a => a).ToList();
            }

            var bigramList = new List<string>(); // Bigrams not used in current models

            // Build categorical value mappings from current log (must match training encoding)
            _categoricalValueMappings.Clear();
            _categoricalFeatureSize = 0;
            foreach (var categoricalAttr in CategoricalCaseAttributes)
            {
                if (log.CaseTable.HasColumn(categoricalAttr))
                {
                    var uniqueValues = new HashSet<string>();
                    foreach (var caseRow in log.CaseView.Rows)
                    {
                        var value = caseRow.GetValue(categoricalAttr);
                        if (value != null)
                            uniqueValues.Add(value?.ToString() ?? "");
                    }
                    if (uniqueValues.Count > 0)
                    {
                        var sorted = uniqueValues.OrderBy(v => v).ToList();
                        _categoricalValueMappings[categoricalAttr] = sorted;
                        _categoricalFeatureSize += sorted.Count;
                    }
                }
            }

            // Load models
            var mlContext = new MLContext(seed: 42);
            ITransformer classifierModel;
            DataViewSchema classifierSchema;
            using (var stream = System.IO.File.OpenRead(classifierPath))
            {
                classifierModel = mlContext.Model.Load(stream, out classifierSchema);
            }

            ITransformer regressorModel = null;
            if (hasRegressor && regressorPath != null)
            {
                DataViewSchema regressorSchema;
                using (var stream = System.IO.File.OpenRead(regressorPath))
                {
                    regressorModel = mlContext.Model.Load(stream, out regressorSchema);
                }
            }

            var validNumericAttrs = NumericCaseAttributes.Where(a => log.CaseTable.HasColumn(a)).ToList();
            var predictionSchema = SchemaDefinition.Create(typeof(PrefixTrainingRow), SchemaDefinition.Direction.Both);
            predictionSchema["ActivityOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            predictionSchema["TimeSinceFirstOccurrence"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityList.Count);
            // Both models get the same input schema, so the classifier and the regressor must have
            // been trained on the same feature layout.
            predictionSchema["BigramOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, 1);
            predictionSchema["NumericCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, validNumericAttrs.Count));
            predictionSchema["CategoricalCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, _categoricalFeatureSize));
            var classifierEngine = mlContext.Model.CreatePredictionEngine<PrefixTrainingRow, ActivityPredictionOutput>(classifierModel, inputSchemaDefinition: predictionSchema);
            PredictionEngine<PrefixTrainingRow, RemainingTimePrediction> regressorEngine = null;
            if (regressorModel != null)
            {
                regressorEngine = mlContext.Model.CreatePredictionEngine<PrefixTrainingRow, RemainingTimePrediction>(regressorModel, inputSchemaDefinition: predictionSchema);
            }

            // Per-outcome counters so we can tell "all cases already known" apart from "no case reached prediction".
            int countPredicted = 0;
            int countNoEvents = 0;
            int countHasActivity = 0;
            int countCompleted = 0;
            int countAlreadyCalculated = 0;
            int countNoFeatures = 0;

            foreach (var caseRow in log.CaseView.Rows)
            {
                // Case has no events at all
                if (caseRow.Events.Length == 0)
                {
                    countNoEvents++;
                    continue;
                }

                // Check if case already has the target activity → 100%, time 0
                // Use exact event name match to avoid "Check Document" matching "Print Document"
                if (caseRow.Events.Any(e => e.Activity == TargetActivityName))
                {
                    // A case that already contains the activity is overwritten on every run, even
                    // if it had been scored before.
                    caseRow.SetValue(likelihoodAttrName, 1.0);
                    caseRow.SetValue(timeAttrName, 0.0);
                    countHasActivity++;
                    continue;
                }

                // Completed case without the activity → left unchanged
                if (IsCompletedCase(caseRow))
                {
                    countCompleted++;
                    continue;
                }

                // Skip running cases already calculated
                if (caseRow.GetValue(likelihoodAttrName) != null)
                {
                    countAlreadyCalculated++;
                    continue;
                }

                // Extract prefix features for running case
                var prefixRow = ExtractPrefixFeatures(caseRow, caseRow.Events.Length, activityList, bigramList);
                if (prefixRow == null)
                {
                    // Tracked separately from the other skip reasons
                    countNoFeatures++;
                    continue;
                }

                // Predict probability
                var output = classifierEngine.Predict(prefixRow);
                var probability = output.Probability;

                // A NaN or infinite probability is replaced by 0.5 instead of being skipped, so
                // every case that reaches this point gets a value.
                if (float.IsNaN(probability) || float.IsInfinity(probability))
                {
                    probability = 0.5f;
                }
                // The probability is clamped so the Percentage column stays between 0% and 100%.
                probability = Math.Clamp(probability, 0f, 1f);

                caseRow.SetValue(likelihoodAttrName, (double)probability);

                // Predict time if regressor is available
                if (regressorEngine != null)
                {
                    var timePrediction = regressorEngine.Predict(prefixRow);
                    var predictedSeconds = timePrediction.PredictedRemainingTimeSeconds;

                    // Unlike the remaining-time paths, a NaN or infinite time becomes 0 hours
                    // instead of being skipped.
                    if (float.IsNaN(predictedSeconds) || float.IsInfinity(predictedSeconds))
                    {
                        predictedSeconds = 0;
                    }
                    predictedSeconds = Math.Max(0, predictedSeconds);

                    // Convert seconds to hours for output
                    var predictedHours = (double)predictedSeconds / 3600.0;
                    caseRow.SetValue(timeAttrName, predictedHours);
                }

                countPredicted++;
            }

            Log.Information($"OperatorPredictedRemainingTimeML: Activity prediction complete for '{TargetActivityName}'. Predicted={countPredicted}, HasActivity={countHasActivity}, Completed={countCompleted}, AlreadyCalculated={countAlreadyCalculated}, NoFeatures={countNoFeatures}, NoEvents={countNoEvents}");

            return log;
        }

        /// <summary>
        /// Keeps only letters and digits. A name with none of them gives an empty string, which
        /// leads to "P__Likelihood".
        /// </summary>
        private static string SanitizeAttributeName(string name)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var c in name)
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Determines if a case is completed based on the configured completion indicator
        /// </summary>
        private bool IsCompletedCase(SuperCaseRow caseRow)
        {
            // Both settings must be non-empty to use the indicator. The match is on ToString text
            // and is case-sensitive, so "True" does not match "true".
            if (!string.IsNullOrEmpty(CompletedIndicatorAttribute) && !string.IsNullOrEmpty(CompletedIndicatorValue))
            {
                var value = caseRow.GetValue(CompletedIndicatorAttribute);
                return value?.ToString() == CompletedIndicatorValue;
            }

            // Without a completion indicator, a case with more than one event and a positive
            // total duration is treated as completed
            if (caseRow.Events.Length > 1)
            {
                var duration = caseRow.GetCaseDuration();
                return duration.TotalSeconds > 0;
            }

            return false;
        }

        /// <summary>
        /// Determines whether this enrichment has already been calculated for the given log
        /// by checking if the predicted remaining time attribute exists.
        /// </summary>
        public bool IsAlreadyCalculated(SuperLog log)
        {
            // This checks only that the column exists, not whether any row holds a value.
            return log.CaseTable.HasColumn(NewAttributeName);
        }

        /// <summary>
        /// Loads settings from a JSON string
        /// </summary>
        public void LoadSettingsFromText(string text)
        {
            // The properties are copied one by one onto this instance. Trained state such as
            // R-squared and the categorical mappings is JsonIgnore'd and is not restored.
            var result = JsonConvert.DeserializeObject<OperatorPredictedRemainingTimeML>(text);

            if (result != null)
            {
                NewAttributeName = result.NewAttributeName;
                PredictedEndTimeAttributeName = result.PredictedEndTimeAttributeName;
                ConfidenceAttributeName = result.ConfidenceAttributeName;
                IncludeConfidence = result.IncludeConfidence;
                NumberOfTrees = result.NumberOfTrees;
                NumberOfLeaves = result.NumberOfLeaves;
                MinTrainingSamples = result.MinTrainingSamples;
                MinCompletedCases = result.MinCompletedCases;
                CompletedIndicatorAttribute = result.CompletedIndicatorAttribute;
                CompletedIndicatorValue = result.CompletedIndicatorValue;
                IncludeTimeSinceFirstOccurrence = result.IncludeTimeSinceFirstOccurrence;
                IncludeBigrams = result.IncludeBigrams;
                // Null lists from JSON are replaced with empty ones, because training and feature
                // extraction enumerate them without a null check.
                NumericCaseAttributes = result.NumericCaseAttributes ?? new List<string>();
                CategoricalCaseAttributes = result.CategoricalCaseAttributes ?? new List<string>();

                // Pre-trained model settings
                UsePreTrainedModel = result.UsePreTrainedModel;
                EnrichmentModelId = result.EnrichmentModelId;
                TrainingMetricsJson = result.TrainingMetricsJson;
                SavedActivityList = result.SavedActivityList;

                // Activity prediction settings
                TargetActivityName = result.TargetActivityName;
                OutputLikelihoodAttributeName = result.OutputLikelihoodAttributeName;
                OutputTimeAttributeName = result.OutputTimeAttributeName;
                ClassifierModelId = result.ClassifierModelId;
                RegressorModelId = result.RegressorModelId;
            }
        }

        /// <summary>
        /// Saves settings to a JSON string
        /// </summary>
        public string SaveSettingsToString()
        {
            return Helpers.ValdetorJson.SerializeObject(this);
        }
    }
}
