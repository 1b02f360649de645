using System;
using Microsoft.ML.Data;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Represents a single training sample for the next-activity prediction model.
    /// </summary>
    public class ActivityPredictionSample
    {
        // === Per-activity features ===

        [VectorType]
        public float[] ActivityOneHot { get; set; } = Array.Empty<float>();

        /// <summary>
        /// Vector columns must have the same length in every sample for training to accept them, so
        /// these arrays are expected to be sized per activity consistently.
        /// </summary>
        [VectorType]
        public float[] ActivityCounts { get; set; } = Array.Empty<float>();

        [VectorType]
        public float[] TimeSinceFirstOccurrence { get; set; } = Array.Empty<float>();

        // === Per-event features ===

        public float ElapsedTimeSeconds { get; set; }
        /// <summary>
        /// Per-event features are all floats because the ML.NET trainers take single-precision
        /// feature columns.
        /// </summary>
        public float EventCount { get; set; }
        public float HourOfDay { get; set; }
        public float DayOfWeek { get; set; }

        // === Per-case features ===

        [VectorType]
        public float[] NumericCaseFeatures { get; set; } = Array.Empty<float>();

        /// <summary>
        /// Categorical features stay numeric here, so any category encoding happens before values
        /// are placed in this array.
        /// </summary>
        [VectorType]
        public float[] CategoricalCaseFeatures { get; set; } = Array.Empty<float>();

        // === Labels ===

        /// <summary>
        /// Whether the target activity occurs later in this case (for the target activity being predicted).
        /// Used as the label for binary classification.
        /// </summary>
        public bool ClassificationLabel { get; set; }

        /// <summary>
        /// Seconds from current activity to target activity (for the target activity being predicted).
        /// Used as the label for regression.
        /// </summary>
        public float TimeUntilTargetSeconds { get; set; }

        /// <summary>
        /// Alias for ClassificationLabel to make it clear this is a positive/negative case.
        /// </summary>
        public bool IsPositive => ClassificationLabel;

        /// <summary>
        /// Resizes the vectors to the lengths the schema declares, keeping their leading values, so
        /// a placeholder row loads whatever the activity and feature counts are.
        /// </summary>
        public void FitVectorsTo(SchemaDefinition schemaDefinition)
        {
            ActivityOneHot = FitToSchema(ActivityOneHot, schemaDefinition, nameof(ActivityOneHot));
            ActivityCounts = FitToSchema(ActivityCounts, schemaDefinition, nameof(ActivityCounts));
            TimeSinceFirstOccurrence = FitToSchema(TimeSinceFirstOccurrence, schemaDefinition, nameof(TimeSinceFirstOccurrence));
            NumericCaseFeatures = FitToSchema(NumericCaseFeatures, schemaDefinition, nameof(NumericCaseFeatures));
            CategoricalCaseFeatures = FitToSchema(CategoricalCaseFeatures, schemaDefinition, nameof(CategoricalCaseFeatures));
        }

        private static float[] FitToSchema(float[] values, SchemaDefinition schemaDefinition, string columnName)
        {
            var resized = values;
            Array.Resize(ref resized, ((VectorDataViewType)schemaDefinition[columnName].ColumnType).Size);
            return resized;
        }
    }

    /// <summary>
    /// Output from the classification model for a single activity prediction.
    /// </summary>
    public class ActivityClassificationPrediction
    {
        /// <summary>
        /// Whether the model predicts the target activity will occur later in this case.
        /// </summary>
        public bool PredictedLabel { get; set; }

        /// <summary>
        /// Probability score from the binary classifier (0.0 to 1.0).
        /// </summary>
        public float Probability { get; set; }

        /// <summary>
        /// Raw score before probability transformation.
        /// </summary>
        public float Score { get; set; }
    }

    /// <summary>
    /// Output from the regression model for a single activity prediction.
    /// </summary>
    public class ActivityRegressionPrediction
    {
        /// <summary>
        /// Predicted seconds from current activity to the target activity.
        /// </summary>
        [ColumnName("Score")]
        public float PredictedTimeSeconds { get; set; }
    }
}
