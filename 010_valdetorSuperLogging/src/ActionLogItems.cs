using System;
using System.Diagnostics;

namespace valdetor.SuperLogging
{
	/// <summary>
	/// Logging element for an Action Logging System
	/// </summary>
	public class ActionLogItems
	{
		/// <summary>
		/// Creates a new instance of the ActionLogItems class, for high performance logging. Allows to log the duration of actions.
		/// </summary>
		public ActionLogItems()
		{
			// Copied once at construction, so the record states whether its duration came from the
			// high-resolution timer.
			IsHighResolution = Stopwatch.IsHighResolution;
		}
		/// <summary>
		/// The feature or activity name from where the structure is called. For example BeginLogging or Save
		/// </summary>
		public string ActivityName { get; set; }

		/// <summary>
		/// The time the activity started. In Coordinated Universal Time (UTC) - DateTime.UtcNow
		/// </summary>
		public DateTime StartTime { get; set; }
		/// <summary>
		/// the time from the commencing of the activity until it finished in Milli Seconds. This duration is logged in the log entry.
		/// </summary>
		public double? DurationMilliseconds { get; set; }


		/// <summary>
		/// High performance counter used to measure the duration.
		/// </summary>
		private Stopwatch _stopwatch = null;

		/// <summary>
		/// The type of entity the activity is on such as a Block, Investigation
		/// </summary>
		public string EntityType { get; set; }

		/// <summary>
		/// The id of the entity the activity is on
		/// </summary>
		public Guid? EntityId { get; set; }

		/// <summary>
		/// The name of the entity the activity is on
		/// </summary>
		public string EntityName { get; set; }

		/// <summary>
		/// The parent entity if it exists
		/// </summary>
		public Guid? ParentEntityId { get; set; }

		/// <summary>
		/// The name of the parent entity if it exist
		/// </summary>
		public string ParentEntityName { get; set; }
		/// <summary>
		/// Additional custom values to be logged
		/// </summary>
		public string CustomValues { get; set; }

		/// <summary>
		/// The name of the application layer where the event being logged is happening
		/// </summary>
		public string ApplicationLayer { get; set; }

		/// <summary>
		/// If the logging uses high resolution performance
		/// </summary>
		public bool IsHighResolution { get; }

		/// <summary>
		/// The outcome of the activity, such as Success, Failure. Use the ActionLogOutcomes class for standard messages
		/// </summary>
		public string Outcome { get; set; }
		/// <summary>
		/// Use to set activity details
		/// </summary>
		public string ActivityDetails { get; set; }

		/// <summary>
		/// If there is an error message in the activity being recorded to the logs, this contains detail information of the error.
		/// </summary>
		public string ErrorMessage { get; set; }
		/// <summary>
		/// Flag on if the ActionLogItem has already been logged or not.  It no it will log it, if yes it will not log it.
		/// </summary>
		public bool IsLogged { get; set; }
		/// <summary>
		/// A string that depends on the application names the logging application. This allows to differentiate between processes that are logging to the same location
		/// </summary>
		public string InstanceId { get; set; }

		/// <summary>
		/// Starts the stopwatch to note the duration of the activity being logged
		/// </summary>
		public void StartTheStopwatch()
		{
			// Calling this again replaces the stopwatch, so timing restarts from that call.
			_stopwatch = Stopwatch.StartNew();
		}

		/// <summary>
		/// Returns the stopwatch, if one was started
		/// </summary>
		public Stopwatch Stopwatch => _stopwatch;

		/// <summary>
		/// The id of the Execution back in the Web site that the logged item is associated with, for example the recalculation of an investigation block.
		/// </summary>
		public Guid? ExecutionId { get; set; }
		/// <summary>
		/// Passed straight through from StartLogAction; nothing here checks the value, so zero or
		/// negative counts are kept as given.
		/// </summary>
		public int CaseCount { get; set; }
		public int EventCount { get; set; }

		/// <summary>
		/// Stops the stopwatch and sets the duration.
		/// </summary>
		public void StopTheStopwatch()
		{
			// Without a started stopwatch this does nothing and DurationMilliseconds stays as it
			// was.
			if (_stopwatch != null)
			{
				_stopwatch.Stop();
				// Ticks are divided by ticks per millisecond. For example, with a frequency of
				// 10,000,000 one millisecond is 10,000 ticks, so 25,000 ticks gives 2.5 ms.
				DurationMilliseconds = _stopwatch.ElapsedTicks / (Stopwatch.Frequency / 1000.0);
			}
		}

		/// <summary>
		/// Shorthand for setting the outcome to Success and Logging the ActionLogItems
		/// </summary>
		public void OutcomeSuccess()
		{
			// The outcome is set before logging, so subscribers see it.
			Outcome = ActionLogOutcomes.Success;
			ActionLog.LogAction(this);
			// IsLogged is set after LogAction returns and is set even when a subscriber failed;
			// the Outcome methods never read it, so calling one twice logs the record twice.
			IsLogged = true;
		}

		/// <summary>
		/// Shorthand for JUST setting the outcome to Error and Logging the ActionLogItems
		/// </summary>
		public void OutcomeError(Exception ex)
		{
			Outcome = ActionLogOutcomes.Error;
			// A null exception is allowed; it leaves any earlier ErrorMessage in place.
			if (ex != null)
			{
				// Only the top-level message is kept; inner exceptions and the stack trace are not
				// recorded.
				ErrorMessage = ex.Message;
			}
			ActionLog.LogAction(this);
			IsLogged = true;
		}

		/// <summary>
		/// Shorthand for JUST setting the outcome to Cancel and Logging the ActionLogItems
		/// </summary>
		public void OutcomeCancel()
		{
			Outcome = ActionLogOutcomes.Cancel;
			ActionLog.LogAction(this);
			IsLogged = true;
		}

		/// <summary>
		/// Shorthand for JUST setting the outcome to NotSuccess and Logging the ActionLogItems
		/// </summary>
		public void OutcomeNotSuccess()
		{
			Outcome = ActionLogOutcomes.NotSuccess;
			ActionLog.LogAction(this);
			IsLogged = true;
		}

		/// <summary>
		/// Set method for the EntityType
		/// </summary>
		/// <param name="entityType"></param>
		/// <returns></returns>
		public ActionLogItems SetEntityType(string entityType)
		{
			// Each setter returns this, so calls can be chained before an Outcome method is
			// called.
			EntityType = entityType;
			return this;
		}

		/// <summary>
		/// Set method for the EntityId
		/// </summary>
		/// <param name="entityId"></param>
		/// <returns></returns>
		public ActionLogItems SetEntityId(Guid? entityId)
		{
			EntityId = entityId;
			return this;
		}

		/// <summary>
		/// Set method for the EntityName
		/// </summary>
		/// <param name="entityName"></param>
		/// <returns></returns>
		public ActionLogItems SetEntityName(string entityName)
		{
			EntityName = entityName;
			return this;
		}

		/// <summary>
		/// Set method for the ParentEntityId
		/// </summary>
		/// <param name="parentEntityId"></param>
		/// <returns></returns>
		public ActionLogItems SetParentEntityId(Guid? parentEntityId)
		{
			ParentEntityId = parentEntityId;
			return this;
		}

		/// <summary>
		/// Set method for the ParentEntityName
		/// </summary>
		/// <param name="parentEntityName"></param>
		/// <returns></returns>
		public ActionLogItems SetParentEntityName(string parentEntityName)
		{
			ParentEntityName = parentEntityName;
			return this;
		}

		/// <summary>
		/// Set method for the CustomValues
		/// </summary>
		/// <param name="customValues"></param>
		/// <returns></returns>
		public ActionLogItems SetCustomValues(string customValues)
		{
			CustomValues = customValues;
			return this;
		}
		/// <summary>
		/// Set method for the ApplicationLayer
		/// </summary>
		/// <param name="applicationLayer"></param>
		/// <returns></returns>
		public ActionLogItems SetApplicationLayer(string applicationLayer)
		{
			ApplicationLayer = applicationLayer;
			return this;
		}

		/// <summary>
		/// Set method for the InstanceId
		/// </summary>
		/// <param name="instanceId"></param>
		/// <returns></returns>
		public ActionLogItems SetInstanceId(string instanceId)
		{
			InstanceId = instanceId;
			return this;
		}

		/// <summary>
		/// Set method for the Outcome
		/// </summary>
		/// <param name="outcome"></param>
		/// <returns></returns>
		public ActionLogItems SetOutcome(string outcome)
		{
			Outcome = outcome;
			return this;
		}

		/// <summary>
		/// Set method for the ActivityDetails
		/// </summary>
		/// <param name="activityDetails"></param>
		/// <returns></returns>
		public ActionLogItems SetActivityDetails(string activityDetails)
		{
			ActivityDetails = activityDetails;
			return this;
		}

		/// <summary>
		/// Set method for the ErrorMessage
		/// </summary>
		/// <param name="errorMessage"></param>
		/// <returns></returns>
		public ActionLogItems SetErrorMessage(string errorMessage)
		{
			ErrorMessage = errorMessage;
			return this;
		}
	}
}
