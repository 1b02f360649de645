using System;

namespace valdetor.Studio.Shared.Pages.Prediction
{
    /// <summary>
    /// Represents a training execution row in the training execution list
    /// </summary>
    public class ActivityPredictionTrainingItem
    {
        /// <summary>
        /// Gets or sets the ActionId of the training action
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Gets or sets the execution ID if trained
        /// </summary>
        public Guid? ExecutionId { get; set; }

        /// <summary>
        /// Gets or sets the target activity name being predicted
        /// </summary>
        public string TargetActivity { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the dataset name used for training
        /// </summary>
        public string DatasetName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the best algorithm selected by training
        /// </summary>
        public string? BestAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the model reliability level
        /// </summary>
        public string? ReliabilityLevel { get; set; }

        /// <summary>
        /// Gets or sets when the training was scheduled
        /// </summary>
        public DateTime ScheduledTime { get; set; }

        /// <summary>
        /// Gets or sets whether training is pending (not yet executed)
        /// </summary>
        public bool IsPending { get; set; }

        /// <summary>
        /// Gets or sets whether training is currently running
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets whether training completed successfully
        /// </summary>
        public bool IsCompleted { get; set; }

        /// <summary>
        /// Gets or sets whether training failed with an error
        /// </summary>
        public bool HasError { get; set; }

        /// <summary>
        /// Gets or sets whether this row is selected
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
