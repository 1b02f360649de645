namespace valdetor.AutomatedActions.Models
{
    /// <summary>
    /// Stored by name, not number, so renaming a member breaks reading of existing triggers.
    /// </summary>
    public enum ActionTriggerType
    {
        /// <summary>
        /// Value is Hourly Scheduler
        /// </summary>
        HourlyScheduler = 1,
        /// <summary>
        /// Value is Daily Scheduler
        /// </summary>
        DailyScheduler = 2,
        /// <summary>
        /// Value is Weekly Scheduler
        /// </summary>
        WeeklyScheduler = 3,
        /// <summary>
        /// Value is Monthly Scheduler
        /// </summary>
        MonthlyScheduler = 4,
        /// <summary>
        /// Value is Minute Scheduler
        /// </summary>
        MinuteScheduler = 5,
        /// <summary>
        /// No trigger kind chosen yet
        /// </summary>
        None = 6,
        /// <summary>
        /// A scheduled trigger whose kind was not named
        /// </summary>
        Scheduled = 7
    }
}
