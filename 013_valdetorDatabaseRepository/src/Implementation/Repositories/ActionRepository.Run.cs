#nullable enable
using valdetor.SuperLogging;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// What the automated-action scheduler and runner write on an action: next run times, the
    /// running status and the last run's result.
    /// </summary>
    public partial class ActionRepository
    {
        /// <summary>
        /// Writes the NextRunTime of the action and of each of its triggers, as they are set on the
        /// given object, straight in the database; nothing else of the action is saved.
        /// </summary>
        public void SaveNextRuntimes(TblAction action)
        {
            ArgumentNullException.ThrowIfNull(action, nameof(action));

            var nextRunTime = action.NextRunTime;
            Context.TblActions
                .Where(a => a.ActionId == action.ActionId)
                .ExecuteUpdate(s => s.SetProperty(a => a.NextRunTime, nextRunTime));

            foreach (var trigger in action.TblActionTriggers)
            {
                var triggerId = trigger.ActionTriggerId;
                var triggerNextRunTime = trigger.NextRunTime;
                Context.TblActionTriggers
                    .Where(t => t.ActionTriggerId == triggerId)
                    .ExecuteUpdate(s => s.SetProperty(t => t.NextRunTime, triggerNextRunTime));
            }

            ResetTrackerStateAfterDirectUpdate(action.ActionId);
        }

        /// <summary>
        /// Marks the action as running (ActionStatus "Processing").
        /// </summary>
        public void SetStatusToProcessing(Guid actionId)
        {
            var action = Context.TblActions.Find(actionId);
            if (action == null)
            {
                Log.Information($"{GetType().Name}::{nameof(SetStatusToProcessing)}. Attempt to update a non-existing entity. Id: '{actionId}'");
                return;
            }

            action.ActionStatus = Processing;
            Context.SaveChanges();
        }

        /// <summary>
        /// Records the end of a run: its time and result, which also becomes the action's status, so
        /// it is no longer "Processing".
        /// </summary>
        public void UpdateRunResult(Guid actionId, DateTime lastRunTime, string lastRunResult)
        {
            var action = Context.TblActions.Find(actionId);
            if (action == null)
            {
                Log.Information($"{GetType().Name}::{nameof(UpdateRunResult)}. Attempt to update a non-existing entity. Id: '{actionId}'");
                return;
            }

            action.LastRunTime = lastRunTime;
            action.LastRunResult = lastRunResult;
            action.ActionStatus = lastRunResult;
            Context.SaveChanges();
        }
    }
}
