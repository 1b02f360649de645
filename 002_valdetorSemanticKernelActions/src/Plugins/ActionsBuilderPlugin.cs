/*
 * Exposes chat-callable Semantic Kernel functions that build an automated action one field at a
 * time and then store it. Every function reads or changes the same CurrentActionState held by the
 * ActionsContext. start_action resets that state and picks the step type, and the set_ and add_
 * functions fill in its fields. create_action checks that the state is complete, turns it into
 * per-type settings JSON, stores it through ActionDomainService, raises OnActionCreated and resets
 * the state. Errors are returned as reply text rather than thrown, so the model reads them as
 * answers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.Actions.Context;

namespace valdetor.SemanticKernel.Actions.Plugins
{
	/// <summary>
	/// Plugin that provides tools for AI Teammate to build and create actions
	/// </summary>
	public class ActionsBuilderPlugin
	{
		/// <summary>
		/// Holds the in-progress action state shared by every function call, along with the
		/// project, user, dataset and database access used to resolve and save it.
		/// </summary>
		private readonly ActionsContext _context;

		/// <summary>
		/// Event raised when an action is created
		/// </summary>
		public event Action<Guid> OnActionCreated;

		/// <summary>
		/// Initializes a new instance of the ActionsBuilderPlugin class
		/// </summary>
		/// <param name="context">The actions context</param>
		public ActionsBuilderPlugin(ActionsContext context)
		{
			// A null context is rejected here, so later members can use it without null checks.
			_context = context ?? throw new ArgumentNullException(nameof(context));
		}

		/// <summary>
		/// Starts configuring a new action
		/// </summary>
		[KernelFunction("start_action")]
		[Description("Starts configuring a new action. This resets any previous configuration in progress.")]
		public string StartAction(
			[Description("The action type (e.g., 'ActionStepInsightsReport', 'AI Insights Report')")] string actionType,
			[Description("The name for the new action")] string actionName)
		{
			// The reset runs before the type is validated, so even a rejected action type discards
			// any configuration already in progress.
			_context.CurrentActionState.Reset();

			// Map common names to action step types
			var typeMapping = new Dictionary<string, (string type, string display)>(StringComparer.OrdinalIgnoreCase)
			{
				{ "AI Insights Report", ("ActionStepInsightsReport", "AI Insights Report") },
				{ "ActionStepInsightsReport", ("ActionStepInsightsReport", "AI Insights Report") },
				{ "Insights Report", ("ActionStepInsightsReport", "AI Insights Report") },
				{ "AI Automatic Report", ("ActionStepAIAutoReport", "AI Automatic Report") },
				{ "ActionStepAIAutoReport", ("ActionStepAIAutoReport", "AI Automatic Report") },
				{ "Auto Report", ("ActionStepAIAutoReport", "AI Automatic Report") },
				{ "AI Process Analyst Report", ("ActionStepProcessAnalystReport", "AI Process Analyst Report") },
				{ "ActionStepProcessAnalystReport", ("ActionStepProcessAnalystReport", "AI Process Analyst Report") },
				{ "Process Analyst", ("ActionStepProcessAnalystReport", "AI Process Analyst Report") },
				{ "AI GRC Report", ("ActionStepGrcReport", "AI GRC Report") },
				{ "ActionStepGrcReport", ("ActionStepGrcReport", "AI GRC Report") },
				{ "GRC Report", ("ActionStepGrcReport", "AI GRC Report") },
				{ "AI SOP Framework", ("ActionStepSopFramework", "AI SOP Framework") },
				{ "ActionStepSopFramework", ("ActionStepSopFramework", "AI SOP Framework") },
				{ "SOP", ("ActionStepSopFramework", "AI SOP Framework") },
				{ "Error & Warning Report Email", ("ErrorWarningReportEmailActionStep", "Error & Warning Report Email") },
				{ "ErrorWarningReportEmailActionStep", ("ErrorWarningReportEmailActionStep", "Error & Warning Report Email") },
				{ "Error Report", ("ErrorWarningReportEmailActionStep", "Error & Warning Report Email") },
				{ "Grid Email", ("DataGridEmailActionStep", "Grid Email") },
				{ "DataGridEmailActionStep", ("DataGridEmailActionStep", "Grid Email") },
				{ "Python Script", ("ActionStepPythonScript", "Python Script") },
				{ "ActionStepPythonScript", ("ActionStepPythonScript", "Python Script") },
				{ "Run Data Designer Project", ("ActionStepRunDataDesigner", "Run Data Designer Project") },
				{ "ActionStepRunDataDesigner", ("ActionStepRunDataDesigner", "Run Data Designer Project") },
				{ "Data Designer", ("ActionStepRunDataDesigner", "Run Data Designer Project") }
			};

			// The lookup ignores case and accepts display names, internal step type names and
			// short aliases. For example, "sop" resolves to ("ActionStepSopFramework", "AI SOP
			// Framework"). The error text lists only the display names, even though the other keys
			// are accepted too.
			if (!typeMapping.TryGetValue(actionType, out var typeInfo))
			{
				return $"Unknown action type '{actionType}'. Please use one of: AI Insights Report, AI Automatic Report, AI Process Analyst Report, AI GRC Report, AI SOP Framework, Error & Warning Report Email, Grid Email, Python Script, Run Data Designer Project";
			}

			// The internal type is what BuildActionSettingsJson switches on later; the display
			// name is used only in replies and in stored descriptions.
			_context.CurrentActionState.ActionStepType = typeInfo.type;
			_context.CurrentActionState.ActionStepDisplayName = typeInfo.display;
			_context.CurrentActionState.ActionName = actionName;

			// Read after the type, display name and action name are stored, so the list reflects
			// them.
			var missingFields = _context.CurrentActionState.MissingFields;
			var message = new StringBuilder();
			message.AppendLine($"Started configuring **{actionName}** ({typeInfo.display}).");
			message.AppendLine();

			// When nothing is missing, the reply holds only the header line and a blank line.
			if (missingFields.Count > 0)
			{
				message.AppendLine("I still need the following information:");
				foreach (var field in missingFields)
				{
					message.AppendLine($"- {field}");
				}
			}

			return message.ToString();
		}

		/// <summary>
		/// Sets the dataset for the action
		/// </summary>
		[KernelFunction("set_dataset")]
		[Description("Sets the dataset for the action being configured.")]
		public string SetDataset(
			[Description("The dataset name or ID")] string datasetNameOrId)
		{
			// Every setter refuses to run until start_action has set up a configuration.
			if (!_context.CurrentActionState.IsStarted)
			{
				return "No action configuration in progress. Use start_action first.";
			}

			// A null dataset list is reported as an access failure; an empty list falls through to
			// the not-found reply.
			var datasets = _context.GetDatasets();
			if (datasets == null)
			{
				return "Unable to access datasets.";
			}

			// Try to find by ID first
			if (Guid.TryParse(datasetNameOrId, out var datasetId))
			{
				// A valid GUID that matches no dataset is not rejected; it falls through to name
				// matching below.
				var byId = datasets.FirstOrDefault(d => d.DatasetId == datasetId);
				if (byId != null)
				{
					_context.CurrentActionState.DatasetId = byId.DatasetId;
					_context.CurrentActionState.DatasetName = byId.DatasetName;
					return $"Set dataset to: {byId.DatasetName}\n\n{GetNextStepsMessage()}";
				}
			}

			// Try to find by name
			var byName = datasets.FirstOrDefault(d =>
				d.DatasetName?.Equals(datasetNameOrId, StringComparison.OrdinalIgnoreCase) == true) ??
				datasets.FirstOrDefault(d =>
				d.DatasetName?.Contains(datasetNameOrId, StringComparison.OrdinalIgnoreCase) == true);

			// An exact name match anywhere in the list is preferred. Only when none exists does
			// the first dataset in list order that contains the text win.
			if (byName != null)
			{
				_context.CurrentActionState.DatasetId = byName.DatasetId;
				_context.CurrentActionState.DatasetName = byName.DatasetName;
				return $"Set dataset to: {byName.DatasetName}\n\n{GetNextStepsMessage()}";
			}

			// Nothing in the state changes when no dataset matches, so the earlier dataset choice,
			// if any, stays in place.
			return $"Dataset '{datasetNameOrId}' not found. Use get_available_datasets to see available datasets.";
		}

		/// <summary>
		/// Sets the recipient users for email notifications
		/// </summary>
		[KernelFunction("add_recipients")]
		[Description("Adds email recipients to the action. Can specify multiple users by name or email.")]
		public string AddRecipients(
			[Description("Comma-separated list of user names or emails to add as recipients")] string recipients)
		{
			if (!_context.CurrentActionState.IsStarted)
			{
				return "No action configuration in progress. Use start_action first.";
			}

			// Recipients can only be users returned for the current project.
			var users = _context.GetProjectUsers();
			if (users == null)
			{
				return "Unable to access users.";
			}

			// Entries are trimmed and empty ones dropped, so "Ann, , Bob " yields "Ann" and "Bob".
			// Input made only of commas adds no one, and the reply holds only the next-steps line.
			var recipientList = recipients.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			var added = new List<string>();
			var notFound = new List<string>();

			foreach (var recipient in recipientList)
			{
				// An exact name or email match is preferred. Otherwise both are substring matches
				// and the first hit wins, so a short fragment can select an unintended user.
				// Several fragments that resolve to the same user add that user once.
				var user = users.FirstOrDefault(u =>
					u.DisplayName?.Equals(recipient, StringComparison.OrdinalIgnoreCase) == true ||
					u.Emails?.Equals(recipient, StringComparison.OrdinalIgnoreCase) == true) ??
					users.FirstOrDefault(u =>
					u.DisplayName?.Contains(recipient, StringComparison.OrdinalIgnoreCase) == true ||
					u.Emails?.Contains(recipient, StringComparison.OrdinalIgnoreCase) == true);

				// A user who is already a recipient is skipped silently. That user appears in
				// neither the added list nor the not-found list.
				if (user != null && !_context.CurrentActionState.RecipientUserIds.Contains(user.UserId))
				{
					_context.CurrentActionState.RecipientUserIds.Add(user.UserId);
					// The name shown is the display name, else the email, else "Unknown". It is
					// appended alongside the user ID, so RecipientNames stays in step with
					// RecipientUserIds.
					var displayName = string.IsNullOrEmpty(user.DisplayName) ? user.Emails ?? "Unknown" : user.DisplayName;
					_context.CurrentActionState.RecipientNames.Add(displayName);
					added.Add(displayName);
				}
				else if (user == null)
				{
					notFound.Add(recipient);
				}
			}

			var response = new StringBuilder();
			if (added.Count > 0)
			{
				response.AppendLine($"Added recipients: {string.Join(", ", added)}");
			}
			if (notFound.Count > 0)
			{
				response.AppendLine($"Could not find users: {string.Join(", ", notFound)}");
			}
			// The blank line and next-steps text are always added, even when both lists above are
			// empty.
			response.AppendLine();
			response.AppendLine(GetNextStepsMessage());

			return response.ToString();
		}

		/// <summary>
		/// Sets the language for report generation
		/// </summary>
		[KernelFunction("set_language")]
		[Description("Sets the language for report generation.")]
		public string SetLanguage(
			[Description("The language (e.g., 'English', 'Spanish', 'German')")] string language)
		{
			if (!_context.CurrentActionState.IsStarted)
			{
				return "No action configuration in progress. Use start_action first.";
			}

			// This fixed list defines the only language names that can be stored in the state.
			var supportedLanguages = new[] { "English", "Arabic", "Chinese (Simplified)", "Chinese (Traditional)",
				"Czech", "Danish", "Dutch", "Finnish", "French", "German", "Greek", "Hebrew",
				"Hindi", "Hungarian", "Indonesian", "Italian", "Japanese", "Korean", "Norwegian",
				"Polish", "Portuguese", "Romanian", "Russian", "Spanish", "Swedish", "Thai",
				"Turkish", "Vietnamese" };

			// Each entry is tested for an exact match or containment in array order, and the first
			// hit wins. For example, "an" fails on English, Arabic and both Chinese entries, then
			// matches "Danish". "chinese" always yields "Chinese (Simplified)".
			var matchedLanguage = supportedLanguages.FirstOrDefault(l =>
				l.Equals(language, StringComparison.OrdinalIgnoreCase) ||
				l.Contains(language, StringComparison.OrdinalIgnoreCase));

			if (matchedLanguage != null)
			{
				_context.CurrentActionState.Language = matchedLanguage;
				return $"Set language to: {matchedLanguage}\n\n{GetNextStepsMessage()}";
			}

			// Only the first ten languages are listed, followed by an ellipsis.
			return $"Unknown language '{language}'. Available languages: {string.Join(", ", supportedLanguages.Take(10))}...";
		}

		/// <summary>
		/// Sets the process name for SOP Framework
		/// </summary>
		[KernelFunction("set_process_name")]
		[Description("Sets the process name for SOP Framework action.")]
		public string SetProcessName(
			[Description("The name of the process being documented")] string processName)
		{
			if (!_context.CurrentActionState.IsStarted)
			{
				return "No action configuration in progress. Use start_action first.";
			}

			// The name is stored as given, with no trimming or check for an empty value.
			_context.CurrentActionState.ProcessName = processName;
			return $"Set process name to: {processName}\n\n{GetNextStepsMessage()}";
		}

		/// <summary>
		/// Gets the current action configuration state
		/// </summary>
		[KernelFunction("get_current_configuration")]
		[Description("Gets the current action configuration state with all settings.")]
		public string GetCurrentConfiguration()
		{
			// There is no IsStarted guard here; the summary text for an unstarted state comes from
			// GetSummary.
			return _context.CurrentActionState.GetSummary();
		}

		/// <summary>
		/// Creates the action with the current configuration
		/// </summary>
		[KernelFunction("create_action")]
		[Description("Creates the action with the current configuration. Requires all mandatory fields to be set.")]
		public string CreateAction()
		{
			if (!_context.CurrentActionState.IsStarted)
			{
				return "No action configuration in progress. Use start_action first.";
			}

			// Completeness is checked before the database, so a missing-fields reply never touches
			// storage.
			if (!_context.CurrentActionState.IsComplete)
			{
				var missing = _context.CurrentActionState.MissingFields;
				return $"Cannot create action. Missing required fields: {string.Join(", ", missing)}";
			}

			// Without a database service nothing is built, and the configuration remains for a
			// later attempt.
			if (_context.DbService == null)
			{
				return "Database service not available.";
			}

			// Building the JSON, saving and raising the event all happen inside this block, and
			// any exception becomes a reply. The state is reset only on success, so a failed
			// create can be retried without re-entering fields.
			try
			{
				// Build the action settings JSON
				var actionSettingsJson = BuildActionSettingsJson();

				// The action is created enabled, with exactly one step numbered 1 whose type and
				// settings come from the current state.
				var addDto = new AutomatedActions.Models.AddActionDto
				{
					ProjectId = _context.ProjectId,
					ActionName = _context.CurrentActionState.ActionName,
					Description = $"Created by AI Teammate - {_context.CurrentActionState.ActionStepDisplayName}",
					Disabled = false,
					MaxRunTime = 3600,
					ActionSteps = new[]
					{
						new AutomatedActions.Models.ActionStepDto
						{
							// A fresh step ID is generated on every create, so repeated creates
							// never share step IDs.
							ActionStepId = Guid.NewGuid(),
							ActionStepNumber = 1,
							ActionStepType = _context.CurrentActionState.ActionStepType,
							ActionStepSettings = actionSettingsJson,
							Description = _context.CurrentActionState.ActionStepDisplayName
						}
					}
				};

				var domainService = new AutomatedActions.ActionDomainService(_context.DbService);
				// The Guid returned by Add is the ID passed to event handlers and shown in the
				// reply.
				var actionId = domainService.Add(addDto);

				// Handlers run before the reset, so they could still read the completed state
				// through the context.
				OnActionCreated?.Invoke(actionId);

				// The name is captured before Reset clears it, so the success reply can still show
				// it.
				var actionName = _context.CurrentActionState.ActionName;
				_context.CurrentActionState.Reset();

				return $"Successfully created action **{actionName}** (ID: {actionId}).\n\nYou can run this action from the Actions page or configure triggers to run it automatically.";
			}
			catch (Exception ex)
			{
				return $"Failed to create action: {ex.Message}";
			}
		}

		/// <summary>
		/// Cancels the current action configuration
		/// </summary>
		[KernelFunction("cancel_action")]
		[Description("Cancels the current action configuration and clears all settings.")]
		public string CancelAction()
		{
			if (!_context.CurrentActionState.IsStarted)
			{
				return "No action configuration in progress.";
			}

			// The name is read before the reset for the same reason as in CreateAction.
			var name = _context.CurrentActionState.ActionName;
			_context.CurrentActionState.Reset();

			return $"Cancelled configuration for '{name}'. Ready to start a new action.";
		}

		#region Private Methods

		/// <summary>
		/// Successful setters append this text so the model always sees which fields MissingFields
		/// still reports.
		/// </summary>
		private string GetNextStepsMessage()
		{
			var missingFields = _context.CurrentActionState.MissingFields;
			if (missingFields.Count == 0)
			{
				return "All required fields are set! You can now use create_action to create the action, or continue configuring optional settings.";
			}
			// The fields are joined on one line, for example "Still needed: Dataset, Recipients".
			return $"Still needed: {string.Join(", ", missingFields)}";
		}

		/// <summary>
		/// Serializes only the state fields that the chosen step type uses, with snake_case
		/// property names. Null optional values get per-type defaults. For example, an Insights
		/// report with no subject and the dataset "Sales" gets the subject "AI Insights Report -
		/// Sales".
		/// </summary>
		private string BuildActionSettingsJson()
		{
			var state = _context.CurrentActionState;

			// Build JSON based on action step type
			switch (state.ActionStepType)
			{
				case "ActionStepInsightsReport":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						dataset_id = state.DatasetId,
						user_list = state.RecipientUserIds,
						email_subject = state.EmailSubject ?? $"AI Insights Report - {state.DatasetName}",
						global_filtering_enabled = false,
						requesting_user_id = _context.UserId
					});

				// The automatic report carries no dataset_id or requesting_user_id; it sends the
				// language and the selected model instead.
				case "ActionStepAIAutoReport":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						language = state.Language,
						email_subject = state.EmailSubject ?? $"AI Report - {state.DatasetName}",
						user_list = state.RecipientUserIds,
						apply_global_filtering = false,
						attach_filtered_case_data = false,
						selected_model_id = state.SelectedModelId
					});

				case "ActionStepProcessAnalystReport":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						dataset_id = state.DatasetId,
						language = state.Language,
						user_list = state.RecipientUserIds,
						email_subject = state.EmailSubject ?? $"Process Analyst Report - {state.DatasetName}",
						requesting_user_id = _context.UserId
					});

				// The case list flag defaults to false when it was never set.
				case "ActionStepGrcReport":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						dataset_id = state.DatasetId,
						language = state.Language,
						include_case_list = state.IncludeCaseList ?? false,
						user_list = state.RecipientUserIds,
						email_subject = state.EmailSubject ?? $"GRC Report - {state.DatasetName}",
						requesting_user_id = _context.UserId
					});

				// Both the resource analysis and BPMN flags default to true here. The default
				// subject is built from ProcessName rather than the dataset name.
				case "ActionStepSopFramework":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						dataset_id = state.DatasetId,
						process_name = state.ProcessName,
						language = state.Language,
						include_resource_analysis = state.IncludeResourceAnalysis ?? true,
						generate_bpmn = state.GenerateBpmn ?? true,
						user_list = state.RecipientUserIds,
						email_subject = state.EmailSubject ?? $"SOP Framework - {state.ProcessName}",
						requesting_user_id = _context.UserId
					});

				// This step has no subject or dataset field. Errors and warnings are included by
				// default, and long-running entries are not.
				case "ErrorWarningReportEmailActionStep":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						user_list = state.RecipientUserIds,
						include_errors = state.IncludeErrors ?? true,
						include_warnings = state.IncludeWarnings ?? true,
						include_long_running = state.IncludeLongRunning ?? false
					});

				// The default subject is fixed text, since this step records no dataset.
				case "DataGridEmailActionStep":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						user_list = state.RecipientUserIds,
						email_subject = state.EmailSubject ?? "Data Grid Report"
					});

				// Only the script text is stored; no recipients, language or dataset are written
				// for this type.
				case "ActionStepPythonScript":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						script = state.PythonScript
					});

				// Only the Data Designer project ID is written, and it comes from the state rather
				// than from the context's ProjectId.
				case "ActionStepRunDataDesigner":
					return Newtonsoft.Json.JsonConvert.SerializeObject(new
					{
						project_id = state.DataDesignerProjectId
					});

				// StartAction stores only mapped type names, each of which has a case above. This
				// branch is reached only if the state holds some other type, and then it yields an
				// empty JSON object.
				default:
					return "{}";
			}
		}

		#endregion
	}
}
