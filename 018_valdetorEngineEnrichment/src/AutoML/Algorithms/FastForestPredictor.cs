/*
 * Trains a pair of ML.NET FastForest models from activity prediction samples: a binary classifier
 * on ClassificationLabel and a regressor on TimeUntilTargetSeconds fitted only to positive samples
 * with a positive time. Train builds one SchemaDefinition that fixes the vector column sizes and
 * hands it to both trainers and to evaluation. It then scores the test samples and saves each
 * model, with its input schema, into byte arrays on the result. Hyperparameters travel as an
 * AlgorithmConfig keyed by the three public string constants, which GetDefaultConfig and
 * GetHyperparameterGrid fill in and Train reads back with the same fallback values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms
{
    /// <summary>
    /// FastForest (Random Forest) implementation for enhanced prediction.
    /// </summary>
    public class FastForestPredictor : IActivityPredictor
    {
        /// <summary>
        /// Keys into AlgorithmConfig.Parameters. Train, GetDefaultConfig and GetHyperparameterGrid
        /// all use these same strings, so changing one changes which stored value Train finds.
        /// </summary>
        public const string NumberOfTrees = "NumberOfTrees";
        public const string NumberOfLeaves = "NumberOfLeaves";
        public const string MinimumExampleCountPerLeaf = "MinimumExampleCountPerLeaf";

        public string AlgorithmName => "FastForest";
        public string Description => "Random Forest ensemble - good baseline with fast training";
        public bool SupportsClassification => true;
        public bool SupportsRegression => true;

        public AlgorithmTrainingResult Train(
            List<ActivityPredictionSample> trainingSamples,
            List<ActivityPredictionSample> testSamples,
            List<string> activityList,
            AlgorithmConfig config,
            int numericFeatureCount,
            int categoricalFeatureSize,
            Action<string> onProgress = null)
        {
            // Started before the try so that the finally block records elapsed time for both
            // successful and failed runs.
            var stopwatch = Stopwatch.StartNew();
            // Sample counts are filled in before training, so they stay on the result even when an
            // exception later sets Success to false.
            var result = new AlgorithmTrainingResult
            {
                TrainingSampleCount = trainingSamples.Count,
                TestSampleCount = testSamples.Count,
                PositiveTrainingSamples = trainingSamples.Count(s => s.IsPositive),
                NegativeTrainingSamples = trainingSamples.Count(s => !s.IsPositive)
            };

            try
            {
                // Get hyperparameters
                var numTrees = config.Get(NumberOfTrees, 100);
                // The fallbacks 100, 20 and 10 equal GetDefaultConfig's values, so a config
                // missing a key trains the same as the default for that key.
                var numLeaves = config.Get(NumberOfLeaves, 20);
                var minExamplesPerLeaf = config.Get(MinimumExampleCountPerLeaf, 10);

                // Create ML context
                var mlContext = new MLContext(seed: 42);

                // Create schema definition with sized vector columns
                var schemaDefinition = CreateSchemaDefinition(activityList.Count, numericFeatureCount, categoricalFeatureSize);

                // Train classifier
                onProgress?.Invoke("Training classifier...");
                // The classifier learns from every training sample, positive and negative. Its
                // data view is kept only so that its schema can be saved with the model. The
                // context's fixed seed makes the forests' random sampling repeatable for the same
                // samples and config.
                var (classifierModel, classifierDataView) = TrainClassifier(
                    mlContext,
                    trainingSamples,
                    schemaDefinition,
                    numTrees,
                    numLeaves,
                    minExamplesPerLeaf);

                // Train regressor (on positive samples only)
                onProgress?.Invoke("Training regressor...");
                // Zero or negative times are dropped here, and EvaluateModels applies the same
                // filter to the test samples.
                var positiveSamples = trainingSamples.Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0).ToList();
                // If the filter leaves nothing, TrainRegressor substitutes a placeholder row
                // rather than fitting an empty set.
                var (regressorModel, regressorDataView) = TrainRegressor(
                    mlContext,
                    positiveSamples,
                    schemaDefinition,
                    numTrees,
                    numLeaves,
                    minExamplesPerLeaf);

                // Evaluate on test set
                onProgress?.Invoke("Evaluating models...");
                EvaluateModels(mlContext, classifierModel, regressorModel, testSamples, schemaDefinition, result);

                // Serialize models
                result.ClassifierModelBytes = SerializeModel(mlContext, classifierModel, classifierDataView.Schema);
                // Each model is saved with the schema of the data view it was trained on, which
                // for the regressor may be the placeholder's data view.
                result.RegressorModelBytes = SerializeModel(mlContext, regressorModel, regressorDataView.Schema);

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Any failure in fitting, evaluation or serialization lands here. The message is
                // logged and copied to the result instead of being rethrown, so callers must check
                // Success.
                valdetor.SuperLogging.Log.Warning($"FastForestPredictor: Training failed: {ex.Message}");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }
            finally
            {
                stopwatch.Stop();
                result.TrainingTime = stopwatch.Elapsed;
            }

            return result;
        }

        /// <summary>
        /// The values equal the fallbacks Train uses when a key is absent from a config.
        /// </summary>
        public AlgorithmConfig GetDefaultConfig()
        {
            return new AlgorithmConfig
            {
                Parameters = new Dictionary<string, object>
                {
                    { NumberOfTrees, 100 },
                    { NumberOfLeaves, 20 },
                    { MinimumExampleCountPerLeaf, 10 }
                }
            };
        }

        /// <summary>
        /// Returns the full Cartesian product of the three value lists. Low gives 2×2×1 = 4
        /// configs, Medium 3×3×2 = 18 and High 4×4×3 = 48. Any other intensity value falls back to
        /// the Medium lists.
        /// </summary>
        public AlgorithmConfig[] GetHyperparameterGrid(SearchIntensity searchIntensity = SearchIntensity.Medium)
        {
            var configs = new List<AlgorithmConfig>();

            int[] treeCounts = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 50, 100 },
                SearchIntensity.Medium => new[] { 50, 100, 200 },
                SearchIntensity.High => new[] { 50, 100, 200, 300 },
                _ => new[] { 50, 100, 200 }
            };

            int[] leafCounts = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 10, 20 },
                SearchIntensity.Medium => new[] { 10, 20, 30 },
                SearchIntensity.High => new[] { 10, 20, 30, 50 },
                _ => new[] { 10, 20, 30 }
            };

            int[] minExamples = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 10 },
                SearchIntensity.Medium => new[] { 5, 10 },
                SearchIntensity.High => new[] { 5, 10, 20 },
                _ => new[] { 5, 10 }
            };

            // The loops nest trees, then leaves, then minimum examples, so the minimum-example
            // value changes fastest. Medium starts (50,10,5), (50,10,10), (50,20,5).
            foreach (var trees in treeCounts)
            {
                foreach (var leaves in leafCounts)
                {
                    foreach (var minEx in minExamples)
                    {
                        configs.Add(new AlgorithmConfig
                        {
                            Parameters = new Dictionary<string, object>
                            {
                                { NumberOfTrees, trees },
                                { NumberOfLeaves, leaves },
                                { MinimumExampleCountPerLeaf, minEx }
                            }
                        });
                    }
                }
            }

            return configs.ToArray();
        }

        /// <summary>
        /// Starts from the schema inferred from ActivityPredictionSample and replaces the array
        /// columns with fixed-size float vectors. The three per-activity vectors take the activity
        /// count. The case feature vectors are held to at least 1, since a size of 0 would declare
        /// a variable-length vector.
        /// </summary>
        private static SchemaDefinition CreateSchemaDefinition(int activityCount, int numericFeatureCount, int categoricalFeatureSize)
        {
            var schemaDefinition = SchemaDefinition.Create(typeof(ActivityPredictionSample));

            // Override vector columns with their fixed sizes
            schemaDefinition["ActivityOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityCount);
            schemaDefinition["ActivityCounts"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityCount);
            schemaDefinition["TimeSinceFirstOccurrence"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityCount);
            schemaDefinition["NumericCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, numericFeatureCount));
            schemaDefinition["CategoricalCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, categoricalFeatureSize));

            return schemaDefinition;
        }

        /// <summary>
        /// Concatenates the scalar and vector feature columns into Features and fits a binary
        /// FastForest on ClassificationLabel. Returns the fitted pipeline together with the
        /// training data view, whose schema SerializeModel saves.
        /// </summary>
        private static (ITransformer, IDataView) TrainClassifier(
            MLContext mlContext,
            List<ActivityPredictionSample> samples,
            SchemaDefinition schemaDefinition,
            int numTrees,
            int numLeaves,
            int minExamplesPerLeaf)
        {
            var dataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);

            // Build feature column list
            var featureColumns = BuildFeatureColumns(samples);

            var pipeline = mlContext.Transforms.Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.BinaryClassification.Trainers.FastForest(
                    labelColumnName: "ClassificationLabel",
                    featureColumnName: "Features",
                    numberOfLeaves: numLeaves,
                    numberOfTrees: numTrees,
                    minimumExampleCountPerLeaf: minExamplesPerLeaf));

            var model = pipeline.Fit(dataView);
            return (model, dataView);
        }

        /// <summary>
        /// Same pipeline shape as TrainClassifier, but with a regression FastForest labelled by
        /// TimeUntilTargetSeconds. When the placeholder is used, the model is fitted to one row
        /// labelled 3600 seconds.
        /// </summary>
        private static (ITransformer, IDataView) TrainRegressor(
            MLContext mlContext,
            List<ActivityPredictionSample> samples,
            SchemaDefinition schemaDefinition,
            int numTrees,
            int numLeaves,
            int minExamplesPerLeaf)
        {
            // If no positive samples, create a dummy sample to make the model valid
            if (samples.Count == 0)
            {
                // With an empty list the trainer cannot fit, so a single placeholder row keeps a
                // regressor model to serialize. Its vectors are sized to the schema so that
                // loading succeeds for any activity count.
                var dummy = CreateDummySample();
                dummy.FitVectorsTo(schemaDefinition);
                samples = new List<ActivityPredictionSample> { dummy };
            }

            var dataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);

            // Build feature column list
            var featureColumns = BuildFeatureColumns(samples);

            var pipeline = mlContext.Transforms.Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.Regression.Trainers.FastForest(
                    labelColumnName: "TimeUntilTargetSeconds",
                    featureColumnName: "Features",
                    numberOfLeaves: numLeaves,
                    numberOfTrees: numTrees,
                    minimumExampleCountPerLeaf: minExamplesPerLeaf));

            var model = pipeline.Fit(dataView);
            return (model, dataView);
        }

        /// <summary>
        /// Fills classification metrics from every test sample and regression metrics from the
        /// qualifying positives. It reuses the training schema, so test rows get the same vector
        /// sizes as training rows.
        /// </summary>
        private static void EvaluateModels(
            MLContext mlContext,
            ITransformer classifierModel,
            ITransformer regressorModel,
            List<ActivityPredictionSample> testSamples,
            SchemaDefinition schemaDefinition,
            AlgorithmTrainingResult result)
        {
            // With no test samples, all five classification metrics are zeroed and the regression
            // metrics are left untouched.
            if (testSamples.Count == 0)
            {
                result.ClassificationF1 = 0;
                result.ClassificationAccuracy = 0;
                result.ClassificationPrecision = 0;
                result.ClassificationRecall = 0;
                result.ClassificationAUC = 0;
                return;
            }

            var testDataView = mlContext.Data.LoadFromEnumerable(testSamples, schemaDefinition);

            // Evaluate classifier
            var classifierPredictions = classifierModel.Transform(testDataView);
            // The non-calibrated evaluator needs only the score and predicted label, not a
            // probability column, and still yields F1, accuracy, precision, recall and AUC.
            var classifierMetrics = mlContext.BinaryClassification.EvaluateNonCalibrated(classifierPredictions, labelColumnName: "ClassificationLabel");

            result.ClassificationF1 = classifierMetrics.F1Score;
            result.ClassificationAccuracy = classifierMetrics.Accuracy;
            result.ClassificationPrecision = classifierMetrics.PositivePrecision;
            result.ClassificationRecall = classifierMetrics.PositiveRecall;
            result.ClassificationAUC = classifierMetrics.AreaUnderRocCurve;

            // Evaluate regressor
            var positiveTestSamples = testSamples.Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0).ToList();
            // If no test sample is a positive with a positive time, the regression metrics keep
            // whatever values the result already held.
            if (positiveTestSamples.Count > 0)
            {
                var regressorDataView = mlContext.Data.LoadFromEnumerable(positiveTestSamples, schemaDefinition);
                var regressorPredictions = regressorModel.Transform(regressorDataView);
                var regressorMetrics = mlContext.Regression.Evaluate(regressorPredictions, labelColumnName: "TimeUntilTargetSeconds");

                // R-squared falls below 0 when predictions are worse than the mean, so it is
                // clamped into 0 to 1; for example, −0.4 is stored as 0. MAE and RMSE are stored
                // as reported, in seconds.
                result.RegressionRSquared = Math.Max(0, Math.Min(1, regressorMetrics.RSquared));
                result.RegressionMAE = regressorMetrics.MeanAbsoluteError;
                result.RegressionRMSE = regressorMetrics.RootMeanSquaredError;
            }
        }

        /// <summary>
        /// The seven scalar and per-activity columns are always included. Each case feature vector
        /// is added only when the first sample's array is non-empty, so an empty list or an empty
        /// first array leaves it out of Features.
        /// </summary>
        private static List<string> BuildFeatureColumns(List<ActivityPredictionSample> samples)
        {
            var columns = new List<string>
            {
                "ElapsedTimeSeconds",
                "EventCount",
                "HourOfDay",
                "DayOfWeek",
                "ActivityOneHot",
                "ActivityCounts",
                "TimeSinceFirstOccurrence"
            };

            if (samples.Count > 0 && samples[0].NumericCaseFeatures.Length > 0)
            {
                columns.Add("NumericCaseFeatures");
            }

            if (samples.Count > 0 && samples[0].CategoricalCaseFeatures.Length > 0)
            {
                columns.Add("CategoricalCaseFeatures");
            }

            return columns;
        }

        /// <summary>
        /// Writes the model and its input schema to an in-memory stream and returns the stream's
        /// bytes as a new array, and the stream is disposed afterwards.
        /// </summary>
        private static byte[] SerializeModel(MLContext mlContext, ITransformer model, DataViewSchema schema)
        {
            using (var stream = new MemoryStream())
            {
                mlContext.Model.Save(model, schema, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Builds a positive row with a one-hour time label and length-1 arrays. TrainRegressor
        /// resizes the arrays to the schema before use.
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
                TimeSinceFirstOccurrence = new float[1],
                NumericCaseFeatures = new float[1],
                CategoricalCaseFeatures = new float[1],
                ClassificationLabel = true,
                TimeUntilTargetSeconds = 3600
            };
        }
    }
}
