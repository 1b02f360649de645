namespace valdetor.Actions
{
	using valdetor.DatabaseRepository.Models;
	using valdetor.SuperLogging;
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Scoped service for logging actions (webpage and other activities) in valdetor Studio.
	/// </summary>
	public class ActionLogScopedService
	{
		/// <summary>
		/// Constant for UI string value.
		/// </summary>
		public const string UI = "UI";

		/// <summary>
		/// The unique identifier for the project.
		/// </summary>
		public Guid? ProjectId { get; set; } = null;

		/// <summary>
		/// Name of the project in which the activity took place.
		/// </summary>
		public string ProjectName { get; set; } = null;

		/// <summary>
		/// The unique identifier for the tenant.
		/// </summary>
		public Guid? TenantId { get; set; } = null;

		/// <summary>
		/// Name of the tenant in which the activity took place.
		/// </summary>
		public string TenantName { get; set; } = null;

		/// <summary>
		/// The email of the user making the change.
		/// </summary>
		public string UserEmail { get; set; } = null;

		/// <summary>
		/// The IP address of the user.
		/// </summary>
		public string IpAddress { get; set; } = null;

		/// <summary>
		/// The database session identifier for the session in which the activity took place.
		/// </summary>
		public Guid? SessionId { get; set; } = null;
		
		/// <summary>
		/// Starts a log action with the specified parameters.
		/// </summary>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="activityDetails">Details of the activity.</param>
		/// <param name="entityType">Type of the entity.</param>
		/// <param name="entityId">ID of the entity.</param>
		/// <param name="entityName">Name of the entity.</param>
		/// <param name="parentEntityId">ID of the parent entity.</param>
		/// <param name="parentEntityName">Name of the parent entity.</param>
		/// <param name="executionId">Optional execution ID for tracking which job execution created this record.</param>
		/// <returns>
		/// An instance of the <see cref="ActionLogItems"/> class containing the logged information.
		/// </returns>
		public ActionLogItems StartLogAction(
			string activityName,
			string activityDetails,
			string entityType,
			Guid? entityId = null,
			string entityName = null,
			Guid? parentEntityId = null,
			string parentEntityName = null,
			Guid? executionId = null)
		{
			// A null activityDetails becomes an empty string before it is passed on. The
			// application layer is always "Studio" for entries started here.
			return ActionLog.StartLogAction(
				activityName,
				activityDetails ?? "",
				"Studio",
				entityType,
				entityId,
				entityName,
				parentEntityId,
				parentEntityName,
				executionId,
				0,
				0);
		}

		/// <summary>
		/// Logs the simple action.
		/// </summary>
		/// <param name="activityName">Name of the activity.</param>
		/// <param name="activityDetails">The activity details.</param>
		/// <param name="entityType">Type of the entity.</param>
		/// <param name="entityId">The entity identifier.</param>
		/// <param name="entityName">Name of the entity.</param>
		/// <param name="parentEntityId">The parent entity identifier.</param>
		/// <param name="parentEntityName">Name of the parent entity.</param>
		/// <param name="executionId">Optional execution ID for tracking which job execution created this record.</param>
		public void LogSimpleAction(
			string activityName,
			string activityDetails,
			string entityType,
			Guid? entityId = null,
			string entityName = null,
			Guid? parentEntityId = null,
			string parentEntityName = null,
			Guid? executionId = null)
		{
			// The entry is started and logged in one step, so its duration covers only the time
			// between these two calls.
			var logItems = StartLogAction(
				activityName,
				activityDetails,
				entityType,
				entityId,
				entityName,
				parentEntityId,
				parentEntityName,
				executionId);

			LogAction(logItems);
		}

		private void LogAction(ActionLogItems logItems)
		{
			// Only the activity name is required; every other field may stay null and is copied as
			// it is.
			ArgumentNullException.ThrowIfNull(logItems.ActivityName, "logItems.ActivityName");

			// Project, tenant, user and session values are read from this scoped instance when the
			// entry is written, not when it was started. Changing them between start and outcome
			// changes what the entry records.
			TblActionlog log = new TblActionlog()
			{
				ActivityDetails = logItems.ActivityDetails,
				ActivityName = logItems.ActivityName,
				ApplicationLayer = logItems.ApplicationLayer,
				CustomValues = logItems.CustomValues,
				DurationMilliseconds = logItems.DurationMilliseconds,
				EntityId = logItems.EntityId,
				ErrorMessage = logItems.ErrorMessage,
				EntityName = logItems.EntityName,
				EntityType = logItems.EntityType,
				IsHighResolution = Stopwatch.IsHighResolution,
				MachineName = Environment.MachineName,
				Outcome = logItems.Outcome,
				ParentEntityId = logItems.ParentEntityId,
				ParentEntityName = logItems.ParentEntityName,
				ProjectId = ProjectId,
				ProjectName = ProjectName,
				SessionId = $"{SessionId}",
				Source = "Web",
				StartDate = DateOnly.FromDateTime(logItems.StartTime.Date),
				StartTime = TimeOnly.FromTimeSpan(logItems.StartTime.TimeOfDay),
				TenantId = TenantId,
				TenantName = TenantName,
				UserEmail = UserEmail,
				InstanceId = logItems.InstanceId,
				ExecutionId = logItems.ExecutionId,
				CaseCount = logItems.CaseCount,
				EventCount = logItems.EventCount
			};

			// Process id, name and private memory are taken at write time, so they describe this
			// process when the outcome is logged.
			Process currentProcess = Process.GetCurrentProcess();
			if (currentProcess != null)
			{
				log.ProcessId = currentProcess.Id;
				log.ProcessName = currentProcess.ProcessName;
				log.PrivateMemorySize64 = currentProcess.PrivateMemorySize64;
			}

			// The row is only queued here; saving happens later through the global service, so a
			// failed save is not seen by the caller.
			ActionLogGlobalService.Instance.AddToQueue(log);
		}

		/// <summary>
		/// Outcomes the success.
		/// </summary>
		/// <param name="actionItems">The action items.</param>
		public void OutcomeSuccess(ActionLogItems actionItems)
		{
			// The stopwatch is stopped before logging so that the duration is final when the row
			// is built. The same order holds in every outcome method.
			actionItems.StopTheStopwatch();
			actionItems.Outcome = "Success";
			LogAction(actionItems);
		}

		/// <summary>
		/// Outcomes the error.
		/// </summary>
		/// <param name="actionItems">The action items.</param>
		/// <param name="ex">The ex.</param>
		public void OutcomeError(ActionLogItems actionItems, Exception ex)
		{
			actionItems.StopTheStopwatch();
			actionItems.Outcome = "Error";
			// With a null exception the entry is still logged as "Error", but with no error
			// message.
			if (ex != null)
			{
				actionItems.ErrorMessage = ex.Message;
			}
			LogAction(actionItems);
		}

		/// <summary>
		/// Outcomes the not success.
		/// </summary>
		/// <param name="actionItems">The action items.</param>
		public void OutcomeNotSuccess(ActionLogItems actionItems)
		{
			actionItems.StopTheStopwatch();
			actionItems.Outcome = "NotSuccess";
			LogAction(actionItems);
		}

		/// <summary>
		/// Outcomes the cancel.
		/// </summary>
		/// <param name="actionItems">The action items.</param>
		public void OutcomeCancel(ActionLogItems actionItems)
		{
			actionItems.StopTheStopwatch();
			actionItems.Outcome = "Cancel";
			LogAction(actionItems);
		}
	}
}
