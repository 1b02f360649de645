using System;
namespace valdetor.SuperLogging
{
	/// <summary>
	/// Static entry point for timed action records; it writes nothing itself and only passes each
	/// finished record to subscribers of ActionLogEvent.
	/// </summary>
	public class ActionLog
	{
		/// <summary>
		/// Static event, so subscribers stay attached for the life of the process and receive
		/// records from every caller.
		/// </summary>
		public static event ActionLogDelegate ActionLogEvent;
		/// <summary>
		/// Creates and starts an ActionLogItems object.  Remember to stop the object to save the duration in the log
		/// </summary>
		/// <param name="activityName"></param>
		/// <param name="activityDetails"></param>
		/// <param name="applicationLayer"></param>
		/// <param name="entityType"></param>
		/// <param name="entityId"></param>
		/// <param name="entityName"></param>
		/// <param name="parentEntityId"></param>
		/// <param name="parentEntityName"></param>
		/// <param name="executionId"></param>
		/// <param name="caseCount"></param>
		/// <param name="eventCount"></param>
		/// <returns></returns>
		public static ActionLogItems StartLogAction(string activityName, string activityDetails, string applicationLayer,
			string entityType, Guid? entityId, string entityName, Guid? parentEntityId, string parentEntityName,
			Guid? executionId, int caseCount = 0, int eventCount = 0)
		{
			var item = new ActionLogItems
			{
				ActivityName = activityName,
				ActivityDetails = activityDetails,
				ApplicationLayer = applicationLayer,
				EntityId = entityId,
				EntityType = entityType,
				EntityName = entityName,
				ParentEntityId = parentEntityId,
				ParentEntityName = parentEntityName,
				ExecutionId = executionId,
				StartTime = DateTime.UtcNow,
				CaseCount = caseCount,
				EventCount = eventCount
			};
			// The stopwatch starts only after every field is set, so the measured duration leaves
			// out building the object.
			item.StartTheStopwatch();
			return item;
		}
		/// <summary>
		/// Logs an Action Log. The ActionLog events handle the logging of the event.
		/// </summary>
		/// <param name="logItems"></param>

		public static void LogAction(ActionLogItems logItems)
		{
			// Any exception thrown by a subscriber is caught below and sent to the error log, so a
			// failing handler never reaches the caller and later handlers in the invocation list
			// are skipped.
			try
			{
				// Stop the stopwatch if we are running it
				if (logItems.Stopwatch != null && logItems.Stopwatch.IsRunning)
				{
					// Only a running stopwatch is stopped, so calling LogAction a second time
					// keeps the first duration; a record with no stopwatch keeps
					// DurationMilliseconds null.
					logItems.StopTheStopwatch();
				}

				// With no subscribers the record is dropped silently.
				ActionLogEvent?.Invoke(logItems);
			}
			catch (Exception exc)
			{
				// This goes through the wrapper, which writes the message at Error and again at
				// Information.
				SuperLogging.Log.Error(exc, "Error logging ActionLogItems");
			}
		}
	}
}
