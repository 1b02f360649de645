namespace valdetor.Engine.Model.Super
{
    using valdetor.Engine.Types;
    using System;

    /// <summary>
    /// Class used by a conformance rule to provide information about the activity. In most cases properties in this class will be null, positive integers or zero integers which
    /// are not differentiated between for simple integers.
    /// </summary>
    public sealed class SuperActivityInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SuperActivityInfo" /> class.
        /// </summary>
        public SuperActivityInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SuperActivityInfo" /> class.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        public SuperActivityInfo(string activityName)
        {
            ActivityName = activityName;
        }

        /// <summary>
        /// Gets or sets the name of the activity.
        /// </summary>
        /// <value>
        /// The name of the activity.
        /// </value>
        public string ActivityName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the activity.
        /// </summary>
        /// <value>
        /// The display name of the activity.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the description of the activity.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this activity is a Super Activity consisting of a set of other activities.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is derived; otherwise, <c>false</c>.
        /// </value>
        public bool IsDerived { get; set; }

        /// <summary>
        /// Gets or sets the color to be associated with the activity for drawing in the overview.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the source rule severity. Used to tag the activity from a conformance rule.
        /// </summary>
        /// <value>
        /// The conformance issue severity.
        /// </value>
        public SeverityEnum? ConformanceIssueSeverity { get; set; }

        /// <summary>
        /// Gets or sets the conformance source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public ConformanceIssueSourceEnum? ConformanceSource { get; set; }

        /// <summary>
        /// Gets or sets the conformance notes that would be appended to a note associated with the process. Used to provide a message as to why this activity
        /// might be flagged.
        /// </summary>
        /// <value>
        /// The conformance notes.
        /// </value>
        public string ConformanceNotes { get; set; }

        /// <summary>
        /// Gets or sets the estimated cost.
        /// </summary>
        /// <value>
        /// The estimated cost.
        /// </value>
        public double? EstimatedCost { get; set; }

        /// <summary>
        /// Gets or sets the estimated time.
        /// </summary>
        /// <value>
        /// The estimated time.
        /// </value>
        public TimeSpan? EstimatedTime { get; set; }

        /// <summary>
        /// Gets or sets the in process order.
        /// </summary>
        /// <value>
        /// The in process order.
        /// </value>
        public int? ExpectedOrder { get; set; }

        /// <summary>
        /// Updates the rule severity if higher.
        /// </summary>
        /// <param name="severity">The severity.</param>
        public void UpdateRuleSeverityIfHigher(SeverityEnum severity)
        {
            // The severity is replaced when it has never been set, when it came from a source
            // other than a rule, or when the new severity ranks higher.
            bool update = false;

            if (ConformanceSource.HasValue)
            {
                // A severity from a non-rule source is overwritten even by a lower rule severity,
                // so rule results take over from other sources.
                if (ConformanceSource.Value != ConformanceIssueSourceEnum.Rule)
                {
                    update = true;
                }
            }

            if (!ConformanceIssueSeverity.HasValue)
            {
                update = true;
            }

            if (ConformanceIssueSeverity.HasValue)
            {
                // This relies on the enum order, where a larger underlying value means a more
                // severe issue.
                if (ConformanceIssueSeverity.Value < severity)
                {
                    update = true;
                }
            }

            if (update)
            {
                // The source is set to Rule together with the severity, so later calls compare
                // only against rule severities.
                ConformanceIssueSeverity = severity;
                ConformanceSource = ConformanceIssueSourceEnum.Rule;
            }
        }
    }
}
