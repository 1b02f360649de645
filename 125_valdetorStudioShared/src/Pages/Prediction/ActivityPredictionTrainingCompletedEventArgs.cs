using System;

namespace valdetor.Studio.Shared.Pages.Prediction
{
    /// <summary>
    /// Event arguments for ActivityPredictionTrainingCompleted event
    /// </summary>
    public class ActivityPredictionTrainingCompletedEventArgs
    {
        /// <summary>
        /// Gets or sets the ActionId of the training action
        /// </summary>
        public Guid? ActionId { get; set; }

        /// <summary>
        /// Gets or sets the execution ID of the training
        /// </summary>
        public Guid? ExecutionId { get; set; }

        /// <summary>
        /// Gets or sets whether the training completed successfully
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the error message if training failed
        /// </summary>
        public string? ErrorMessage { get; set; }
    }
}
