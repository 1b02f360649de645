/*
 * Builds a grid row for an action from a tuple of stored values and converts the three stored UTC
 * timestamps to the given time zone while it is constructed. All values are fixed at construction
 * except the running flag and execution id.
 */
using System;
using valdetor.Engine.Scheduler.Helpers;

namespace valdetor.Studio.Shared.Pages.Actions
{
	public record ActionGridListItem
	{
		/// <summary>
		/// The eighth tuple element has no name, so its timestamps are read through Item8.
		/// </summary>
		public ActionGridListItem((Guid id, string name, bool disabled, string lastRunResult, int steps, int triggers, string createdBy,
			(DateTime DateCreated, DateTime? LastRunTime, DateTime? NextRunTime)) properties, string TimeZone = "UTC")
		{
			this.Id = properties.id;
			this.Name = properties.name;
			this.Disabled = properties.disabled;
			this.LastRunResult = properties.lastRunResult;
			this.Steps = properties.steps;
			this.Triggers = properties.triggers;
            this.CreatedBy = properties.createdBy;

            // Convert stored UTC times to local time for display
            this.DateCreated = TimeZoneHelper.ConvertFromUtcToLocalTime(properties.Item8.DateCreated, TimeZone);
            // A missing last or next run time stays null and is not converted.
            this.LastRunTime = properties.Item8.LastRunTime != null ? TimeZoneHelper.ConvertFromUtcToLocalTime(properties.Item8.LastRunTime.Value, TimeZone) : null;
            this.NextRunTime = properties.Item8.NextRunTime != null ? TimeZoneHelper.ConvertFromUtcToLocalTime(properties.Item8.NextRunTime.Value, TimeZone) : null;
        }

        public Guid Id { get; }

		public string Name { get; }

		public bool Disabled { get; }

		public string LastRunResult { get; }

		public int Steps { get; }

		public int Triggers { get; }

		public string CreatedBy { get; }

		public DateTime DateCreated { get; }

		public DateTime? LastRunTime { get; }

		public DateTime? NextRunTime { get; }

		/// <summary>
		/// These two can change on an existing row, so it need not be rebuilt when an execution
		/// starts or stops.
		/// </summary>
		public bool IsRunning { get; set; }

		public Guid? CurrentExecutionId { get; set; }
	}
}
