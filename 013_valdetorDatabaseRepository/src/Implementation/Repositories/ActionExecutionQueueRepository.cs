using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository.Repositories;
using valdetor.SuperLogging;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class ActionExecutionQueueRepository : Repository<TblActionExecutionQueue>
	{
		public const string Cancelled = "Cancelled";

		public ActionExecutionQueueRepository(ValdetorContext context) : base(context)
		{
		}

        /// <summary>
        /// Stamps DateCreated (UTC) on a new row that has none, since the queue is taken in that
        /// order and its stale rows are found by it.
        /// </summary>
        public override void Add(TblActionExecutionQueue entity)
        {
            if (entity.DateCreated == default)
            {
                entity.DateCreated = DateTime.UtcNow;
            }
            base.Add(entity);
        }

        /// <summary>
        /// Throws when no row matches, unlike GetByExecutionId, which returns null. With
        /// trackEntity false the result is detached, so changes to it are not saved by SaveChanges.
        /// </summary>
        public TblActionExecutionQueue Get(Guid actionExecutionId, bool trackEntity = true)
        {
            var entityQuery = Context.TblActionExecutionQueues
                .Where(p => p.ActionExecutionId == actionExecutionId);

            if (!trackEntity)
            {
                entityQuery = entityQuery.AsNoTracking();
            }

            TblActionExecutionQueue entity = entityQuery.FirstOrDefault();
            if (entity == null)
            {
                throw new ArgumentException($"Couldn't find an action execution queue item with id '{actionExecutionId}'");
            }

            return entity;
        }

		/// <summary>
        /// Getting a list of actions that can be used to display in the action history tab
        /// </summary>
        /// <param name="actionId"></param>
        /// <param name="amount"></param>
		public async Task<List<(Guid ActionExecutionId, string Status, DateTime? DateStarted, DateTime? DateEnded, bool HasNotes)>> GetTopX(Guid actionId, int amount = 1000)
        {
            var returnItem = await Context.TblActionExecutionQueues.AsNoTracking()
            .Where(p => p.ActionId == actionId)
            .OrderByDescending(x => x.DateCreated)
            .ThenBy(x => x.DateStarted)
            .Take(amount)
            .Select(x => new
            {
                x.ActionExecutionId,
                x.Status,
                x.DateStarted,
                x.DateEnded,
                HasNotes = string.IsNullOrWhiteSpace(x.Notes) == false
            })
            .ToListAsync();

            // The tuple is built after ToListAsync because tuple literals cannot appear in the
            // expression tree EF translates.
            return returnItem
                .Select(x => (x.ActionExecutionId, x.Status, x.DateStarted, x.DateEnded, x.HasNotes))
                .ToList();

        }


        /// <summary>
        /// Retrieves a list of actions for a particular ActionId
        /// </summary>
        /// <param name="actionId">The action to get the execution history for</param>
        /// <returns>The execution queue information. An empty array is returned if no rows exist</returns>
        public TblActionExecutionQueue[] GetByAction(Guid actionId)
        {
            return Context.TblActionExecutionQueues.Where(p => p.ActionId == actionId).ToArray();
        }

        /// <summary>
        /// Returns the last inserted row, or null if this action doesn't exist
        /// </summary>
        /// <param name="actionId">The action to search for</param>
        public TblActionExecutionQueue GetLastByAction(Guid actionId)
        {
            return Context.TblActionExecutionQueues.Where(p => p.ActionId == actionId).OrderByDescending(p => p.DateCreated).FirstOrDefault();
        }

        /// <summary>
        /// Returns the ActionExecutionQueue with the given ID, otherwise NULL
        /// </summary>
        public TblActionExecutionQueue GetByExecutionId(Guid executionId)
        {
            return Context.TblActionExecutionQueues.Where(p => p.ActionExecutionId == executionId).FirstOrDefault();
        }

        public bool IsProcessing(Guid executionId)
        {
            // A missing execution counts as not processing rather than throwing.
            var queue = GetByExecutionId(executionId);
            if (queue == null)
                return false;

            return queue.Status == "Processing";
        }

        /// <summary>
        /// Retrieves a list of actions for a particular status
        /// </summary>
        /// <param name="status">Get all actions with this status, a null value will return all new actions</param>
        public TblActionExecutionQueue[] GetByStatus(string status)
        {
            return Context.TblActionExecutionQueues.Where(p => p.Status == status).ToArray();
        }

        /// <summary>
        /// Updates the execution status of an action
        /// </summary>
        /// <param name="actionExecutionId">The action execution id to update</param>
        /// <param name="status">The action status</param>
        /// <param name="dateStarted">(optional) The date that the action was started</param>
        /// <param name="dateEnded">(optional) The date that the action was completed</param>
        /// <param name="notes">(optional) Additional notes to include in the execution report</param>
        public void UpdateStatus(Guid actionExecutionId, string status, DateTime? dateStarted = null, DateTime? dateEnded = null, string notes = null)
        {
            ArgumentException.ThrowIfNullOrEmpty(status, nameof(status));

            // Find checks entities the context already tracks before going to the database.
            TblActionExecutionQueue queue = Context.TblActionExecutionQueues.Find(actionExecutionId);
            if (queue == null)
            {
                throw new ArgumentException($"Couldn't find entity with id: {actionExecutionId}");
            }

            queue.Status = status;

            // Dates are only overwritten when given, so passing null leaves the stored value as it
            // is.
            if (dateStarted.HasValue)
                queue.DateStarted = dateStarted;

            if (dateEnded.HasValue)
                queue.DateEnded = dateEnded;

            // Notes are appended to what is stored, never replaced. Null leaves them unchanged.
            if (notes != null)
                queue.Notes += notes;

            // Records the machine that made the latest status change.
            queue.MachineName = Environment.MachineName;
            Context.TblActionExecutionQueues.Update(queue);
            Context.SaveChanges();
        }

        /// <summary>
        /// Get the next item in the execution queue
        /// </summary>
        public TblActionExecutionQueue PopNextQueueItem_OLD(string newStatus)
        {
            // This is the only function of this repository that uses a custom transaction.
            // Generally, all repositories use the context's SaveChanges() as their built-in transaction.
            var strategy = Context.Database.CreateExecutionStrategy();
            TblActionExecutionQueue lockedAction = null;
            // The execution strategy may retry the whole delegate, so the transaction is opened
            // inside it and each retry starts a fresh one.
            strategy.Execute(() =>
            {
                // Serializable isolation keeps two workers from both claiming the same waiting
                // row.
                using (var transaction = Context.Database.BeginTransaction(System.Data.IsolationLevel.Serializable))
                {
                    try
                    {
                        // The cast to a list is important, as it'll force the transaction to resolve it immediately
                        var nextActionExecutionIds = Context.TblActionExecutionQueues.Where(a => a.Status == null)
                            .OrderByDescending(a => a.DateCreated)
                            .Select(a => a.ActionExecutionId)
                            .Take(1).ToList();


                        if (nextActionExecutionIds.Count > 0)
                        {
                            lockedAction = Context.TblActionExecutionQueues.Where(a => a.ActionExecutionId == nextActionExecutionIds[0]).FirstOrDefault();
                            // Status is checked again on the reloaded row, so a row another worker
                            // already claimed is returned unchanged.
                            if (lockedAction != null && lockedAction.Status == null)
                            {
                                lockedAction.Status = newStatus;
                                Context.SaveChanges();
                            }
                        }
                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        // On failure the claim is rolled back and null is returned, the same as an
                        // empty queue.
                        transaction.Rollback();
                        Log.Error(ex, "There was an error trying to get the next Action Queue Item");
                        lockedAction = null;
                    }
                }
            });

            return lockedAction;
        }

        /// <summary>
        /// Claims the oldest waiting row (Status null): sets its Status to newStatus, DateStarted
        /// and MachineName, and returns it; null when nothing waits. The claim only succeeds while
        /// the row is still waiting, so two runners never take the same row.
        /// </summary>
        public TblActionExecutionQueue PopNextQueueItem(string newStatus)
        {
            ArgumentException.ThrowIfNullOrEmpty(newStatus, nameof(newStatus));

            while (true)
            {
                var nextId = Context.TblActionExecutionQueues.AsNoTracking()
                    .Where(a => a.Status == null)
                    .OrderBy(a => a.DateCreated)
                    .Select(a => (Guid?)a.ActionExecutionId)
                    .FirstOrDefault();

                if (nextId == null)
                {
                    return null;
                }

                var now = DateTime.UtcNow;
                var machineName = Environment.MachineName;
                var claimed = Context.TblActionExecutionQueues
                    .Where(a => a.ActionExecutionId == nextId.Value && a.Status == null)
                    .ExecuteUpdate(s => s
                        .SetProperty(a => a.Status, newStatus)
                        .SetProperty(a => a.DateStarted, now)
                        .SetProperty(a => a.MachineName, machineName));

                if (claimed == 1)
                {
                    // A copy tracked from before the claim would hide the new values.
                    var tracked = Context.ChangeTracker.Entries<TblActionExecutionQueue>()
                        .FirstOrDefault(e => e.Entity.ActionExecutionId == nextId.Value);
                    if (tracked != null)
                    {
                        tracked.Reload();
                        return tracked.Entity;
                    }
                    return Context.TblActionExecutionQueues.AsNoTracking().First(a => a.ActionExecutionId == nextId.Value);
                }
            }
        }

        /// <summary>
        /// Ends rows that can no longer run: waiting (Status null) longer than queuedTimeout since
        /// DateCreated, or "Processing" longer than processingTimeout since DateStarted. They get
        /// Status "Cancelled", DateEnded and a note. Returns how many rows were ended.
        /// </summary>
        public int CleanupStaleQueueItems(TimeSpan queuedTimeout, TimeSpan processingTimeout)
        {
            var now = DateTime.UtcNow;
            var queuedBefore = now - queuedTimeout;
            var processingBefore = now - processingTimeout;

            var stale = Context.TblActionExecutionQueues
                .Where(q => (q.Status == null && q.DateCreated < queuedBefore)
                    || (q.Status == "Processing" && q.DateStarted < processingBefore))
                .ToList();

            foreach (var queue in stale)
            {
                queue.Notes += queue.Status == null
                    ? $"Cancelled: still waiting after {queuedTimeout}."
                    : $"Cancelled: still processing after {processingTimeout}.";
                queue.Status = Cancelled;
                queue.DateEnded = now;
                queue.MachineName = Environment.MachineName;
            }

            if (stale.Count > 0)
            {
                Context.SaveChanges();
                Log.Information($"ActionExecutionQueueRepository::CleanupStaleQueueItems. {stale.Count} stale queue item(s) cancelled");
            }

            return stale.Count;
        }

		/// <summary>
        /// Adds an action to the execution queue
        /// </summary>
        /// <param name="action">The action the execution is for (refers to a row in TblAction)</param>
		/// <returns>The entity added to the database</returns>
        public TblActionExecutionQueue AddToExecutionQueue(TblAction action)
        {
            // Status is left null, which marks the row as waiting. That is what the claim query
            // and GetRunningActionsForProject look for. The id is generated here, so it can be
            // logged before saving.
            var retVal = new TblActionExecutionQueue()
            {
                ActionId = action.ActionId,
                ActionExecutionId = Guid.NewGuid(),
                DateCreated = DateTime.UtcNow
            };
            Context.TblActionExecutionQueues.Add(retVal);
            Log.Debug($"ActionExecutionQueueRepository::AddToExecutionQueue. Action '{action.ActionId}' has been added into the execution queue with id: '{retVal.ActionExecutionId}'");
            Context.SaveChanges();
            return retVal;
        }

		/// <summary>
        /// Returns any notes that were associated with the given execution queue
        /// </summary>
        public string GetNote(Guid actionExecutionId)
        {
            var queue = Context.TblActionExecutionQueues.AsNoTracking().Where(p => p.ActionExecutionId == actionExecutionId).FirstOrDefault();
            return queue?.Notes;
        }

        public async Task DeleteOlderThanLast100RowsAsync(Guid actionId)
        {
            try
            {
                // Keeps the 100 newest rows by DateCreated. For example, with 130 rows for the
                // action, the 30 oldest are loaded and deleted.
                var excessRows = await Context.TblActionExecutionQueues
                    .Where(x => x.ActionId == actionId)
                    .OrderByDescending(x => x.DateCreated)
                    .Skip(100)
                    .ToListAsync();

                if (excessRows.Any())
                {
                    Context.TblActionExecutionQueues.RemoveRange(excessRows);
                    await Context.SaveChangesAsync();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers never see an exception from this
                // cleanup.
                Log.Error(ex, $"{GetType().Name}::{nameof(DeleteOlderThanLast100RowsAsync)} - Failed to delete older rows for ActionId: {actionId}");
            }
        }

        /// <summary>
        /// Gets all ActionExecutionIds that are currently running for actions in a specific project.
        /// Includes both "Processing" status AND "New" status (null Status) actions that are recent.
        /// </summary>
        /// <param name="projectId">The project ID to filter by</param>
        /// <returns>List of tuples containing (ActionId, ActionExecutionId) for all running actions in the project</returns>
        public List<(Guid ActionId, Guid ActionExecutionId)> GetRunningActionsForProject(Guid projectId)
        {
            // Both windows are measured from UtcNow, so they only hold if stored times are UTC.
            var thirtyMinutesAgo = DateTime.UtcNow.AddMinutes(-30);
            var twoHoursAgo = DateTime.UtcNow.AddHours(-2);

            // Get all queued/processing actions and join with TblAction to filter by project
            var runningActions = Context.TblActionExecutionQueues.AsNoTracking()
                .Where(queue => 
                    // Include both "Processing" status AND null status (queued actions)
                    ((queue.Status == null && queue.DateCreated > thirtyMinutesAgo) || 
                     (queue.Status == "Processing" && queue.DateStarted > twoHoursAgo)))
                .Join(Context.TblActions.Where(action => action.ProjectId == projectId),
                    queue => queue.ActionId,
                    action => action.ActionId,
                    (queue, action) => new { queue.ActionId, queue.ActionExecutionId })
                .ToList();

            // The tuple is built in memory for the same reason as in GetTopX.
            return runningActions
                .Select(x => (x.ActionId, x.ActionExecutionId))
                .ToList();
        }

    }
}
