/*
 * Trains a pair of ML.NET SDCA models over activity prediction samples. One is a
 * logistic-regression binary classifier on ClassificationLabel. The other is a regressor on
 * TimeUntilTargetSeconds, fitted only to positive samples with a positive time. Train builds one
 * fixed-size schema, fits both pipelines, scores them on the test samples, and saves each model
 * with its input schema as bytes on the result. Any exception inside Train is logged and becomes a
 * failed result instead of propagating. GetHyperparameterGrid returns the cross product of
 * iteration, L2 and L1 values chosen by the search intensity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using valdetor.SuperLogging;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms
{
    /// <summary>
    /// Linear classifier using SDCA (Stochastic Dual Coordinate Ascent) with logistic regression.
    /// Fast baseline algorithm with good interpretability.
    /// </summary>
    public class LinearPredictor : IActivityPredictor
    {
        /// <summary>
        /// Configuration key for maximum training iterations.
        /// </summary>
        public const string MaximumNumberOfIterations = "MaximumNumberOfIterations";

        /// <summary>
        /// Configuration key for L2 regularization strength.
        /// </summary>
        public const string L2Regularization = "L2Regularization";

        /// <summary>
        /// Configuration key for L1 regularization strength.
        /// </summary>
        public const string L1Regularization = "L1Regularization";

        /// <inheritdoc />
        public string AlgorithmName => "Linear";

        /// <inheritdoc />
        public string Description => "Linear classifier (SDCA) - fast baseline with good interpretability";

        /// <inheritdoc />
        public bool SupportsClassification => true;

        /// <inheritdoc />
        public bool SupportsRegression => true;

        /// <inheritdoc />
        public AlgorithmTrainingResult Train(
            List<ActivityPredictionSample> trainingSamples,
            List<ActivityPredictionSample> testSamples,
            List<string> activityList,
            AlgorithmConfig config,
            int numericFeatureCount,
            int categoricalFeatureSize,
            Action<string>? onProgress = null)
        {
            // Started before anything else so TrainingTime covers the whole call, including
            // attempts that fail.
            var stopwatch = Stopwatch.StartNew();
            // Sample counts are filled in before the try block, so they are reported even when
            // training throws.
            var result = new AlgorithmTrainingResult
            {
                TrainingSampleCount = trainingSamples.Count,
                TestSampleCount = testSamples.Count,
                PositiveTrainingSamples = trainingSamples.Count(s => s.IsPositive),
                NegativeTrainingSamples = trainingSamples.Count(s => !s.IsPositive)
            };

            // Failures in config lookup, schema building, fitting, evaluation or saving all land
            // in the single catch below.
            try
            {
                // Get hyperparameters from config
                int maxIterations = config.Get<int>(MaximumNumberOfIterations, 100);
                // These fallback values are the same as those in GetDefaultConfig, so a config
                // lacking a key trains like the default config.
                float l2Reg = config.Get<float>(L2Regularization, 0.0001f);
                float l1Reg = config.Get<float>(L1Regularization, 0.0f);

                // Create ML context
                var mlContext = new MLContext(seed: 42);

                // Create schema for loading
                var schemaDefinition = CreateSchemaDefinition(activityList.Count, numericFeatureCount, categoricalFeatureSize);

                // Train classifier using SDCA
                onProgress?.Invoke("Training linear classifier...");
                // The returned data view is kept only so its schema can be saved alongside the
                // model.
                var (classifierModel, classifierSchema) = TrainClassifier(
                    mlContext, trainingSamples, schemaDefinition,
                    maxIterations, l2Reg, l1Reg);

                // Train regressor (only on positive samples)
                onProgress?.Invoke("Training linear regressor...");
                // Negative samples and positives whose time is zero or less are dropped; if
                // nothing remains, TrainRegressor substitutes a synthetic row.
                var positiveSamples = trainingSamples
                    .Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0)
                    .ToList();

                var (regressorModel, regressorSchema) = TrainRegressor(
                    mlContext, positiveSamples, schemaDefinition,
                    maxIterations, l2Reg, l1Reg);

                // Evaluate both models
                onProgress?.Invoke("Evaluating linear models...");
                // Test data is loaded with the same schema definition, so vector sizes match what
                // both models were fitted on.
                EvaluateModels(mlContext, classifierModel, regressorModel, testSamples, schemaDefinition, result);

                // Serialize models
                result.ClassifierModelBytes = SerializeModel(mlContext, classifierModel, classifierSchema.Schema);
                // When there were no positive samples, this schema comes from the synthetic row
                // built in TrainRegressor.
                result.RegressorModelBytes = SerializeModel(mlContext, regressorModel, regressorSchema.Schema);

                // Reached only after both models have been fitted, evaluated and serialized.
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Only the message is logged. Result fields set before the failure keep their
                // values, e.g. ClassifierModelBytes when only the regressor save throws.
                Log.Warning($"LinearPredictor: Training failed: {ex.Message}");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            // Stopped after the try/catch so elapsed time is recorded on both the success and the
            // failure path.
            stopwatch.Stop();
            result.TrainingTime = stopwatch.Elapsed;
            return result;
        }

        /// <inheritdoc />
        public AlgorithmConfig GetDefaultConfig()
        {
            // Values match the fallbacks Train uses when a key is absent.
            return new AlgorithmConfig
            {
                Parameters = new Dictionary<string, object>
                {
                    [MaximumNumberOfIterations] = 100,
                    [L2Regularization] = 0.0001f,
                    [L1Regularization] = 0.0f
                }
            };
        }

        /// <inheritdoc />
        public AlgorithmConfig[] GetHyperparameterGrid(SearchIntensity searchIntensity = SearchIntensity.Medium)
        {
            // Grid size is iterations × L2 values × L1 values: Low gives 1×1×1 = 1 config, Medium
            // 2×2×2 = 8, High 3×4×3 = 36.
            var configs = new List<AlgorithmConfig>();

            // Define grid based on search intensity
            int[] iterations = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 100 },
                SearchIntensity.Medium => new[] { 50, 100 },
                SearchIntensity.High => new[] { 50, 100, 200 },
                _ => new[] { 50, 100 }
            };

            // As with iterations, the default arm repeats the Medium values, so an unlisted
            // intensity yields the Medium grid.
            float[] l2Values = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 0.0001f },
                SearchIntensity.Medium => new[] { 0.00001f, 0.0001f },
                SearchIntensity.High => new[] { 0.000001f, 0.00001f, 0.0001f, 0.001f },
                _ => new[] { 0.00001f, 0.0001f }
            };

            // Zero is in every L1 list, so a config with no L1 penalty is always part of the grid.
            float[] l1Values = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 0.0f },
                SearchIntensity.Medium => new[] { 0.0f, 0.00001f },
                SearchIntensity.High => new[] { 0.0f, 0.000001f, 0.00001f },
                _ => new[] { 0.0f, 0.00001f }
            };

            // Iterations vary slowest and L1 fastest; for Medium the first two configs are (50,
            // 0.00001, 0) and (50, 0.00001, 0.00001).
            foreach (var iter in iterations)
            {
                foreach (var l2 in l2Values)
                {
                    foreach (var l1 in l1Values)
                    {
                        configs.Add(new AlgorithmConfig
                        {
                            Parameters = new Dictionary<string, object>
                            {
                                [MaximumNumberOfIterations] = iter,
                                [L2Regularization] = l2,
                                [L1Regularization] = l1
                            }
                        });
                    }
                }
            }

            return configs.ToArray();
        }

        #region Private Methods

        /// <summary>
        /// Maps ActivityPredictionSample properties to columns and pins every vector column to a
        /// fixed length. The three activity-indexed columns get activityCount elements, and the two
        /// case-feature columns get at least one.
        /// </summary>
        private static SchemaDefinition CreateSchemaDefinition(int activityCount, int numericFeatureCount, int categoricalFeatureSize)
        {
            var schemaDefinition = SchemaDefinition.Create(typeof(ActivityPredictionSample), SchemaDefinition.Direction.Both);

            // IMPORTANT: Override array columns to have fixed size.
            // When using LoadFromEnumerable with variable-length arrays, ML.NET infers
            // different vector sizes for each batch, causing "Schema mismatch for feature
            // column 'Features': expected 241 elements, but got vector of size 146" errors.

            // ActivityOneHot should always have activityCount elements (one per activity in list)
            schemaDefinition["ActivityOneHot"].ColumnType =
                new VectorDataViewType(NumberDataViewType.Single, activityCount);

            // ActivityCounts and TimeSinceFirstOccurrence also have activityCount elements
            schemaDefinition["ActivityCounts"].ColumnType =
                new VectorDataViewType(NumberDataViewType.Single, activityCount);
            schemaDefinition["TimeSinceFirstOccurrence"].ColumnType =
                new VectorDataViewType(NumberDataViewType.Single, activityCount);

            // Ensure minimum size of 1 for ML.NET compatibility with empty features
            schemaDefinition["NumericCaseFeatures"].ColumnType =
                new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, numericFeatureCount));
            // Example: categoricalFeatureSize 0 gives a declared length of 1, not 0.
            schemaDefinition["CategoricalCaseFeatures"].ColumnType =
                new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, categoricalFeatureSize));

            return schemaDefinition;
        }

        /// <summary>
        /// Returns the loaded data view as the second item; Train uses only its Schema when saving.
        /// </summary>
        private static (ITransformer model, IDataView schema) TrainClassifier(
            MLContext mlContext,
            List<ActivityPredictionSample> samples,
            SchemaDefinition schemaDefinition,
            int maxIterations,
            float l2Reg,
            float l1Reg)
        {
            // LoadFromEnumerable wraps the list lazily, so rows are read when Fit runs, and the
            // list must not change before then.
            IDataView dataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);

            // Which case-feature columns go into Features is decided from the first sample only;
            // see BuildFeatureColumns.
            var featureColumns = BuildFeatureColumns(samples);
            var pipeline = mlContext.Transforms.Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.BinaryClassification.Trainers.SdcaLogisticRegression(
                    labelColumnName: "ClassificationLabel",
                    featureColumnName: "Features",
                    l2Regularization: l2Reg,
                    l1Regularization: l1Reg,
                    maximumNumberOfIterations: maxIterations));

            // maxIterations caps the SDCA passes; L1 and L2 set the penalties on the learned
            // weights.
            var model = pipeline.Fit(dataView);
            return (model, dataView);
        }

        /// <summary>
        /// Same pipeline shape as TrainClassifier but with a regression trainer and the time in
        /// seconds as the label.
        /// </summary>
        private static (ITransformer model, IDataView schema) TrainRegressor(
            MLContext mlContext,
            List<ActivityPredictionSample> samples,
            SchemaDefinition schemaDefinition,
            int maxIterations,
            float l2Reg,
            float l1Reg)
        {
            // With no usable positive samples, a single synthetic row is used so a regressor and
            // schema still exist to serialize.
            if (samples.Count == 0)
            {
                var dummySample = CreateDummySample();
                // The synthetic arrays have one element each while the schema may demand
                // activityCount elements, so the row is passed to FitVectorsTo with the schema
                // before loading.
                dummySample.FitVectorsTo(schemaDefinition);
                samples = new List<ActivityPredictionSample> { dummySample };
            }

            IDataView dataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);

            // For the synthetic row, both case-feature arrays are non-empty and are always
            // included, so this column set can differ from the classifier's.
            var featureColumns = BuildFeatureColumns(samples);
            // Features is concatenated from the same column names, so a regressor trained on real
            // samples expects the same inputs as the classifier.
            var pipeline = mlContext.Transforms.Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.Regression.Trainers.Sdca(
                    labelColumnName: "TimeUntilTargetSeconds",
                    featureColumnName: "Features",
                    l2Regularization: l2Reg,
                    l1Regularization: l1Reg,
                    maximumNumberOfIterations: maxIterations));

            var model = pipeline.Fit(dataView);
            return (model, dataView);
        }

        /// <summary>
        /// Writes metrics straight onto result. Classification metrics are zeroed for an empty test
        /// set; regression metrics are only assigned when a qualifying positive test sample exists,
        /// and otherwise keep whatever values result already had.
        /// </summary>
        private static void EvaluateModels(
            MLContext mlContext,
            ITransformer classifierModel,
            ITransformer regressorModel,
            List<ActivityPredictionSample> testSamples,
            SchemaDefinition schemaDefinition,
            AlgorithmTrainingResult result)
        {
            // Regression metrics are not reset on this path either.
            if (testSamples.Count == 0)
            {
                result.ClassificationF1 = 0;
                result.ClassificationAccuracy = 0;
                result.ClassificationPrecision = 0;
                result.ClassificationRecall = 0;
                result.ClassificationAUC = 0;
                return;
            }

            // Uses the same fixed-size schema definition so scoring sees vectors of the trained
            // lengths.
            var testDataView = mlContext.Data.LoadFromEnumerable(testSamples, schemaDefinition);

            // Classification metrics
            var classificationScores = classifierModel.Transform(testDataView);
            // Score, Probability and PredictedLabel are the columns the SdcaLogisticRegression
            // trainer adds when transforming.
            var classificationMetrics = mlContext.BinaryClassification.Evaluate(
                classificationScores,
                labelColumnName: "ClassificationLabel",
                scoreColumnName: "Score",
                probabilityColumnName: "Probability",
                predictedLabelColumnName: "PredictedLabel");

            result.ClassificationF1 = classificationMetrics.F1Score;
            result.ClassificationAccuracy = classificationMetrics.Accuracy;
            // Precision and recall are those of the positive class (ClassificationLabel true).
            result.ClassificationPrecision = classificationMetrics.PositivePrecision;
            result.ClassificationRecall = classificationMetrics.PositiveRecall;
            result.ClassificationAUC = classificationMetrics.AreaUnderRocCurve;

            // Regression metrics
            var positiveTestSamples = testSamples
                .Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0)
                .ToList();

            // Same filter as regressor training, so the regressor is scored only on rows of the
            // kind it was fitted to.
            if (positiveTestSamples.Count > 0)
            {
                // Loaded as a separate view because the regressor is evaluated on this filtered
                // subset, not the full test set.
                var regressionTestDataView = mlContext.Data.LoadFromEnumerable(positiveTestSamples, schemaDefinition);
                var regressionScores = regressorModel.Transform(regressionTestDataView);
                var regressionMetrics = mlContext.Regression.Evaluate(
                    regressionScores,
                    labelColumnName: "TimeUntilTargetSeconds",
                    scoreColumnName: "Score");

                // Clamp R-squared to [0, 1] for compatibility with storage
                result.RegressionRSquared = Math.Max(0, Math.Min(1, regressionMetrics.RSquared));
                // MAE and RMSE are in seconds, the unit of the TimeUntilTargetSeconds label.
                result.RegressionMAE = regressionMetrics.MeanAbsoluteError;
                result.RegressionRMSE = regressionMetrics.RootMeanSquaredError;
            }
        }

        /// <summary>
        /// The seven time, count and activity columns are always included. Each case-feature column
        /// is added only when the first sample's array is non-empty: if
        /// samples[0].NumericCaseFeatures is empty, that column is left out even though the schema
        /// declares it with length 1.
        /// </summary>
        private static List<string> BuildFeatureColumns(List<ActivityPredictionSample> samples)
        {
            var featureColumns = new List<string>
            {
                "ElapsedTimeSeconds", "EventCount", "HourOfDay", "DayOfWeek",
                "ActivityOneHot", "ActivityCounts", "TimeSinceFirstOccurrence"
            };

            // Only the first sample is inspected; an empty list yields just the seven base
            // columns.
            if (samples.Count > 0 && samples[0].NumericCaseFeatures.Length > 0)
            {
                featureColumns.Add("NumericCaseFeatures");
            }

            if (samples.Count > 0 && samples[0].CategoricalCaseFeatures.Length > 0)
            {
                featureColumns.Add("CategoricalCaseFeatures");
            }

            return featureColumns;
        }

        /// <summary>
        /// Saving the schema with the model lets a loader recover the expected input columns along
        /// with the transformer chain.
        /// </summary>
        private static byte[] SerializeModel(MLContext mlContext, ITransformer model, DataViewSchema schema)
        {
            using (var stream = new MemoryStream())
            {
                mlContext.Model.Save(model, schema, stream);
                // ToArray copies the whole buffer regardless of the stream's current position, so
                // no rewind is needed after Save.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A positive row with a one-hour time label and a single element in every vector column.
        /// </summary>
        private static ActivityPredictionSample CreateDummySample()
        {
            return new ActivityPredictionSample
            {
                ElapsedTimeSeconds = 0,
                EventCount = 1,
                HourOfDay = 12,
                DayOfWeek = 3,
                ActivityOneHot = new float[] { 1 },
                ActivityCounts = new float[] { 1 },
                TimeSinceFirstOccurrence = new float[] { 0 },
                NumericCaseFeatures = new float[] { 0 },
                CategoricalCaseFeatures = new float[] { 0 },
                ClassificationLabel = true,
                TimeUntilTargetSeconds = 3600
            };
        }

        #endregion
    }
}
