/*
 * Trains two FastTree models from the same sample lists: a binary classifier on every training
 * sample, which predicts ClassificationLabel, and a regressor on only the positive samples with a
 * positive TimeUntilTargetSeconds, which predicts that time. Both share one seeded MLContext and
 * one schema definition that fixes the length of each vector column, so fitting, evaluating and
 * saving all see the same column shapes. Train reads hyperparameters from the config, fits the
 * classifier and then the regressor, evaluates both on the test samples, and serializes each with
 * its training schema into the result. Any exception turns the result into a failure; the elapsed
 * time is recorded either way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Trainers.FastTree;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms
{
    /// <summary>
    /// FastTree predictor using binary classification with probability calibration.
    /// Trains a FastTree binary classifier with probability calibration for activation confidence,
    /// plus a separate FastTree regressor for time-to-event estimation.
    /// </summary>
    public class FastTreePredictor : IActivityPredictor
    {
        /// <summary>
        /// Parameter keys used by AlgorithmConfig. Train, GetDefaultConfig and
        /// GetHyperparameterGrid all read or write these same strings, so changing one changes
        /// which stored value Train picks up.
        /// </summary>
        public const string NumberOfLeaves = "NumberOfLeaves";
        public const string MinimumExampleCountPerLeaf = "MinimumExampleCountPerLeaf";
        public const string LearningRate = "LearningRate";
        public const string NumberOfTrees = "NumberOfTrees";

        public string AlgorithmName => "FastTree";
        public string Description => "Gradient boosted trees - good accuracy with interpretable feature importance";
        public bool SupportsClassification => true;
        public bool SupportsRegression => true;

        /// <summary>
        /// Sample counts are filled in before the try block, so a failed result still reports them.
        /// PositiveTrainingSamples plus NegativeTrainingSamples always equals TrainingSampleCount.
        /// </summary>
        public AlgorithmTrainingResult Train(
            List<ActivityPredictionSample> trainingSamples,
            List<ActivityPredictionSample> testSamples,
            List<string> activityList,
            AlgorithmConfig config,
            int numericFeatureCount,
            int categoricalFeatureSize,
            Action<string> onProgress = null)
        {
            var stopwatch = Stopwatch.StartNew();
            var result = new AlgorithmTrainingResult
            {
                TrainingSampleCount = trainingSamples.Count,
                TestSampleCount = testSamples.Count,
                PositiveTrainingSamples = trainingSamples.Count(s => s.IsPositive),
                NegativeTrainingSamples = trainingSamples.Count(s => !s.IsPositive)
            };

            try
            {
                // Get converts stored values with Convert.ChangeType, so a long 50 still reads as
                // the int 50. A missing or unconvertible value falls back to the literal here, and
                // these fallbacks match GetDefaultConfig.
                var numLeaves = config.Get(NumberOfLeaves, 20);
                var minExamplesPerLeaf = config.Get(MinimumExampleCountPerLeaf, 10);
                var learningRate = config.Get(LearningRate, 0.2);
                var numTrees = config.Get(NumberOfTrees, 100);

                // The fixed seed makes random choices drawn from this context repeat between runs,
                // so grid configurations trained on the same data can be compared.
                var mlContext = new Microsoft.ML.MLContext(seed: 42);

                // Create schema definition with fixed-size vectors for activity features
                var schemaDefinition = CreateSchemaDefinition(
                    activityList.Count, numericFeatureCount, categoricalFeatureSize);

                // ========== CLASSIFICATION MODEL ==========
                onProgress?.Invoke("Training FastTree classifier...");
                // The data view is returned with the model because its schema is saved alongside
                // the model in SerializeModel.
                var (classifierModel, classifierDataView) = TrainClassifier(
                    mlContext,
                    trainingSamples,
                    schemaDefinition,
                    numLeaves,
                    minExamplesPerLeaf,
                    learningRate,
                    numTrees);

                // ========== REGRESSION MODEL ==========
                onProgress?.Invoke("Training FastTree regressor...");
                // Only positive samples with a time above zero train the regressor. For example, a
                // positive sample with TimeUntilTargetSeconds 0 is left out, and so is every
                // negative sample.
                var positiveSamples = trainingSamples
                    .Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0)
                    .ToList();

                // If the filter leaves nothing, TrainRegressor substitutes a single dummy sample,
                // so this call still returns a model that can be saved.
                var (regressorModel, regressorDataView) = TrainRegressor(
                    mlContext,
                    positiveSamples,
                    schemaDefinition,
                    numLeaves,
                    minExamplesPerLeaf,
                    learningRate,
                    numTrees);

                // ========== EVALUATE MODELS ==========
                onProgress?.Invoke("Evaluating FastTree models...");
                // EvaluateModels writes its metrics straight into result, so it must run after
                // both models are fitted.
                EvaluateModels(
                    mlContext,
                    classifierModel,
                    regressorModel,
                    testSamples,
                    schemaDefinition,
                    result);

                // Save models
                result.ClassifierModelBytes = SerializeModel(mlContext, classifierModel, classifierDataView.Schema);
                // Each model is saved with the schema of the data view it was fitted on. A
                // consumer that loads these bytes therefore gets back the same fixed vector
                // lengths.
                result.RegressorModelBytes = SerializeModel(mlContext, regressorModel, regressorDataView.Schema);

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged and stored; the result keeps the sample
                // counts set earlier.
                valdetor.SuperLogging.Log.Warning($"FastTreePredictor: Training failed: {ex.Message}");
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }

            // The stopwatch is stopped after the try/catch, so TrainingTime also covers runs that
            // failed.
            stopwatch.Stop();
            result.TrainingTime = stopwatch.Elapsed;
            return result;
        }

        /// <summary>
        /// These values match the fallbacks Train uses when a key is missing.
        /// </summary>
        public AlgorithmConfig GetDefaultConfig()
        {
            return new AlgorithmConfig
            {
                Parameters = new Dictionary<string, object>
                {
                    { NumberOfLeaves, 20 },
                    { MinimumExampleCountPerLeaf, 10 },
                    { LearningRate, 0.2 },
                    { NumberOfTrees, 100 }
                }
            };
        }

        /// <summary>
        /// Returns the full cross product of the three lists, with MinimumExampleCountPerLeaf fixed
        /// at 10. That gives Low 2×1×1 = 2 configs, Medium 3×2×2 = 12 and High 4×4×3 = 48; any
        /// other enum value gets the Medium lists.
        /// </summary>
        public AlgorithmConfig[] GetHyperparameterGrid(SearchIntensity searchIntensity = SearchIntensity.Medium)
        {
            var configs = new List<AlgorithmConfig>();

            // Grids scaled by search intensity
            int[] numLeaves = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 20, 50 },
                SearchIntensity.Medium => new[] { 10, 20, 50 },
                SearchIntensity.High => new[] { 10, 20, 50, 100 },
                _ => new[] { 10, 20, 50 }
            };

            double[] learningRates = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 0.2 },
                SearchIntensity.Medium => new[] { 0.1, 0.2 },
                SearchIntensity.High => new[] { 0.05, 0.1, 0.2, 0.3 },
                _ => new[] { 0.1, 0.2 }
            };

            int[] numTreesList = searchIntensity switch
            {
                SearchIntensity.Low => new[] { 100 },
                SearchIntensity.Medium => new[] { 50, 100 },
                SearchIntensity.High => new[] { 50, 100, 200 },
                _ => new[] { 50, 100 }
            };

            // Generate grid (3 x 2 x 2 = 12 for medium)
            foreach (var leaves in numLeaves)
            {
                // Leaves vary slowest and tree count fastest. For Medium, the first three configs
                // are (10, 0.1, 50), (10, 0.1, 100) and (10, 0.2, 50).
                foreach (var lr in learningRates)
                {
                    foreach (var nt in numTreesList)
                    {
                        configs.Add(new AlgorithmConfig
                        {
                            Parameters = new Dictionary<string, object>
                            {
                                { NumberOfLeaves, leaves },
                                { LearningRate, lr },
                                { NumberOfTrees, nt },
                                { MinimumExampleCountPerLeaf, 10 }
                            }
                        });
                    }
                }
            }

            return configs.ToArray();
        }

        /// <summary>
        /// SchemaDefinition.Create infers columns from the properties of ActivityPredictionSample,
        /// with array properties as vectors of unknown length. The overrides below give them fixed
        /// lengths. Sample arrays loaded through this schema must match those lengths.
        /// </summary>
        private static SchemaDefinition CreateSchemaDefinition(int activityCount, int numericFeatureCount, int categoricalFeatureSize)
        {
            // Using Direction.Both to ensure both read and write capabilities for all fields
            var schemaDefinition = SchemaDefinition.Create(typeof(ActivityPredictionSample), SchemaDefinition.Direction.Both);

            // Set fixed-size vectors for activity features (required by FastTree trainers)
            schemaDefinition["ActivityOneHot"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityCount);
            // All three activity vectors have one slot per entry in activityList, so every sample
            // must be built against the same activity list.
            schemaDefinition["ActivityCounts"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityCount);
            schemaDefinition["TimeSinceFirstOccurrence"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, activityCount);
            // Math.Max keeps the vector length at least 1. For example, numericFeatureCount 0
            // gives a length-1 column, which matches the length-1 arrays in the dummy sample.
            schemaDefinition["NumericCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, numericFeatureCount));
            schemaDefinition["CategoricalCaseFeatures"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, categoricalFeatureSize));

            return schemaDefinition;
        }

        private static (ITransformer model, IDataView dataView) TrainClassifier(
            Microsoft.ML.MLContext mlContext,
            List<ActivityPredictionSample> samples,
            SchemaDefinition schemaDefinition,
            int numLeaves,
            int minExamplesPerLeaf,
            double learningRate,
            int numTrees)
        {
            // Loading is lazy, so an array whose length differs from the schema surfaces as an
            // error when Fit reads the data, and Train then reports a failure.
            var dataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);

            // The case-feature columns are included only when the first sample's arrays are
            // non-empty, as BuildFeatureColumns decides.
            var featureColumns = BuildFeatureColumns(samples);

            // Use calibrated FastTree binary classification
            var pipeline = mlContext.Transforms
                .Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.BinaryClassification.Trainers.FastTree(
                    labelColumnName: "ClassificationLabel",
                    featureColumnName: "Features",
                    numberOfLeaves: numLeaves,
                    numberOfTrees: numTrees,
                    minimumExampleCountPerLeaf: minExamplesPerLeaf,
                    learningRate: learningRate));

            // Fit trains the concatenation step and the FastTree trainer together. The returned
            // transformer expects input columns with the same names and lengths.
            var model = pipeline.Fit(dataView);
            return (model, dataView);
        }

        private static (ITransformer model, IDataView dataView) TrainRegressor(
            Microsoft.ML.MLContext mlContext,
            List<ActivityPredictionSample> samples,
            SchemaDefinition schemaDefinition,
            int numLeaves,
            int minExamplesPerLeaf,
            double learningRate,
            int numTrees)
        {
            // An empty list is replaced by one synthetic sample so Fit has data and a regressor
            // can still be serialized. The dummy goes through FitVectorsTo with the schema before
            // loading. Because its case arrays have length 1, BuildFeatureColumns then includes
            // both case-feature columns.
            if (samples.Count == 0)
            {
                var dummy = CreateDummySample();
                dummy.FitVectorsTo(schemaDefinition);
                samples = new List<ActivityPredictionSample> { dummy };
            }

            var dataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);
            var featureColumns = BuildFeatureColumns(samples);

            var regressionPipeline = mlContext.Transforms
                .Concatenate("Features", featureColumns.ToArray())
                .Append(mlContext.Regression.Trainers.FastTree(
                    labelColumnName: "TimeUntilTargetSeconds",
                    featureColumnName: "Features",
                    numberOfLeaves: numLeaves,
                    numberOfTrees: numTrees,
                    minimumExampleCountPerLeaf: minExamplesPerLeaf,
                    learningRate: learningRate));

            var model = regressionPipeline.Fit(dataView);
            return (model, dataView);
        }

        private static void EvaluateModels(
            Microsoft.ML.MLContext mlContext,
            ITransformer classifierModel,
            ITransformer regressorModel,
            List<ActivityPredictionSample> testSamples,
            SchemaDefinition schemaDefinition,
            AlgorithmTrainingResult result)
        {
            // With no test samples, the classification metrics are zeroed and the regression
            // metrics keep their default 0.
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

            // Classification evaluation - using calibrated metrics
            var classPredictions = classifierModel.Transform(testDataView);
            // Only the label column is named, so the evaluator uses its default output column
            // names from the binary FastTree pipeline.
            var classMetrics = mlContext.BinaryClassification.Evaluate(
                classPredictions, "ClassificationLabel");

            result.ClassificationF1 = classMetrics.F1Score;
            result.ClassificationAccuracy = classMetrics.Accuracy;
            result.ClassificationPrecision = classMetrics.PositivePrecision;
            result.ClassificationRecall = classMetrics.PositiveRecall;
            result.ClassificationAUC = classMetrics.AreaUnderRocCurve;

            // Regression evaluation
            var positiveSamples = testSamples
                .Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0)
                .ToList();

            // The regression test set uses the same filter as regressor training. If no test
            // sample passes it, MAE, RMSE and R² stay 0.
            if (positiveSamples.Count > 0)
            {
                var regTestDataView = mlContext.Data.LoadFromEnumerable(positiveSamples, schemaDefinition);
                var regPredictions = regressorModel.Transform(regTestDataView);
                // R² can be negative when predictions are worse than the mean. It is clamped into
                // [0, 1], so -0.3 is stored as 0, while MAE and RMSE are stored as they are, in
                // seconds.
                var regMetrics = mlContext.Regression.Evaluate(regPredictions, "TimeUntilTargetSeconds", "Score");

                // Clamp R² to valid range
                result.RegressionRSquared = Math.Max(0, Math.Min(1, regMetrics.RSquared));
                result.RegressionMAE = regMetrics.MeanAbsoluteError;
                result.RegressionRMSE = regMetrics.RootMeanSquaredError;
            }
        }

        /// <summary>
        /// Four scalar columns and the three activity vectors are always used. The two case-feature
        /// vectors are added only when samples[0] has a non-empty array, so the first sample alone
        /// decides, and an empty list omits both.
        /// </summary>
        private static List<string> BuildFeatureColumns(List<ActivityPredictionSample> samples)
        {
            return new List<string>
            {
                nameof(ActivityPredictionSample.ElapsedTimeSeconds),
                nameof(ActivityPredictionSample.EventCount),
                nameof(ActivityPredictionSample.HourOfDay),
                nameof(ActivityPredictionSample.DayOfWeek),
                nameof(ActivityPredictionSample.ActivityOneHot),
                nameof(ActivityPredictionSample.ActivityCounts),
                nameof(ActivityPredictionSample.TimeSinceFirstOccurrence)
            }
            .Concat(samples.Count > 0 && samples[0].NumericCaseFeatures.Length > 0
                ? new[] { nameof(ActivityPredictionSample.NumericCaseFeatures) }
                : new string[0])
            .Concat(samples.Count > 0 && samples[0].CategoricalCaseFeatures.Length > 0
                ? new[] { nameof(ActivityPredictionSample.CategoricalCaseFeatures) }
                : new string[0])
            .ToList();
        }

        /// <summary>
        /// Model.Save writes the model and its input schema into the memory stream, and ToArray
        /// copies the written bytes out before the stream is disposed.
        /// </summary>
        private static byte[] SerializeModel(Microsoft.ML.MLContext mlContext, ITransformer model, DataViewSchema schema)
        {
            using var ms = new MemoryStream();
            mlContext.Model.Save(model, schema, ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Fixed placeholder values with every vector of length 1, a true label and a target time
        /// of 3600 seconds, so it passes the regressor's positive-time rule.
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
