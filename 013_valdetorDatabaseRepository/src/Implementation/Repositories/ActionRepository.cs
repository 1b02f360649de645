/*
 * Reads and writes action records and their three child collections (entities, steps, triggers)
 * through an EF Core context, stamping creator and modifier ids taken from the permission profile.
 * Update loads the stored action with its children, copies scalar fields, reconciles each child
 * collection by id, and then stamps audit fields on whatever the change tracker shows as Added or
 * Modified before one SaveChanges. The read methods either load full graphs or project only a few
 * columns. SetNameAndOnlyTrigger bypasses the tracker with bulk update and delete inside a
 * transaction run by the execution strategy, then detaches or resets tracked copies so a later
 * SaveChanges does not write them again.
 */
#nullable enable
using valdetor.SuperLogging;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    public partial class ActionRepository : RepositoryPermissioned<TblAction>
    {
        public const string Processing = "Processing";
        public const string Success = "Success";

        /// <summary>
        /// A single backslash. It is passed to LIKE as the escape character and is also the prefix
        /// EscapeLikePattern puts before wildcard characters, so the two must stay the same.
        /// </summary>
        private const string LikeEscape = "\\";

        public ActionRepository(ValdetorContext context, PermissionProfile permissions)
            : base(context, permissions)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context));
        }

        public Guid Add(TblAction action)
        {
            ArgumentNullException.ThrowIfNull(action, nameof(action));
            try
            {
                // Runs before the entity is added so the CreatedBy values are part of the insert.
                // The returned ActionId is read after SaveChanges, so a key filled in by EF or the
                // database is what the caller gets.
                AutoSetPropertiesOnCreate(action);
                Context.TblActions.Add(action);
                Context.SaveChanges();
                return action.ActionId;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. " +
                              $"exception while creating an object of '{action.GetType().FullName}'");
                // A bare throw keeps the original stack trace after logging, so callers still see
                // the failure.
                throw;
            }
        }

        public void Update(TblAction action)
        {
            ArgumentNullException.ThrowIfNull(action, nameof(action));

            // Loads the tracked row together with all three child collections, because the
            // reconcile steps compare against them and change them in place.
            var dbAction = Context.TblActions
                .Include(p => p.TblActionEntities)
                .Include(p => p.TblActionSteps)
                .Include(p => p.TblActionTriggers)
                .FirstOrDefault(p => p.ActionId == action.ActionId);

            // A missing action is logged and ignored, with no exception, so callers cannot tell
            // this from a successful update.
            if (dbAction == null)
            {
                Log.Information($"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. " +
                                $"Attempt to update a non-existing entity. Id: '{action.ActionId}'");
                return;
            }

            try
            {
                // The order matters. Children must be reconciled before AutoSetPropertiesOnUpdate,
                // because that method stamps the entries the change tracker reports as Added or
                // Modified, and those only exist once reconciliation has run.
                ApplyActionScalars(dbAction, action);
                ReconcileEntities(dbAction, action.TblActionEntities);
                ReconcileSteps(dbAction, action.TblActionSteps);
                ReconcileTriggers(dbAction, action.TblActionTriggers);
                AutoSetPropertiesOnUpdate(dbAction);
                Context.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. " +
                              $"exception while updating an object of '{action.GetType().FullName}'");
                throw;
            }
        }

        // Copy scalar fields from the detached DTO onto the tracked entity.
        // Skipped when target and source are the same reference.
        private static void ApplyActionScalars(TblAction target, TblAction source)
        {
            if (ReferenceEquals(target, source))
                return;

            // Only these fields are copied. Other columns such as ProjectId, LastRunTime and
            // LastRunResult keep their stored values.
            target.ActionName = source.ActionName;
            target.Description = source.Description;
            target.Disabled = source.Disabled;
            target.MaxRunTime = source.MaxRunTime;
            target.OnErrorActionId = source.OnErrorActionId;
            target.ParameterJson = source.ParameterJson;
            target.OutputJson = source.OutputJson;
            target.NextRunTime = source.NextRunTime;
        }

        /// <summary>
        /// Makes the stored collection match the desired one by key. A stored item whose id is
        /// present is updated in place, a stored item whose id is absent is removed, and a desired
        /// item with an empty id or an unmatched id is added. For example, stored {A, B} with
        /// desired {A', C, empty} updates A from A', removes B, adds C under its own id, and adds
        /// the empty one under a new Guid.
        /// </summary>
        private void ReconcileEntities(TblAction target, ICollection<TblActionEntity> desired)
        {
            // Same-reference short-circuit: returns early when target and desired are the
            // same instance, so the collection being iterated is not mutated.
            if (ReferenceEquals(target.TblActionEntities, desired))
                return;

            // Items with an empty id are left out because they can only be new. ToDictionary
            // throws if two desired items share the same non-empty id.
            var desiredByKey = desired
                .Where(d => d.ActionEntityId != Guid.Empty)
                .ToDictionary(d => d.ActionEntityId);

            // ToList takes a snapshot, because the loop removes items from the collection it
            // walks.
            foreach (var existing in target.TblActionEntities.ToList())
            {
                if (desiredByKey.TryGetValue(existing.ActionEntityId, out var incoming))
                {
                    existing.EntityId = incoming.EntityId;
                    existing.EntityType = incoming.EntityType;
                    // Removing the matched key leaves only the unmatched ids in desiredByKey, and
                    // the second loop treats those as new rows.
                    desiredByKey.Remove(existing.ActionEntityId);
                }
                else
                {
                    // Removal from the navigation collection is left to EF's relationship handling
                    // when SaveChanges runs.
                    target.TblActionEntities.Remove(existing);
                }
            }

            foreach (var incoming in desired)
            {
                if (incoming.ActionEntityId == Guid.Empty || desiredByKey.ContainsKey(incoming.ActionEntityId))
                {
                    // A fresh object is built rather than attaching the incoming one, so the
                    // caller's instance is never tracked and ActionId always points at the target.
                    var newEntity = new TblActionEntity
                    {
                        ActionEntityId = incoming.ActionEntityId == Guid.Empty ? Guid.NewGuid() : incoming.ActionEntityId,
                        ActionId = target.ActionId,
                        EntityId = incoming.EntityId,
                        EntityType = incoming.EntityType
                    };
                    target.TblActionEntities.Add(newEntity);
                    // The state is set to Added explicitly, so the row is inserted even though its
                    // key is already filled in.
                    Context.Entry(newEntity).State = EntityState.Added;
                }
            }
        }

        /// <summary>
        /// Follows the same three-way reconcile as ReconcileEntities, keyed by ActionStepId.
        /// ActionStepNumber is copied as given, so the caller's numbering is stored without
        /// renumbering.
        /// </summary>
        private void ReconcileSteps(TblAction target, ICollection<TblActionStep> desired)
        {
            // Same-reference short-circuit: returns early when target and desired are the
            // same instance, so the collection being iterated is not mutated.
            if (ReferenceEquals(target.TblActionSteps, desired))
                return;

            var desiredByKey = desired
                .Where(d => d.ActionStepId != Guid.Empty)
                .ToDictionary(d => d.ActionStepId);

            foreach (var existing in target.TblActionSteps.ToList())
            {
                if (desiredByKey.TryGetValue(existing.ActionStepId, out var incoming))
                {
                    existing.ActionStepNumber = incoming.ActionStepNumber;
                    existing.Description = incoming.Description;
                    existing.ActionStepType = incoming.ActionStepType;
                    existing.ActionStepSettings = incoming.ActionStepSettings;
                    desiredByKey.Remove(existing.ActionStepId);
                }
                else
                {
                    target.TblActionSteps.Remove(existing);
                }
            }

            foreach (var incoming in desired)
            {
                if (incoming.ActionStepId == Guid.Empty || desiredByKey.ContainsKey(incoming.ActionStepId))
                {
                    var newStep = new TblActionStep
                    {
                        ActionStepId = incoming.ActionStepId == Guid.Empty ? Guid.NewGuid() : incoming.ActionStepId,
                        ActionId = target.ActionId,
                        ActionStepNumber = incoming.ActionStepNumber,
                        Description = incoming.Description,
                        ActionStepType = incoming.ActionStepType,
                        ActionStepSettings = incoming.ActionStepSettings,
                    };
                    target.TblActionSteps.Add(newStep);
                    Context.Entry(newStep).State = EntityState.Added;
                }
            }
        }

        /// <summary>
        /// Follows the same three-way reconcile as ReconcileEntities, keyed by ActionTriggerId.
        /// Each trigger keeps its own NextRunTime, separate from the action's NextRunTime.
        /// </summary>
        private void ReconcileTriggers(TblAction target, ICollection<TblActionTrigger> desired)
        {
            // Same-reference short-circuit: returns early when target and desired are the
            // same instance, so the collection being iterated is not mutated.
            if (ReferenceEquals(target.TblActionTriggers, desired))
                return;

            var desiredByKey = desired
                .Where(d => d.ActionTriggerId != Guid.Empty)
                .ToDictionary(d => d.ActionTriggerId);

            foreach (var existing in target.TblActionTriggers.ToList())
            {
                if (desiredByKey.TryGetValue(existing.ActionTriggerId, out var incoming))
                {
                    existing.ActionTriggerType = incoming.ActionTriggerType;
                    existing.StartDate = incoming.StartDate;
                    existing.Settings = incoming.Settings;
                    existing.Frequency = incoming.Frequency;
                    existing.EventName = incoming.EventName;
                    existing.NextRunTime = incoming.NextRunTime;
                    desiredByKey.Remove(existing.ActionTriggerId);
                }
                else
                {
                    target.TblActionTriggers.Remove(existing);
                }
            }

            foreach (var incoming in desired)
            {
                if (incoming.ActionTriggerId == Guid.Empty || desiredByKey.ContainsKey(incoming.ActionTriggerId))
                {
                    var newTrigger = new TblActionTrigger
                    {
                        ActionTriggerId = incoming.ActionTriggerId == Guid.Empty ? Guid.NewGuid() : incoming.ActionTriggerId,
                        ActionId = target.ActionId,
                        ActionTriggerType = incoming.ActionTriggerType,
                        StartDate = incoming.StartDate,
                        Settings = incoming.Settings,
                        Frequency = incoming.Frequency,
                        EventName = incoming.EventName,
                        NextRunTime = incoming.NextRunTime,
                    };
                    target.TblActionTriggers.Add(newTrigger);
                    Context.Entry(newTrigger).State = EntityState.Added;
                }
            }
        }

        public TblAction? Find(Guid actionId, bool trackEntity = true)
        {
            var query = Context.TblActions
                .Include(p => p.TblActionEntities)
                .Include(p => p.TblActionSteps)
                .Include(p => p.TblActionTriggers)
                .AsQueryable();

            // With tracking off, the returned graph is detached and changes made to it are not
            // saved by SaveChanges. Delete and Disable rely on the default tracked load.
            if (!trackEntity)
            {
                query = query.AsNoTracking();
            }

            return query.FirstOrDefault(p => p.ActionId == actionId);
        }

        public TblAction? FindByName(string name, Guid projectId)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // The name is trimmed and its wildcards are escaped, so LIKE works as a literal
            // comparison. For example, "50%_off" becomes "50\%\_off" and matches only that text.
            // Case sensitivity depends on the database collation.
            var pattern = EscapeLikePattern(name.Trim());
            return Context.TblActions.FirstOrDefault(p => EF.Functions.Like(p.ActionName, pattern, LikeEscape) && p.ProjectId == projectId);
        }

        private static string EscapeLikePattern(string value)
        {
            // The backslash must be doubled first. Otherwise the backslashes added in front of %,
            // _ and [ would themselves be doubled and no longer escape anything.
            return value
                .Replace(LikeEscape, LikeEscape + LikeEscape, StringComparison.Ordinal)
                .Replace("%", LikeEscape + "%", StringComparison.Ordinal)
                .Replace("_", LikeEscape + "_", StringComparison.Ordinal)
                .Replace("[", LikeEscape + "[", StringComparison.Ordinal);
        }

        public TblAction[] GetForProject(Guid projectId, bool includeDisabled = true)
        {
            // An empty Guid is rejected instead of returning an empty result.
            if (projectId == default)
            {
                throw new ArgumentException("ProjectId can't be empty", nameof(projectId));
            }

            // Loads the full graph, including the creator and modifier navigations, for every
            // action in the project. Disabled actions are included unless includeDisabled is
            // false.
            var result = Context.TblActions
                .Include(p => p.TblActionEntities)
                .Include(p => p.TblActionSteps)
                .Include(p => p.TblActionTriggers)
                .Include(d => d.CreatedByNavigation)
                .Include(d => d.ModifiedByNavigation)
                .Where(p => p.ProjectId == projectId)
                .AsQueryable();

            if (!includeDisabled)
            {
                result = result.Where(p => !p.Disabled);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns recently modified (or most recently run) actions across a set of projects.
        /// Ordered by COALESCE(LastRunTime, DateModified, DateCreated) DESC, take top N.
        /// </summary>
        public async Task<TblAction[]> GetRecentByProjectsAsync(ICollection<Guid> projectIds, int take)
        {
            // A null or empty project list, or a non-positive take, returns an empty array without
            // querying.
            if (projectIds == null || projectIds.Count == 0 || take <= 0)
                return Array.Empty<TblAction>();

            return await Context.TblActions
                .Where(action => projectIds.Contains(action.ProjectId) && !action.Disabled)
                .OrderByDescending(action => action.LastRunTime ?? action.DateModified ?? action.DateCreated)
                .Take(take)
                .Select(action => new valdetor.DatabaseRepository.Models.TblAction
                {
                    ActionId = action.ActionId,
                    ActionName = action.ActionName,
                    Disabled = action.Disabled,
                    LastRunTime = action.LastRunTime,
                    LastRunResult = action.LastRunResult,
                    DateCreated = action.DateCreated,
                    DateModified = action.DateModified,
                    ProjectId = action.ProjectId,
                })
                .ToArrayAsync();
        }

        public List<TblActionStep> GetStepsForAction(Guid actionId)
        {
            return Context.TblActionSteps
                .Where(x => x.ActionId == actionId)
                .ToList();
        }

        // Returns ActionId, ActionName, Disabled, LastRunResult, Steps, Triggers, CreatedByName, DateCreated, LastRunTime, NextRunTime
        public List<(Guid ActionId, string Name, bool Disabled, string LastRunResult, int Steps, int Triggers, string CreatedBy,
            (DateTime DateCreated, DateTime? LastRunTime, DateTime? NextRunTime) Times)> GetProjectActions(Guid projectId)
        {
            if (projectId == default)
            {
                throw new ArgumentException("TenantId can't be empty", nameof(projectId));
            }

            // The counts and the creator name are computed in SQL. CreatedBy is an empty string
            // when there is no creator.
            return Context.TblActions
                .Where(p => p.ProjectId == projectId)
                .Select(x => new
                {
                    ActionId = x.ActionId,
                    Name = x.ActionName,
                    Disabled = x.Disabled,
                    LastRunResult = x.LastRunResult,
                    Steps = x.TblActionSteps.Count,
                    Triggers = x.TblActionTriggers.Count,
                    CreatedBy = x.CreatedByNavigation != null ? x.CreatedByNavigation.DisplayName : "",
                    DateCreated = x.DateCreated,
                    LastRunTime = x.LastRunTime,
                    NextRunTime = x.NextRunTime,
                }).AsEnumerable().Select (x => ( x.ActionId, x.Name, x.Disabled, x.LastRunResult, x.Steps, x.Triggers, x.CreatedBy, (x.DateCreated, x.LastRunTime, x.NextRunTime))).ToList();
        }

        public TblAction[] GetPendingExecutionActions()
        {
            // Selects enabled actions whose NextRunTime is set and strictly earlier than the
            // current UTC time, so stored times are compared as UTC.
            return Context.TblActions.Where(action => action.Disabled == false && action.NextRunTime.HasValue && DateTime.UtcNow > action.NextRunTime).ToArray();
        }

        public void Delete(Guid actionId)
        {
            // The tracked load brings in the children as well, so they are known to the context
            // when the action is removed.
            var action = Find(actionId);

            if (action == null)
            {
                Log.Information($"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. Attempt to remove a non-existing entity by id '{actionId}'");
                return;
            }

            Context.TblActions.Remove(action);
            Context.SaveChanges();
        }

        public void Disable(Guid actionId)
        {
            var action = Find(actionId);

            if (action == null)
            {
                Log.Information($"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. Attempt to disable a non-existing entity. Id: '{actionId}'");
                return;
            }

            // An action that is already disabled is logged, and nothing is saved.
            if (action.Disabled)
            {
                Log.Information($"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. Attempt to disable an already disabled entity. Id: '{actionId}'");
                return;
            }

            action.Disabled = true;
            Context.SaveChanges();
        }

        private void AutoSetPropertiesOnCreate(TblAction action)
        {
            // Only CreatedBy is set here, on the action and on every child present in its
            // collections. The created dates are the database's default.
            SetCreatedByToCurrentUser(action);
        }

        private Guid? GetValidUserId()
        {
            var userId = Permissions?.UserId;
            // A null or empty user id becomes null, so CreatedBy and ModifiedBy are stored as null
            // when no valid user is present.
            return userId != null && userId != Guid.Empty ? userId : null;
        }

        private void AutoSetPropertiesOnUpdate(TblAction action)
        {
            action.DateModified = DateTime.UtcNow;
            // ModifiedBy is overwritten even when the result is null.
            action.ModifiedBy = GetValidUserId();

            // ChangeTracker.Entries() runs change detection by default, so the scalar edits and
            // the Added children from reconciliation show up here. Every Added entry in the
            // context is stamped, not only those under this action.
            var newEntities = Context.ChangeTracker.Entries().Where(x => x.State == EntityState.Added).ToArray();
            var userId = GetValidUserId();
            foreach (var dbActionEntity in newEntities.Where(p => p.Entity is TblActionEntity).Select(x => x.Entity as TblActionEntity))
            {
                dbActionEntity.CreatedBy = userId;
                dbActionEntity.DateCreated = DateTime.UtcNow;
            }

            foreach (var dbActionStep in newEntities.Where(p => p.Entity is TblActionStep).Select(x => x.Entity as TblActionStep))
            {
                dbActionStep.CreatedBy = userId;
                dbActionStep.DateCreated = DateTime.UtcNow;
            }

            foreach (var dbActionTrigger in newEntities.Where(p => p.Entity is TblActionTrigger).Select(x => x.Entity as TblActionTrigger))
            {
                dbActionTrigger.CreatedBy = userId;
                dbActionTrigger.DateCreated = DateTime.UtcNow;
            }

            var modifiedEntities = Context.ChangeTracker.Entries().Where(x => x.State == EntityState.Modified).ToArray();

            foreach (var actionStep in modifiedEntities.Where(p => p.Entity is TblActionStep).Select(x => x.Entity as TblActionStep))
            {
                // A DateCreated still at MinValue means it was never set, so it is filled with the
                // current time instead of being saved as is.
                if (actionStep?.DateCreated == DateTime.MinValue)
                {
                    actionStep.DateCreated = DateTime.UtcNow;
                }
                actionStep.DateModified = DateTime.UtcNow;
                actionStep.ModifiedBy = userId;
            }

            foreach (var actionTrigger in modifiedEntities.Where(p => p.Entity is TblActionTrigger).Select(x => x.Entity as TblActionTrigger))
            {
                if (actionTrigger?.DateCreated == DateTime.MinValue)
                {
                    actionTrigger.DateCreated = DateTime.UtcNow;
                }
                actionTrigger.DateModified = DateTime.UtcNow;
                actionTrigger.ModifiedBy = userId;
            }

            // DateCreated may be left at DateTime.MinValue, which is invalid
            foreach (var actionEntity in modifiedEntities.Where(p => p.Entity is TblActionEntity).Select(x => x.Entity as TblActionEntity))
            {
                if (actionEntity?.DateCreated == DateTime.MinValue)
                {
                    actionEntity.DateCreated = DateTime.UtcNow;
                }
            }
        }

        /// <summary>
        /// Sets CreatedBy to the current logged-in user for the action and ALL nested child entities.
        /// </summary>
        private void SetCreatedByToCurrentUser(TblAction action)
        {
            var userId = GetValidUserId();

            action.CreatedBy = userId;

            // The collections may be null on an action the caller built, so each one is checked
            // before it is walked.
            if (action.TblActionEntities != null)
            {
                foreach (var actionEntity in action.TblActionEntities)
                {
                    actionEntity.CreatedBy = userId;
                }
            }

            if (action.TblActionSteps != null)
            {
                foreach (var actionStep in action.TblActionSteps)
                {
                    actionStep.CreatedBy = userId;
                }
            }

            if (action.TblActionTriggers != null)
            {
                foreach (var actionTrigger in action.TblActionTriggers)
                {
                    actionTrigger.CreatedBy = userId;
                }
            }
        }

        /// <summary>
        /// Sets all Modified TblAction/TblActionTrigger entries for the given actionId back to
        /// Unchanged in the EF change tracker, so they are not saved again after a direct
        /// database update.
        /// </summary>
        private void ResetTrackerStateAfterDirectUpdate(Guid actionId)
        {
            // ToList snapshots the entries before their states are changed during the loop.
            foreach (var entry in Context.ChangeTracker.Entries<TblAction>().ToList())
            {
                if (entry.Entity.ActionId == actionId && entry.State == EntityState.Modified)
                {
                    // Setting the state to Unchanged stops SaveChanges from writing the in-memory
                    // values over the directly updated row. Those values are not refreshed from
                    // the database.
                    entry.State = EntityState.Unchanged;
                }
            }

            foreach (var entry in Context.ChangeTracker.Entries<TblActionTrigger>().ToList())
            {
                if (entry.Entity.ActionId == actionId && entry.State == EntityState.Modified)
                {
                    entry.State = EntityState.Unchanged;
                }
            }
        }

        /// <summary>
        /// Writes the action's name and its only trigger within the database execution strategy.
        /// </summary>
        public void SetNameAndOnlyTrigger(Guid actionId, string actionName, TblActionTrigger trigger,
            DateTime? nextRunTime, Guid modifiedBy)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(actionName, nameof(actionName));
            ArgumentNullException.ThrowIfNull(trigger, nameof(trigger));

            // With a retrying execution strategy, the transaction has to begin inside the
            // delegate, so each retry runs the whole unit again.
            var strategy = Context.Database.CreateExecutionStrategy();
            strategy.Execute(() =>
            {
                WriteNameAndOnlyTrigger(actionId, actionName, trigger, nextRunTime, modifiedBy);
            });
        }

        /// <summary>
        /// One attempt of SetNameAndOnlyTrigger: in one transaction, writes the name, next run
        /// time and modifier on the action row and replaces all its triggers with the given one,
        /// straight in the database; tracked copies are then set back to Unchanged.
        /// </summary>
        private void WriteNameAndOnlyTrigger(Guid actionId, string actionName, TblActionTrigger trigger,
            DateTime? nextRunTime, Guid modifiedBy)
        {
            // The transaction covers the bulk update, the bulk delete and the insert. If anything
            // throws, the transaction is disposed without a commit, so none of the three is kept.
            using var transaction = Context.Database.BeginTransaction();

            var now = DateTime.UtcNow;
            // ExecuteUpdate writes straight to the database without the change tracker and returns
            // the number of rows affected.
            var updated = Context.TblActions
                .Where(a => a.ActionId == actionId)
                .ExecuteUpdate(s => s
                    .SetProperty(a => a.ActionName, actionName)
                    .SetProperty(a => a.NextRunTime, nextRunTime)
                    .SetProperty(a => a.ModifiedBy, modifiedBy)
                    .SetProperty(a => a.DateModified, now));

            // Zero rows means no action has this id. The exception rolls back the transaction
            // through disposal.
            if (updated == 0)
            {
                throw new ArgumentException($"Couldn't find an action with id '{actionId}'");
            }

            // Deletes every trigger row for the action, whatever its id, before the single new
            // trigger is inserted.
            Context.TblActionTriggers.Where(t => t.ActionId == actionId).ExecuteDelete();

            var row = new TblActionTrigger
            {
                ActionTriggerId = trigger.ActionTriggerId == Guid.Empty ? Guid.NewGuid() : trigger.ActionTriggerId,
                ActionId = actionId,
                ActionTriggerType = trigger.ActionTriggerType,
                StartDate = trigger.StartDate,
                Settings = trigger.Settings,
                Frequency = trigger.Frequency,
                EventName = trigger.EventName,
                NextRunTime = nextRunTime,
                DateCreated = now,
                CreatedBy = modifiedBy,
            };

            // The old triggers are gone from the database, so their tracked copies are dropped
            // before the new row is added under its (possibly same) key.
            foreach (var entry in Context.ChangeTracker.Entries<TblActionTrigger>().Where(e => e.Entity.ActionId == actionId).ToList())
            {
                entry.State = EntityState.Detached;
            }
            // This also clears any Modified state on the tracked action, so the SaveChanges below
            // inserts only the new trigger and leaves the updated action row alone.
            ResetTrackerStateAfterDirectUpdate(actionId);

            Context.TblActionTriggers.Add(row);
            // SaveChanges runs inside the open transaction, so the insert commits together with
            // the bulk update and delete.
            Context.SaveChanges();

            transaction.Commit();

            // Runs again after the commit, so any tracked entry for this action that is still
            // Modified is set back to Unchanged.
            ResetTrackerStateAfterDirectUpdate(actionId);
        }
    }
}
