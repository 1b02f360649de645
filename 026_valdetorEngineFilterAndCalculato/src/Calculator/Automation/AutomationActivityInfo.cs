namespace valdetor.Engine.FilterAndCalculator.Calculator.Automation
{
    /// <summary>
    /// Represents individual activity analysis data for automation potential assessment.
    /// </summary>
    public class AutomationActivityInfo
    {
        /// <summary>
        /// Gets or sets the activity name/identifier.
        /// </summary>
        public string Activity { get; set; }

        /// <summary>
        /// Gets or sets the automation score for this activity.
        /// </summary>
        public double AutomationScore { get; set; }

        /// <summary>
        /// Gets or sets the total event count for this activity in the dataset.
        /// </summary>
        public long EventCount { get; set; }

        /// <summary>
        /// Gets or sets the total cost associated with this activity.
        /// </summary>
        public double TotalCost { get; set; }
    }
}
