namespace valdetor.Shared.Components.VariantList
{
    /// <summary>
    /// One step of an activity sequence as a badge shows it: the activity, where it stands in the
    /// sequence and the data of its tooltip.
    /// </summary>
    public class ActivityBadgeItem
    {
        public string ActivityName { get; set; }

        /// <summary>
        /// Name from the activity info of the log; null when the activity has none.
        /// </summary>
        public string DisplayName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// 1-based place of the step in the sequence.
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// How many consecutive events of the activity this step stands for (more than 1 when
        /// stutter was removed).
        /// </summary>
        public int Count { get; set; } = 1;

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public TimeSpan? Duration { get; set; }
    }
}
