/*
 * Trains two LightGBM models on the same sample type and returns their test metrics and saved
 * bytes in one result. The first is a binary classifier and the second is a regressor for time
 * until the target. Train reads four hyperparameters with fallbacks and builds one schema that
 * fixes every vector column's length. It then trains the classifier on all training samples and
 * the regressor on positive samples with a positive time. Both models are evaluated and serialized
 * through a single MLContext seeded with 42. GetHyperparameterGrid returns the Cartesian product
 * of per-intensity value lists for the same four keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Trainers.LightGbm;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms
{
	/// <summary>
	/// LightGBM gradient boosting predictor.
	/// Uses both Binary Classification and Regression trainers for dual-model prediction.
	/// LightGBM is typically the best-performing algorithm for large datasets.
	/// </summary>
	public class LightGbmPredictor : IActivityPredictor
	{
		/// <summary>
		/// Configuration key for number of leaves parameter.
		/// </summary>
		public const string NumberOfLeaves = "NumberOfLeaves";

		/// <summary>
		/// Configuration key for minimum example count per leaf.
		/// </summary>
		public const string MinimumExampleCountPerLeaf = "MinimumExampleCountPerLeaf";

		/// <summary>
		/// Configuration key for learning rate.
		/// </summary>
		public const string LearningRate = "LearningRate";

		/// <summary>
		/// Configuration key for number of iterations.
		/// </summary>
		public const string NumberOfIterations = "NumberOfIterations";

		/// <inheritdoc />
		public string AlgorithmName => "LightGBM";

		/// <inheritdoc />
		public string Description => "Gradient boosting - typically best accuracy on large datasets";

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
			Action<string> onProgress = null)
		{
			// The stopwatch spans counting, training, evaluation and serialization, and it is
			// stopped after the catch, so a failed run still reports its elapsed time.
			var sw = Stopwatch.StartNew();
			// Counts are taken before the try block; positive and negative counts are split on
			// IsPositive, so together they equal TrainingSampleCount.
			var result = new AlgorithmTrainingResult
			{
				TrainingSampleCount = trainingSamples.Count,
				TestSampleCount = testSamples.Count,
				PositiveTrainingSamples = trainingSamples.Count(s => s.IsPositive),
				NegativeTrainingSamples = trainingSamples.Count(s => !s.IsPositive)
			};

			try
			{
				// Get configuration parameters
				int numLeaves = config.Get(NumberOfLeaves, 31);
				// Fallback values match GetDefaultConfig (31 leaves, 20 per leaf, 0.1 rate, 100
				// iterations), so a config missing a key trains like the default config.
				int minExamplesPerLeaf = config.Get(MinimumExampleCountPerLeaf, 20);
				double learningRate = config.Get(LearningRate, 0.1);
				int numIterations = config.Get(NumberOfIterations, 100);

				// Train binary classifier (with calibration for probabilities)
				// IMPORTANT: Both binary classifier AND regressor are in scope here
				var mlContext = new MLContext(seed: 42);

				// Create schema definition to specify single-number output for numeric features
				var schemaDefinition = CreateSchemaDefinition(
					activityList.Count,
					numericFeatureCount,
					categoricalFeatureSize);

				// The progress callback is optional; when it is null, no messages are sent and
				// training proceeds the same way.
				if (onProgress != null)
					onProgress("Training LightGBM classifier...");

				// The loaded training view is returned alongside the model because its schema is
				// needed later when the model is saved.
				var (binaryModel, trainDataView) = TrainClassifier(
					mlContext,
					trainingSamples,
					schemaDefinition,
					numLeaves,
					minExamplesPerLeaf,
					learningRate,
					numIterations);

				// Train regressor model (survival analysis) - using SAME mlContext
				if (onProgress != null)
					onProgress("Training LightGBM regressor...");

				// Only positive samples with a time above zero teach the regressor; a positive
				// sample with time 0 is dropped. If none remain, TrainRegressor trains on a single
				// placeholder row instead of failing.
				var positiveSamples = trainingSamples.Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0).ToList();
				var (regressorModel, regressorTrainView) = TrainRegressor(
					mlContext,
					positiveSamples,
					schemaDefinition,
					numLeaves,
					minExamplesPerLeaf,
					learningRate,
					numIterations);

				// Evaluate BOTH models on test data - using SAME mlContext
				if (onProgress != null)
					onProgress("Evaluating LightGBM models...");

				// EvaluateModels writes its metrics straight into result, so metrics can be
				// present even if serialization below throws.
				EvaluateModels(
					mlContext,
					binaryModel,
					regressorModel,
					testSamples,
					schemaDefinition,
					result);

				// Serialize both trained models for later use
				result.ClassifierModelBytes = SerializeModel(mlContext, binaryModel, trainDataView.Schema);
				// Each model is saved with the schema of the view it was fitted on, so loading the
				// bytes expects that same input shape.
				result.RegressorModelBytes = SerializeModel(mlContext, regressorModel, regressorTrainView.Schema);

				// Success is set only after both models are trained, evaluated and serialized
				// without an exception.
				result.Success = true;
			}
			catch (Exception ex)
			{
				// On failure the exception message goes to both the log and the result. The sample
				// counts and any metrics already written stay in the result.
				valdetor.SuperLogging.Log.Warning($"LightGbmPredictor: Training failed: {ex.Message}");
				result.Success = false;
				result.ErrorMessage = ex.Message;
			}

			sw.Stop();
			result.TrainingTime = sw.Elapsed;
			return result;
		}

		/// <inheritdoc />
		public AlgorithmConfig GetDefaultConfig()
		{
			// These values are the same fallbacks Train uses when a key is absent.
			return new AlgorithmConfig
			{
				Parameters = new Dictionary<string, object>
				{
					[NumberOfLeaves] = 31,
					[MinimumExampleCountPerLeaf] = 20,
					[LearningRate] = 0.1,
					[NumberOfIterations] = 100
				}
			};
		}

		/// <inheritdoc />
		public AlgorithmConfig[] GetHyperparameterGrid(SearchIntensity searchIntensity = SearchIntensity.Medium)
		{
			// Grid sizes are Low 2×1×1×1 = 2, Medium 3×2×2×2 = 24 and High 4×4×4×3 = 192 configs.
			// Any other intensity falls to the default arms, which equal Medium.
			var configs = new List<AlgorithmConfig>();

			// LightGBM is typically the best, so search a wider range
			int[] numLeavesValues = searchIntensity switch
			{
				SearchIntensity.Low => [31, 63],
				SearchIntensity.Medium => [15, 31, 63],
				SearchIntensity.High => [15, 31, 63, 127],
				_ => [15, 31, 63]
			};

			double[] learningRateValues = searchIntensity switch
			{
				SearchIntensity.Low => [0.1],
				SearchIntensity.Medium => [0.05, 0.1],
				SearchIntensity.High => [0.01, 0.05, 0.1, 0.2],
				_ => [0.05, 0.1]
			};

			int[] iterationValues = searchIntensity switch
			{
				SearchIntensity.Low => [100],
				SearchIntensity.Medium => [100, 200],
				SearchIntensity.High => [50, 100, 200, 300],
				_ => [100, 200]
			};

			int[] minExamplesValues = searchIntensity switch
			{
				SearchIntensity.Low => [20],
				SearchIntensity.Medium => [10, 20],
				SearchIntensity.High => [5, 10, 20],
				_ => [10, 20]
			};

			// Leaves vary slowest and minimum examples fastest. With Medium the first two configs
			// are 15 leaves, 0.05 rate, 100 iterations, then 10 and 20 minimum examples.
			foreach (var numLeaves in numLeavesValues)
			{
				foreach (var learningRate in learningRateValues)
				{
					foreach (var iterations in iterationValues)
					{
						foreach (var minExamples in minExamplesValues)
						{
							configs.Add(new AlgorithmConfig
							{
								Parameters = new Dictionary<string, object>
								{
									[NumberOfLeaves] = numLeaves,
									[LearningRate] = learningRate,
									[NumberOfIterations] = iterations,
									[MinimumExampleCountPerLeaf] = minExamples
								}
							});
						}
					}
				}
			}

			return configs.ToArray();
		}

		/// <summary>
		/// Creates schema definition with single-number output for numeric feature vectors.
		/// </summary>
		private static SchemaDefinition CreateSchemaDefinition(
			int activityCount,
			int numericFeatureCount,
			int categoricalFeatureSize)
		{
			// Array properties on the sample type carry no length, so each vector column is given
			// a fixed single-precision size here. Activity vectors all use the activity count.
			var schemaDefinition = SchemaDefinition.Create(typeof(ActivityPredictionSample));

			// Configure all direction-aware arrays for single-number output
			schemaDefinition[nameof(ActivityPredictionSample.ActivityOneHot)].ColumnType =
				new VectorDataViewType(NumberDataViewType.Single, activityCount);
			schemaDefinition[nameof(ActivityPredictionSample.ActivityCounts)].ColumnType =
				new VectorDataViewType(NumberDataViewType.Single, activityCount);
			schemaDefinition[nameof(ActivityPredictionSample.TimeSinceFirstOccurrence)].ColumnType =
				new VectorDataViewType(NumberDataViewType.Single, activityCount);
			// Math.Max keeps case-feature vectors at least one slot wide; for example, a
			// numericFeatureCount of 0 still declares a size-1 vector.
			schemaDefinition[nameof(ActivityPredictionSample.NumericCaseFeatures)].ColumnType =
				new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, numericFeatureCount));
			schemaDefinition[nameof(ActivityPredictionSample.CategoricalCaseFeatures)].ColumnType =
				new VectorDataViewType(NumberDataViewType.Single, Math.Max(1, categoricalFeatureSize));

			return schemaDefinition;
		}

		/// <summary>
		/// Loads every training sample, concatenates the chosen feature columns into "Features" and
		/// fits a LightGBM binary classifier on ClassificationLabel. It returns the fitted
		/// transformer and the loaded view.
		/// </summary>
		private static (ITransformer ClassifierModel, IDataView TrainDataView) TrainClassifier(
			MLContext mlContext,
			List<ActivityPredictionSample> samples,
			SchemaDefinition schemaDefinition,
			int numLeaves,
			int minExamplesPerLeaf,
			double learningRate,
			int numIterations)
		{
			// Load data with schema definition and NO filtering
			// Include ALL samples - both positive and negative - for probability calibration
			var trainDataView = mlContext.Data.LoadFromEnumerable(samples, schemaDefinition);

			// Build feature columns
			var featureColumns = BuildFeatureColumns(samples);

			// Create pipeline: concatenate features -> train LightGBM binary classifier
			var pipeline = mlContext.Transforms
				.Concatenate("Features", featureColumns.ToArray())
				.Append(mlContext.BinaryClassification.Trainers.LightGbm(
					labelColumnName: "ClassificationLabel",
					featureColumnName: "Features",
					exampleWeightColumnName: null,
					numberOfLeaves: numLeaves,
					minimumExampleCountPerLeaf: minExamplesPerLeaf,
					learningRate: learningRate,
					numberOfIterations: numIterations));

			// Fitting runs the concatenation and the boosting with the given leaves, per-leaf
			// minimum, learning rate and iteration count.
			var classifierModel = pipeline.Fit(trainDataView);
			return (classifierModel, trainDataView);
		}

		/// <summary>
		/// Mirrors TrainClassifier but fits a LightGBM regressor whose label is
		/// TimeUntilTargetSeconds. It uses the same feature columns and hyperparameters.
		/// </summary>
		private static (ITransformer RegressorModel, IDataView TrainDataView) TrainRegressor(
			MLContext mlContext,
			List<ActivityPredictionSample> samples,
			SchemaDefinition schemaDefinition,
			int numLeaves,
			int minExamplesPerLeaf,
			double learningRate,
			int numIterations)
		{
			// Load data with schema definition
			List<ActivityPredictionSample> samplesToUse;
			// An empty positive set is replaced by one placeholder row labelled 3600 seconds, so
			// Fit always has data. FitVectorsTo resizes the placeholder's one-entry arrays to the
			// schema lengths before loading.
			if (samples.Count == 0)
			{
				// Create dummy sample if no positive samples, with vectors sized to the schema
				var dummy = CreateDummySample();
				dummy.FitVectorsTo(schemaDefinition);
				samplesToUse = new List<ActivityPredictionSample> { dummy };
			}
			else
			{
				samplesToUse = samples;
			}

			var trainDataView = mlContext.Data.LoadFromEnumerable(samplesToUse, schemaDefinition);

			// Build feature columns (same as classifier)
			var featureColumns = BuildFeatureColumns(samplesToUse);

			// Create pipeline: concatenate features -> train LightGBM regressor
			var pipeline = mlContext.Transforms
				.Concatenate("Features", featureColumns.ToArray())
				.Append(mlContext.Regression.Trainers.LightGbm(
					labelColumnName: "TimeUntilTargetSeconds",
					featureColumnName: "Features",
					exampleWeightColumnName: null,
					numberOfLeaves: numLeaves,
					minimumExampleCountPerLeaf: minExamplesPerLeaf,
					learningRate: learningRate,
					numberOfIterations: numIterations));

			// With the placeholder, the regressor is fitted on that single row and its predictions
			// reflect only it.
			var regressorModel = pipeline.Fit(trainDataView);
			return (regressorModel, trainDataView);
		}

		/// <summary>
		/// Fills classification metrics from all test samples and regression metrics from positive
		/// test samples with a time above zero.
		/// </summary>
		private static void EvaluateModels(
			MLContext mlContext,
			ITransformer classifierModel,
			ITransformer regressorModel,
			List<ActivityPredictionSample> testSamples,
			SchemaDefinition schemaDefinition,
			AlgorithmTrainingResult result)
		{
			// With no test samples, the five classification metrics are set to zero and the
			// regression metrics are left untouched.
			if (testSamples.Count == 0)
			{
				result.ClassificationF1 = 0.0;
				result.ClassificationAccuracy = 0.0;
				result.ClassificationPrecision = 0.0;
				result.ClassificationRecall = 0.0;
				result.ClassificationAUC = 0.0;
				return;
			}

			var testData = mlContext.Data.LoadFromEnumerable(testSamples, schemaDefinition);

			// Evaluate binary classifier
			var classificationPredictions = classifierModel.Transform(testData);
			// Score, Probability and PredictedLabel are the columns the binary LightGBM pipeline
			// produces when it transforms the test data.
			var classMetrics = mlContext.BinaryClassification.Evaluate(
				classificationPredictions,
				labelColumnName: "ClassificationLabel",
				scoreColumnName: "Score",
				probabilityColumnName: "Probability",
				predictedLabelColumnName: "PredictedLabel");

			result.ClassificationF1 = classMetrics.F1Score;
			result.ClassificationAccuracy = classMetrics.Accuracy;
			result.ClassificationPrecision = classMetrics.PositivePrecision;
			result.ClassificationRecall = classMetrics.PositiveRecall;
			result.ClassificationAUC = classMetrics.AreaUnderRocCurve;

			// Evaluate regressor (on positive samples only)
			var positiveTestSamples = testSamples
				.Where(s => s.IsPositive && s.TimeUntilTargetSeconds > 0)
				.ToList();

			// Regression metrics are written only when at least one positive test sample with a
			// positive time exists; otherwise they keep whatever value result already had.
			if (positiveTestSamples.Count > 0)
			{
				var positiveTestData = mlContext.Data.LoadFromEnumerable(positiveTestSamples, schemaDefinition);
				var regressionPredictions = regressorModel.Transform(positiveTestData);
				var regMetrics = mlContext.Regression.Evaluate(
					regressionPredictions,
					labelColumnName: "TimeUntilTargetSeconds",
					scoreColumnName: "Score");

				// R-squared is clamped to the range 0 to 1, so a value of -0.3 is stored as 0. MAE
				// and RMSE are stored unclamped.
				result.RegressionRSquared = Math.Max(0, Math.Min(1, regMetrics.RSquared));
				result.RegressionMAE = regMetrics.MeanAbsoluteError;
				result.RegressionRMSE = regMetrics.RootMeanSquaredError;
			}
		}

		/// <summary>
		/// The seven base columns are always used. Case-feature columns are added only if the first
		/// sample's arrays are non-empty, so that one sample decides for the whole list.
		/// </summary>
		private static List<string> BuildFeatureColumns(List<ActivityPredictionSample> samples)
		{
			var featureColumns = new List<string>
			{
				nameof(ActivityPredictionSample.ElapsedTimeSeconds),
				nameof(ActivityPredictionSample.EventCount),
				nameof(ActivityPredictionSample.HourOfDay),
				nameof(ActivityPredictionSample.DayOfWeek),
				nameof(ActivityPredictionSample.ActivityOneHot),
				nameof(ActivityPredictionSample.ActivityCounts),
				nameof(ActivityPredictionSample.TimeSinceFirstOccurrence)
			};

			// Add numeric case features if present
			if (samples.Count > 0 && samples[0].NumericCaseFeatures.Length > 0)
			{
				// Only the first sample is checked, and an empty list skips both case-feature
				// columns.
				featureColumns.Add(nameof(ActivityPredictionSample.NumericCaseFeatures));
			}

			// Add categorical case features if present
			if (samples.Count > 0 && samples[0].CategoricalCaseFeatures.Length > 0)
			{
				featureColumns.Add(nameof(ActivityPredictionSample.CategoricalCaseFeatures));
			}

			return featureColumns;
		}

		private static byte[] SerializeModel(MLContext mlContext, ITransformer model, DataViewSchema schema)
		{
			// Saves model and input schema into memory; ToArray copies the bytes before the stream
			// is disposed.
			using var memoryStream = new MemoryStream();
			mlContext.Model.Save(model, schema, memoryStream);
			return memoryStream.ToArray();
		}

		/// <summary>
		/// The placeholder has one-entry activity arrays; TrainRegressor replaces them with
		/// vectors sized to the schema before loading this row.
		/// </summary>
		private static ActivityPredictionSample CreateDummySample()
		{
			// The fixed values give the placeholder a positive label and a time of 3600 seconds.
			// That lets it pass as a training row for the regression label.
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
	}
}
