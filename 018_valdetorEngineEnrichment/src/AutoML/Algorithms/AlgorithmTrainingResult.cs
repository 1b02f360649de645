using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms
{
    /// <summary>
    /// Results from training a single algorithm
    /// </summary>
    public class AlgorithmTrainingResult
    {
        /// <summary>
        /// Whether training succeeded
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Error message if training failed
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Classification F1 score on test data (0.0-1.0)
        /// </summary>
        public double ClassificationF1 { get; set; }

        /// <summary>
        /// Classification accuracy (0.0-1.0)
        /// </summary>
        public double ClassificationAccuracy { get; set; }

        /// <summary>
        /// Classification precision (0.0-1.0)
        /// </summary>
        public double ClassificationPrecision { get; set; }

        /// <summary>
        /// Classification recall (0.0-1.0)
        /// </summary>
        public double ClassificationRecall { get; set; }

        /// <summary>
        /// Classification AUC-ROC (0.0-1.0)
        /// </summary>
        public double ClassificationAUC { get; set; }

        /// <summary>
        /// Regression MAE (seconds)
        /// </summary>
        public double RegressionMAE { get; set; }

        /// <summary>
        /// Regression RMSE (seconds)
        /// </summary>
        public double RegressionRMSE { get; set; }

        /// <summary>
        /// Regression R-squared (0.0-1.0)
        /// </summary>
        public double RegressionRSquared { get; set; }

        /// <summary>
        /// Training time duration
        /// </summary>
        public TimeSpan TrainingTime { get; set; }

        /// <summary>
        /// Serialized classifier model bytes
        /// </summary>
        public byte[] ClassifierModelBytes { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Serialized regressor model bytes
        /// </summary>
        public byte[] RegressorModelBytes { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Feature importance scores (feature name -> importance)
        /// </summary>
        public Dictionary<string, double> FeatureImportance { get; set; } = new Dictionary<string, double>();

        /// <summary>
        /// Number of training samples used
        /// </summary>
        public int TrainingSampleCount { get; set; }

        /// <summary>
        /// Number of test samples used
        /// </summary>
        public int TestSampleCount { get; set; }

        /// <summary>
        /// Number of positive training samples
        /// </summary>
        public int PositiveTrainingSamples { get; set; }

        /// <summary>
        /// Number of negative training samples
        /// </summary>
        public int NegativeTrainingSamples { get; set; }

        /// <summary>
        /// Creates a failed result
        /// </summary>
        public static AlgorithmTrainingResult Fail(string errorMessage)
        {
            // A failed result has zero metrics and counts, empty model bytes and a zero
            // TrainingTime.
            return new AlgorithmTrainingResult
            {
                Success = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
