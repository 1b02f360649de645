/*
 * Exposes action management to a Semantic Kernel model as kernel functions that each return
 * readable Markdown-style text instead of structured data. Every tool first checks the context's
 * DbService and then resolves the target through FindAction, which reloads the project's actions
 * and matches by ID, exact name or name fragment. Reads and writes then go through a fresh
 * ActionDomainService, or straight to the execution queue table for history. Errors from the
 * service calls inside try blocks come back to the model as message strings. Successful edits
 * raise OnActionUpdated and deletion raises OnActionDeleted, so subscribers can refresh their
 * views.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Microsoft.SemanticKernel;
using valdetor.SemanticKernel.Actions.Context;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;

namespace valdetor.SemanticKernel.Actions.Plugins
{
    /// <summary>
    /// Plugin for querying and managing actions in a project.
    /// Provides tools for viewing action details, list actions, and editing action metadata.
    /// </summary>
    public class ActionsManagerPlugin
    {
        /// <summary>
        /// Supplies DbService, ProjectId and ProjectName to every tool; it is set once in the
        /// constructor and all lookups are scoped to its project.
        /// </summary>
        private readonly ActionsContext _context;

        /// <summary>
        /// Event fired when a action is updated.
        /// </summary>
        public event Action OnActionUpdated;

        /// <summary>
        /// Event fired when a action is deleted.
        /// </summary>
        public event Action OnActionDeleted;

        /// <summary>
        /// Creates a new instance of the ActionsManagerPlugin.
        /// </summary>
        /// <param name="context">The actions context with services and event triggers</param>
        public ActionsManagerPlugin(ActionsContext context)
        {
            // A null context is rejected here so later code can dereference _context freely, but
            // DbService inside it may still be null, which is why each tool and FindAction test it
            // separately.
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        #region Query Tools

        /// <summary>
        /// Gets full details of a specific action.
        /// </summary>
        [KernelFunction("get_action_details")]
        [Description("Gets full details of an existing action including steps, triggers, and execution history.")]
        public string GetActionDetails(
            [Description("The action name or ID to look up")]
            string actionNameOrId)
        {
            // Returning a message rather than throwing lets the model relay the problem to the
            // user; the same check opens every tool.
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            // Resolution order is GUID, then case-insensitive exact name, then name fragment, and
            // the first match in each pass wins.
            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                // The reply names list_all_actions so the model has a next step when its guess of
                // the name fails.
                return $"Action '{actionNameOrId}' not found. Use list_all_actions to see available actions.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"# Action: {action.ActionName}");
            sb.AppendLine();
            sb.AppendLine($"**ID:** {action.ActionId}");
            // The stored Disabled flag is shown inverted as Enabled or Disabled, matching the
            // wording used by the enable and disable tools.
            sb.AppendLine($"**Status:** {(action.Disabled ? "Disabled" : "Enabled")}");

            if (!string.IsNullOrEmpty(action.Description))
            {
                sb.AppendLine($"**Description:** {action.Description}");
            }

            sb.AppendLine($"**Max Run Time:** {action.MaxRunTime} seconds");
            // Dates are printed to the minute as stored, with no time zone conversion in this
            // method.
            sb.AppendLine($"**Created:** {action.DateCreated:yyyy-MM-dd HH:mm}");

            if (action.DateModified.HasValue)
            {
                sb.AppendLine($"**Modified:** {action.DateModified.Value:yyyy-MM-dd HH:mm}");
            }

            sb.AppendLine();
            sb.AppendLine("## Last Run");
            if (action.LastRunTime.HasValue)
            {
                sb.AppendLine($"- **Time:** {action.LastRunTime.Value:yyyy-MM-dd HH:mm}");
                // A run time with a null result is shown as Unknown rather than leaving the field
                // blank.
                sb.AppendLine($"- **Result:** {action.LastRunResult ?? "Unknown"}");
            }
            else
            {
                sb.AppendLine("- Never run");
            }

            sb.AppendLine();
            sb.AppendLine("## Next Run");
            if (action.NextRunTime.HasValue)
            {
                sb.AppendLine($"- **Scheduled:** {action.NextRunTime.Value:yyyy-MM-dd HH:mm}");
            }
            else
            {
                // Only a null NextRunTime is tested here; the reasons in parentheses are fixed
                // text, not checked against triggers or the Disabled flag.
                sb.AppendLine("- Not scheduled (no active triggers or action disabled)");
            }

            // Show steps
            sb.AppendLine();
            sb.AppendLine("## Steps");
            if (action.ActionSteps.Length > 0)
            {
                // Steps are sorted by ActionStepNumber before printing, so steps stored as 3, 1, 2
                // appear as 1, 2, 3.
                foreach (var step in action.ActionSteps.OrderBy(s => s.ActionStepNumber))
                {
                    sb.AppendLine($"- **Step {step.ActionStepNumber}:** {step.ActionStepType}");
                    if (!string.IsNullOrEmpty(step.Description))
                    {
                        sb.AppendLine($"  Description: {step.Description}");
                    }
                }
            }
            else
            {
                sb.AppendLine("- No steps configured");
            }

            // Show triggers
            sb.AppendLine();
            sb.AppendLine("## Triggers");
            // Triggers are printed in stored order, unlike steps, and each line carries the
            // trigger ID that remove_action_trigger expects.
            if (action.ActionTriggers.Length > 0)
            {
                foreach (var trigger in action.ActionTriggers)
                {
                    // Scheduler types get friendly labels; any other type falls back to its enum
                    // name.
                    var triggerTypeDisplay = GetTriggerTypeDisplay(trigger.ActionTriggerType);
                    sb.AppendLine($"- **{triggerTypeDisplay}** (ID: {trigger.ActionTriggerId})");
                    sb.AppendLine($"  Start Date: {trigger.StartDate:yyyy-MM-dd}");
                    if (!string.IsNullOrEmpty(trigger.Frequency))
                    {
                        sb.AppendLine($"  Frequency: {trigger.Frequency}");
                    }
                }
            }
            else
            {
                // The same fixed text is used whenever the trigger array is empty, whatever the
                // Disabled flag holds.
                sb.AppendLine("- No triggers configured (action will not run automatically)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Lists all actions in the project with summary information.
        /// </summary>
        [KernelFunction("list_all_actions")]
        [Description("Lists all actions in the project with status, last run result, and next scheduled run.")]
        public string ListAllActions()
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            // A new domain service is built per call around the shared DbService; no service
            // instance is kept between tool calls.
            var actionService = new ActionDomainService(_context.DbService);
            // Only the actions of the context's project are listed, the same set FindAction
            // searches.
            var actions = actionService.GetActionsForProject(_context.ProjectId);

            if (actions.Length == 0)
            {
                return "No actions found in this project.";
            }

            var sb = new StringBuilder();
            sb.AppendLine($"# Actions in {_context.ProjectName}");
            sb.AppendLine();
            sb.AppendLine($"**Total:** {actions.Length} action(s)");
            sb.AppendLine();

            // Separate enabled and disabled
            var enabledActions = actions.Where(a => !a.Disabled).ToArray();
            // Actions are split by the Disabled flag so enabled ones are listed first, each group
            // sorted by name with the default string comparer.
            var disabledActions = actions.Where(a => a.Disabled).ToArray();

            if (enabledActions.Length > 0)
            {
                sb.AppendLine("## Active Actions");
                foreach (var action in enabledActions.OrderBy(a => a.ActionName))
                {
                    FormatActionSummary(sb, action);
                }
                // The blank separator line is added only after a non-empty active section, so a
                // list of only disabled actions starts straight with its heading.
                sb.AppendLine();
            }

            if (disabledActions.Length > 0)
            {
                sb.AppendLine("## Disabled Actions");
                foreach (var action in disabledActions.OrderBy(a => a.ActionName))
                {
                    FormatActionSummary(sb, action);
                }
            }

            return sb.ToString();
        }

        #endregion

        #region Edit Tools

        /// <summary>
        /// Renames an existing action.
        /// </summary>
        [KernelFunction("edit_action_name")]
        [Description("Renames an existing action.")]
        public string EditActionName(
            [Description("The current action name or ID")]
            string actionNameOrId,
            [Description("The new name for the action")]
            string newName)
        {
            // Edit tools share the pattern of checking the database, resolving the action, then
            // writing inside a try block that turns exceptions into messages.
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            // The lookup runs before the name is validated, so an unknown action is reported even
            // when the new name is blank.
            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            // Null, empty and whitespace-only names are rejected; a valid name is passed on as
            // given, without trimming.
            if (string.IsNullOrWhiteSpace(newName))
            {
                return "New name cannot be empty.";
            }

            try
            {
                var actionService = new ActionDomainService(_context.DbService);
                // The update carries every field copied from the current action, with only the
                // name replaced, so the other fields are written back as they were read.
                var updateDto = CreateUpdateDtoFromAction(action);
                updateDto.ActionName = newName;
                actionService.Update(action.ActionId, updateDto);

                // The event fires only after Update returns without an exception, so listeners
                // never refresh for a failed rename.
                OnActionUpdated?.Invoke();
                // action still holds the old name because only the separate DTO was changed, which
                // lets the reply show both names.
                return $"Renamed action from '{action.ActionName}' to '{newName}'.";
            }
            catch (DuplicateActionNameException)
            {
                // The duplicate-name case gets its own message so the model can ask for another
                // name; C# requires this specific catch to come before the general one.
                return $"An action named '{newName}' already exists. Please choose a different name.";
            }
            catch (Exception ex)
            {
                // Any other exception's message is passed back verbatim to the model.
                return $"Failed to rename action: {ex.Message}";
            }
        }

        /// <summary>
        /// Updates the description of an action.
        /// </summary>
        [KernelFunction("edit_action_description")]
        [Description("Updates the description of an existing action.")]
        public string EditActionDescription(
            [Description("The action name or ID")]
            string actionNameOrId,
            [Description("The new description for the action")]
            string description)
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            try
            {
                var actionService = new ActionDomainService(_context.DbService);
                var updateDto = CreateUpdateDtoFromAction(action);
                // The description is not validated, so null or empty text goes to the service
                // unchanged.
                updateDto.Description = description;
                actionService.Update(action.ActionId, updateDto);

                OnActionUpdated?.Invoke();
                return $"Updated description for action '{action.ActionName}'.";
            }
            catch (Exception ex)
            {
                return $"Failed to update description: {ex.Message}";
            }
        }

        /// <summary>
        /// Enables an action so it can run on schedule.
        /// </summary>
        [KernelFunction("enable_action")]
        [Description("Enables an action so it can run on its scheduled triggers.")]
        public string EnableAction(
            [Description("The action name or ID to enable")]
            string actionNameOrId)
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            // An already enabled action returns early, so no write happens and OnActionUpdated is
            // not raised.
            if (!action.Disabled)
            {
                return $"Action '{action.ActionName}' is already enabled.";
            }

            try
            {
                var actionService = new ActionDomainService(_context.DbService);
                // Enabling goes through a dedicated service call by ID instead of a full
                // UpdateActionDto.
                actionService.Enable(action.ActionId);

                OnActionUpdated?.Invoke();
                return $"Enabled action '{action.ActionName}'. It will now run according to its triggers.";
            }
            catch (Exception ex)
            {
                return $"Failed to enable action: {ex.Message}";
            }
        }

        /// <summary>
        /// Disables an action to prevent it from running.
        /// </summary>
        [KernelFunction("disable_action")]
        [Description("Disables an action to prevent it from running on schedule.")]
        public string DisableAction(
            [Description("The action name or ID to disable")]
            string actionNameOrId)
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            // Mirrors EnableAction: an already disabled action returns early with no write and no
            // event.
            if (action.Disabled)
            {
                return $"Action '{action.ActionName}' is already disabled.";
            }

            try
            {
                var actionService = new ActionDomainService(_context.DbService);
                // Disabling likewise uses a dedicated call by ID, leaving the other fields
                // untouched here.
                actionService.Disable(action.ActionId);

                OnActionUpdated?.Invoke();
                return $"Disabled action '{action.ActionName}'. It will no longer run automatically.";
            }
            catch (Exception ex)
            {
                return $"Failed to disable action: {ex.Message}";
            }
        }

        /// <summary>
        /// Deletes an action permanently.
        /// </summary>
        [KernelFunction("delete_action")]
        [Description("Permanently deletes an action. This cannot be undone. The user should confirm before calling this.")]
        public string DeleteAction(
            [Description("The action name or ID to delete")]
            string actionNameOrId)
        {
            // Deletion happens on the first call; any confirmation the function description asks
            // for is left to the model before it calls this tool.
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            try
            {
                // The name is copied before the delete call so the reply can still name the
                // removed action.
                var actionName = action.ActionName;
                var actionService = new ActionDomainService(_context.DbService);
                actionService.Delete(action.ActionId);

                // Deletion raises OnActionDeleted instead of OnActionUpdated, letting listeners
                // treat removal differently from edits.
                OnActionDeleted?.Invoke();
                return $"Deleted action '{actionName}' permanently.";
            }
            catch (Exception ex)
            {
                return $"Failed to delete action: {ex.Message}";
            }
        }

        #endregion

        #region Execution Tools

        /// <summary>
        /// Triggers immediate execution of an action.
        /// </summary>
        [KernelFunction("run_action")]
        [Description("Manually triggers an action to run immediately, regardless of its schedule.")]
        public string RunAction(
            [Description("The action name or ID to execute")]
            string actionNameOrId)
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            try
            {
                var actionService = new ActionDomainService(_context.DbService);

                // This is a non-blocking call - the action runs in the background
                var executionItem = actionService.AddToExecutionQueueOnly(action.ActionId, ActionTriggerByType.Manual);

                // No event is raised because the action definition itself is unchanged; the reply
                // gives the execution ID and points to the history tool for the outcome.
                return $"Action '{action.ActionName}' has been queued for execution.\n\n" +
                       $"Execution ID: {executionItem.ActionExecutionId}\n" +
                       $"Status: Queued\n\n" +
                       $"The action will start running shortly. Use get_action_execution_history to check the result.";
            }
            catch (Exception ex)
            {
                // Failures while queueing are reported as failure to execute, since queueing is
                // the only step this tool performs.
                return $"Failed to execute action: {ex.Message}";
            }
        }

        /// <summary>
        /// Gets the recent execution history for an action.
        /// </summary>
        [KernelFunction("get_action_execution_history")]
        [Description("Gets the recent execution history for an action, showing when it ran and the results.")]
        public string GetActionExecutionHistory(
            [Description("The action name or ID")]
            string actionNameOrId,
            [Description("Maximum number of executions to return (default 5)")]
            int limit = 5)
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            try
            {
                // History is read straight from the queue table on Database rather than through
                // ActionDomainService.
                var db = _context.DbService.Database;
                // The null-conditional lets a null result from GetByAction end as a null list,
                // handled below; entries are ordered newest first and cut to limit, so 8 entries
                // with limit 5 give the 5 newest, and a limit of 0 or less gives none.
                var executions = db.ActionExecutionQueues.GetByAction(action.ActionId)?
                    .OrderByDescending(e => e.DateCreated)
                    .Take(limit)
                    .ToList();

                // Both a null list and an empty one, including the empty result of a limit of 0 or
                // less, produce the same no-history message.
                if (executions == null || executions.Count == 0)
                {
                    return $"No execution history found for action '{action.ActionName}'.";
                }

                var sb = new StringBuilder();
                sb.AppendLine($"# Execution History: {action.ActionName}");
                sb.AppendLine();
                // The count shown is the number actually returned, which can be below the
                // requested limit.
                sb.AppendLine($"Showing last {executions.Count} execution(s):");
                sb.AppendLine();

                foreach (var execution in executions)
                {
                    // Each heading uses the queue entry's creation time, with seconds; the start
                    // and end lines below show time of day only.
                    sb.AppendLine($"## {execution.DateCreated:yyyy-MM-dd HH:mm:ss}");
                    sb.AppendLine($"- **Execution ID:** {execution.ActionExecutionId}");
                    // A null status is shown as Pending.
                    sb.AppendLine($"- **Status:** {execution.Status ?? "Pending"}");

                    if (execution.DateStarted.HasValue)
                    {
                        sb.AppendLine($"- **Started:** {execution.DateStarted.Value:HH:mm:ss}");
                    }
                    if (execution.DateEnded.HasValue)
                    {
                        sb.AppendLine($"- **Ended:** {execution.DateEnded.Value:HH:mm:ss}");
                        if (execution.DateStarted.HasValue)
                        {
                            // Duration needs both timestamps; for example a start at 10:00:00 and
                            // an end at 10:01:30.5 print 90.5 seconds.
                            var duration = execution.DateEnded.Value - execution.DateStarted.Value;
                            sb.AppendLine($"- **Duration:** {duration.TotalSeconds:F1} seconds");
                        }
                    }
                    if (!string.IsNullOrEmpty(execution.Notes))
                    {
                        sb.AppendLine($"- **Notes:** {execution.Notes}");
                    }
                    sb.AppendLine();
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                return $"Failed to get execution history: {ex.Message}";
            }
        }

        #endregion

        #region Trigger Tools

        /// <summary>
        /// Removes a trigger from an action.
        /// </summary>
        [KernelFunction("remove_action_trigger")]
        [Description("Removes a schedule trigger from an action.")]
        public string RemoveActionTrigger(
            [Description("The action name or ID")]
            string actionNameOrId,
            [Description("The trigger ID to remove")]
            string triggerId)
        {
            if (_context.DbService == null)
            {
                return "Database service not available.";
            }

            var action = FindAction(actionNameOrId);
            if (action == null)
            {
                return $"Action '{actionNameOrId}' not found.";
            }

            // Trigger IDs must parse as GUIDs, which is the form get_action_details prints them
            // in.
            if (!Guid.TryParse(triggerId, out var triggerGuid))
            {
                return "Invalid trigger ID format.";
            }

            // Only triggers of the resolved action are searched, so an ID belonging to another
            // action is reported as not found here.
            var trigger = action.ActionTriggers.FirstOrDefault(t => t.ActionTriggerId == triggerGuid);
            if (trigger == null)
            {
                return $"Trigger '{triggerId}' not found in action '{action.ActionName}'.";
            }

            try
            {
                var actionService = new ActionDomainService(_context.DbService);
                actionService.DeleteTrigger(action.ActionId, triggerGuid);

                OnActionUpdated?.Invoke();
                // The count comes from the snapshot taken before deletion minus one, so an action
                // that had 3 triggers is reported as having 2.
                return $"Removed trigger from action '{action.ActionName}'. The action now has {action.ActionTriggers.Length - 1} trigger(s).";
            }
            catch (Exception ex)
            {
                return $"Failed to remove trigger: {ex.Message}";
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Reloads every action in the project on each call and tries three passes: GUID match on
        /// ActionId, case-insensitive exact name, then case-insensitive substring of the name; it
        /// returns null when DbService is missing or nothing matches.
        /// </summary>
        private GetActionDto FindAction(string actionNameOrId)
        {
            if (_context.DbService == null)
            {
                return null;
            }

            var actionService = new ActionDomainService(_context.DbService);
            var actions = actionService.GetActionsForProject(_context.ProjectId);

            // Try by ID first
            if (Guid.TryParse(actionNameOrId, out var actionId))
            {
                // A string that parses as a GUID but matches no ID falls through to the name
                // passes instead of failing.
                var actionById = actions.FirstOrDefault(a => a.ActionId == actionId);
                if (actionById != null)
                {
                    return actionById;
                }
            }

            // Try by exact name
            var actionByExactName = actions.FirstOrDefault(a => a.ActionName.Equals(actionNameOrId, StringComparison.OrdinalIgnoreCase));
            // An exact name match wins over fragments, so "Backup" picks the action named Backup
            // even when "Nightly Backup" is also present.
            if (actionByExactName != null)
            {
                return actionByExactName;
            }

            // Try partial name match
            if (string.IsNullOrWhiteSpace(actionNameOrId))
            {
                // An empty string is contained in every name, so without this check blank input
                // would select the first action in the project.
                return null;
            }
            // With several fragment matches the first in the service's returned order wins, so
            // "log" may pick either "Log Cleanup" or "Export Logs".
            return actions.FirstOrDefault(a => a.ActionName.Contains(actionNameOrId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Appends one action's block for ListAllActions; dates omit the year to keep the list
        /// compact.
        /// </summary>
        private void FormatActionSummary(StringBuilder sb, GetActionDto action)
        {
            // Enabled actions get an empty note, leaving a trailing space after the name in the
            // heading.
            var disabledNote = action.Disabled ? "(Disabled)" : "";
            var lastRun = action.LastRunTime.HasValue
                ? $"{action.LastRunTime.Value:MM-dd HH:mm}"
                : "Never";
            // A missing last result prints as a dash inside the parentheses of the Last Run line.
            var lastResult = action.LastRunResult ?? "-";
            var nextRun = action.NextRunTime.HasValue
                ? $"{action.NextRunTime.Value:MM-dd HH:mm}"
                : "Not scheduled";

            sb.AppendLine($"### {action.ActionName} {disabledNote}");
            sb.AppendLine($"- Last Run: {lastRun} ({lastResult})");
            sb.AppendLine($"- Next Run: {nextRun}");
            // Only counts are shown here; get_action_details lists the steps and triggers
            // themselves.
            sb.AppendLine($"- Steps: {action.ActionSteps.Length}, Triggers: {action.ActionTriggers.Length}");
            sb.AppendLine();
        }

        /// <summary>
        /// Copies every field UpdateActionDto carries so callers can change one field and write the
        /// rest back unchanged; the entity, step and trigger arrays are assigned by reference, not
        /// cloned.
        /// </summary>
        private UpdateActionDto CreateUpdateDtoFromAction(GetActionDto action)
        {
            return new UpdateActionDto
            {
                ActionName = action.ActionName,
                Description = action.Description,
                MaxRunTime = action.MaxRunTime,
                OnErrorActionId = action.OnErrorActionId,
                ParameterJson = action.ParameterJson,
                OutputJson = action.OutputJson,
                Disabled = action.Disabled,
                ActionEntities = action.ActionEntities,
                ActionSteps = action.ActionSteps,
                ActionTriggers = action.ActionTriggers
            };
        }

        private string GetTriggerTypeDisplay(ActionTriggerType triggerType)
        {
            // Only the five scheduler types have labels; any other enum value, including ones
            // added later, prints its enum name.
            return triggerType switch
            {
                ActionTriggerType.MinuteScheduler => "Every Minute",
                ActionTriggerType.HourlyScheduler => "Hourly",
                ActionTriggerType.DailyScheduler => "Daily",
                ActionTriggerType.WeeklyScheduler => "Weekly",
                ActionTriggerType.MonthlyScheduler => "Monthly",
                _ => triggerType.ToString()
            };
        }

        #endregion
    }
}
