using System;
using System.Text.Json;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    // Reads the Training.TrainingState marker off an MLStudio operator's Settings JSON without
    // retaining the whole document or the (potentially very large) Training dictionary.
    public static class MlTrainingStateJson
    {
        /// <summary>
        /// Operator name used to identify prediction operators.
        /// </summary>
        public const string PredictionOperatorName = "OperatorMlStudioPrediction";

        public const string StateQueued = "MlTrainingQueued";
        public const string StateRunning = "MlTrainingRunning";
        public const string StateStopping = "MlTrainingStopping";
        public const string StateStopped = "MlTrainingStopped";
        public const string StateCompleted = "MlTrainingCompleted";
        public const string StateFailed = "MlTrainingFailed";

        // States that mean a training run is currently in flight.
        public static readonly string[] ActiveStates = new[] { StateQueued, StateRunning, StateStopping };

        // Returns the TrainingState value from the supplied Settings JSON, or null when the
        // JSON is empty, malformed, or does not carry a recognized MLStudio state.
        public static string? Extract(string? operatorSettings)
        {
            if (string.IsNullOrEmpty(operatorSettings))
            {
                return null;
            }
            // Every known state contains "MlTraining", so text without it cannot match and skips
            // the parse cost.
            if (!operatorSettings.Contains("MlTraining", StringComparison.Ordinal))
            {
                return null;
            }

            try
            {
                // The document is disposed on return, so only the extracted string outlives it.
                using var document = JsonDocument.Parse(operatorSettings);
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }
                if (!document.RootElement.TryGetProperty("Training", out var training))
                {
                    return null;
                }
                // A Training value that is not an object, such as null or an array, is treated as
                // having no state.
                if (training.ValueKind != JsonValueKind.Object)
                {
                    return null;
                }
                if (!training.TryGetProperty("TrainingState", out var stateElement))
                {
                    return null;
                }
                if (stateElement.ValueKind != JsonValueKind.String)
                {
                    return null;
                }
                var candidate = stateElement.GetString();
                // Unknown strings give null, so callers only ever see one of the six constants.
                return IsKnownState(candidate) ? candidate : null;
            }
            catch (JsonException)
            {
                // Not valid JSON.
                return null;
            }
        }

        private static bool IsKnownState(string? value)
        {
            // Ordinal, case-sensitive comparison: "mltrainingqueued" does not match.
            return value == StateQueued
                || value == StateRunning
                || value == StateStopping
                || value == StateStopped
                || value == StateCompleted
                || value == StateFailed;
        }
    }
}
