using Microsoft.ML.Data;

namespace valdetor.Engine.Enrichment
{
    /// <summary>
    /// Represents a single training example from a prefix: the state of an in-progress case
    /// and the ground truth label (remaining time or what happens next).
    /// </summary>
    internal class PrefixTrainingRow
    {
        /// <summary>Elapsed time since case start in seconds at prefix position.</summary>
        public float ElapsedTimeSeconds { get; set; }

        /// <summary>Number of events seen so far in the case.</summary>
        public float EventCount { get; set; }

        /// <summary>Hour of day (0-23) of the last event in the prefix.</summary>
        public float HourOfDay { get; set; }

        /// <summary>Day of week (0=Sun..6=Sat) of the last event in the prefix.</summary>
        public float DayOfWeek { get; set; }

        /// <summary>Remaining time until case end in seconds (regression label).</summary>
        public float RemainingTimeSeconds { get; set; }

        /// <summary>One-hot encoded last activity (length = vocabulary size).</summary>
        [VectorType]
        public float[] ActivityOneHot { get; set; } = System.Array.Empty<float>();

        /// <summary>
        /// Time-since-first-occurrence per activity (length = vocab size).
        /// </summary>
        [VectorType]
        public float[] TimeSinceFirstOccurrence { get; set; } = System.Array.Empty<float>();

        /// <summary>Multi-hot encoded bigrams in the prefix (length = bigram vocab size).</summary>
        [VectorType]
        public float[] BigramOneHot { get; set; } = System.Array.Empty<float>();

        /// <summary>Case-level numeric attribute values (length = numeric case attribute count).</summary>
        [VectorType]
        public float[] NumericCaseFeatures { get; set; } = System.Array.Empty<float>();

        /// <summary>Case-level categorical attribute values hash-encoded (length = categorical case attribute count).</summary>
        [VectorType]
        public float[] CategoricalCaseFeatures { get; set; } = System.Array.Empty<float>();
    }

    /// <summary>
    /// Output schema for remaining time regression prediction.
    /// ML.NET regression trainers give the value back under "Score".
    /// </summary>
    internal class RemainingTimePrediction
    {
        /// <summary>
        /// ML.NET maps prediction output columns to properties by name, so this attribute binds the
        /// trainer's "Score" column here; renaming the property alone is fine, but without the
        /// attribute the engine would look for a column called PredictedRemainingTimeSeconds and
        /// fail to bind. The value comes back in the same unit as the RemainingTimeSeconds label it
        /// was trained on, so it is seconds only as long as that label stays in seconds. It is not
        /// clamped, so a regression model can return a negative remaining time for a case near its
        /// end, and callers that show or sum it must handle that themselves.
        /// </summary>
        [ColumnName("Score")]
        public float PredictedRemainingTimeSeconds { get; set; }
    }

    /// <summary>
    /// Output schema for binary classification prediction (what-happens-next).
    /// </summary>
    internal class ActivityPredictionOutput
    {
        /// <summary>True if the model predicts the monitored activity will occur.</summary>
        [ColumnName("PredictedLabel")]
        public bool PredictedLabel { get; set; }

        /// <summary>Probability in [0, 1] that the monitored activity will occur.</summary>
        [ColumnName("Probability")]
        public float Probability { get; set; }

        /// <summary>Raw uncalibrated score from the binary classifier.</summary>
        [ColumnName("Score")]
        public float Score { get; set; }
    }
}
