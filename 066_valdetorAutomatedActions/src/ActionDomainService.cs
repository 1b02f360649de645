/*
 * Stores automated actions in the database, keeps each action's next run time up to date, and puts
 * actions on an execution queue. Any change to an action's triggers or enabled state goes through
 * SetActionNextRuntime. That method builds a scheduler for each trigger from its type and settings
 * in the tenant's time zone, writes each trigger's next UTC time, and sets the earliest one as the
 * action's NextRunTime. A periodic cycle calls AddPendingActionsToExecutionQueue. For each pending
 * action that is not "Processing", it either rolls a stale schedule forward without firing or
 * advances and saves NextRunTime and then inserts a queue row. Other methods pop queue items, mark
 * actions Processing and record run and queue results.
 */
using valdetor.AutomatedActions.Helpers;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Scheduler;
using valdetor.Engine.Scheduler.Helpers;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Serilog;

namespace valdetor.AutomatedActions;

public class ActionDomainService
{
    /// <summary>
    /// The only state in the class; every read and write goes through this service's Database,
    /// which the constructor has already checked for null.
    /// </summary>
    private readonly valdetor.DatabaseRepository.ValdetorDbService _dbService;

    // If a queue-processing cycle finds an action whose NextRunTime is more than
    // this far in the past, the scheduled execution was missed because the
    // service was offline (restart, crash, maintenance) for longer than the
    // window. In that case we do NOT fire the action — we just roll NextRunTime
    // forward to the next scheduled occurrence and log a warning. Fresh trigger
    // times (<= the window) are processed normally so minor scheduling overruns
    // do not cause actions to be skipped.
    public static readonly TimeSpan MissedRunGraceWindow = TimeSpan.FromMinutes(15);

    public ActionDomainService(valdetor.DatabaseRepository.ValdetorDbService dbService)
    {
        // Both checks run once here, so later methods use _dbService.Database without checking it
        // again.
        ArgumentNullException.ThrowIfNull(dbService);
        ArgumentNullException.ThrowIfNull(dbService.Database);

        _dbService = dbService;
    }

    /// <summary>
    /// Queues a run and then polls the queue row until it has an end date, so the returned task
    /// lasts as long as the execution does. It waits 500 ms first and then 1 s between reads. For
    /// example, if the run ends 2.3 s after enqueuing, the reads happen at about 0.5, 1.5 and 2.5
    /// s, and the third read returns.
    /// </summary>
    public async Task<ActionExecutionQueueDto> AddToExecutionQueueAndWait(
        Guid actionId,
        ActionTriggerByType triggerByType
    )
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            throw new ArgumentException(
                $"Couldn't find an action with id '{actionId}'. Action trigger type: {triggerByType}"
            );
        }

        // Unlike the scheduled path, this does not recompute or save NextRunTime, so a manual run
        // leaves the action's schedule unchanged.
        var executionQueueItem = AddToExecutionQueueOnlyInternal(tblAction, triggerByType);

        await Task.Delay(500);

        bool finished = false;
        while (!finished)
        {
            // The row is re-read on each pass and reassigned, so the DTO below carries the final
            // DateStarted, DateEnded, Notes and Status.
            executionQueueItem = _dbService.Database.ActionExecutionQueues.Get(
                executionQueueItem.ActionExecutionId,
                false
            );
            if (executionQueueItem.DateEnded.HasValue)
            {
                finished = true;
            }
            else
            {
                await Task.Delay(1000);
            }
        }

        return new ActionExecutionQueueDto()
        {
            ActionExecutionId = executionQueueItem.ActionExecutionId,
            ActionId = actionId,
            DateCreated = executionQueueItem.DateCreated,
            DateEnded = executionQueueItem.DateEnded,
            DateStarted = executionQueueItem.DateStarted,
            Notes = executionQueueItem.Notes,
            Status = executionQueueItem.Status,
        };
    }

    /// <summary>
    /// Only the id and ActionId are set here. DateCreated and Status are not assigned in this
    /// method, and the callers read them back from this same object after Add.
    /// </summary>
    private TblActionExecutionQueue AddToExecutionQueueOnlyInternal(
        TblAction action,
        ActionTriggerByType triggerByType
    )
    {
        var executionQueueItem = new TblActionExecutionQueue()
        {
            ActionExecutionId = Guid.NewGuid(),
            ActionId = action.ActionId,
        };

        _dbService.Database.ActionExecutionQueues.Add(executionQueueItem);

        Log.Debug(
            "{ClassName}::{MethodName}. Action {ActionId} has been added into the execution queue with id {ActionExecutionId}. TriggerType={TriggerType}.",
            GetType().Name,
            MethodBase.GetCurrentMethod()?.Name,
            action.ActionId,
            executionQueueItem.ActionExecutionId,
            triggerByType
        );

        return executionQueueItem;
    }

    /// <summary>
    /// Returns as soon as the row is inserted, so the DTO has no DateStarted, DateEnded or Notes,
    /// unlike AddToExecutionQueueAndWait.
    /// </summary>
    public ActionExecutionQueueDto AddToExecutionQueueOnly(
        Guid actionId,
        ActionTriggerByType triggerByType
    )
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            throw new ArgumentException(
                $"Couldn't find an action with id '{actionId}'. Action trigger type: {triggerByType}"
            );
        }

        var executionQueueItem = AddToExecutionQueueOnlyInternal(tblAction, triggerByType);

        return new ActionExecutionQueueDto()
        {
            ActionExecutionId = executionQueueItem.ActionExecutionId,
            ActionId = actionId,
            DateCreated = executionQueueItem.DateCreated,
            Status = executionQueueItem.Status,
        };
    }

    /// <summary>
    /// Finds all pending actions and adds them into the ExecutionQueue.
    /// </summary>
    /// <returns>
    /// List of ids that got added into the queue.
    /// </returns>
    public Guid[] AddPendingActionsToExecutionQueue(ActionTriggerByType triggerByType)
    {
        Log.Information("AddPendingActionsToExecutionQueue TriggerType={TriggerType}", triggerByType);

        var tblActions = _dbService.Database.Actions.GetPendingExecutionActions();
        Log.Information("pendingActions.Length={PendingCount}", tblActions.Length);

        // The split depends on the literal "Processing". PopExecutionQueueItem passes the same
        // literal, so the two must be changed together.
        var pendingActionsExecuting = tblActions
            .Where(x => x.ActionStatus == "Processing")
            .ToArray();
        var pendingActionsNotExecuting = tblActions
            .Where(x => x.ActionStatus != "Processing")
            .ToArray();

        // The three counts are logged before any action is touched, so they describe the state at
        // the start of this cycle.
        LogCurrentActionInfo(
            triggerByType,
            tblActions.Length,
            pendingActionsExecuting.Length,
            pendingActionsNotExecuting.Length
        );

        // A single timestamp is taken for the whole cycle, so every action is measured against the
        // same instant. With NextRunTime 10:00, a now of 10:20 gives 20 min and the run is
        // skipped; a now of 10:10 gives 10 min and the action is queued.
        var now = DateTime.UtcNow;
        var actionIds = new List<Guid>();
        // Only pick up actions that are NOT already "Processing". If an action is
        // already Processing the executor will finish it before the next queue
        // cycle runs; parking its schedule while it is running would prevent the
        // next occurrence from ever being triggered.
        foreach (var pendingAction in pendingActionsNotExecuting)
        {
            try
            {
                // If this action's scheduled run time is far enough in the past
                // that the service must have been offline / unable to execute
                // during the window, skip firing it — the last (synthetic)
                // execution would be stale. Just roll NextRunTime forward so the
                // action resumes on its next real occurrence.
                if (
                    IsMissedRunBeyondGraceWindow(
                        pendingAction,
                        now,
                        out var staleness
                    )
                )
                {
                    Log.Warning(
                        "Skipping missed scheduled run for action {ActionName} (ActionId={ActionId}). NextRunTime was {NextRunTime:o} UTC ({StalenessMinutes:F1} min ago, beyond {GraceWindowMinutes:F0} min grace). Rolling NextRunTime forward to the next scheduled occurrence without firing. TriggerType={TriggerType}.",
                        pendingAction.ActionName,
                        pendingAction.ActionId,
                        pendingAction.NextRunTime,
                        staleness.TotalMinutes,
                        MissedRunGraceWindow.TotalMinutes,
                        triggerByType
                    );
                    RollNextRunTimeForwardWithoutQueueing(pendingAction.ActionId, triggerByType);
                    continue;
                }

                // This call advances and saves NextRunTime before it inserts the queue row. If the
                // insert fails after the save, the schedule has already moved on and the catch
                // below only logs the failure.
                var actionExecutionId = SetNextRunTime_And_AddActionToExecutionQueue(
                    pendingAction.ActionId,
                    triggerByType
                );
                if (actionExecutionId.HasValue)
                {
                    // The list collects ActionExecutionId values of the new queue rows, not
                    // ActionId values, despite its name.
                    actionIds.Add(actionExecutionId.Value);
                }
            }
            catch (Exception ex)
            {
                // The catch is per action, so a missing action or tenant, or an action with no
                // computable next runtime, is logged and the loop goes on with the rest.
                Log.Error(
                    ex,
                    "Couldn't add an action {ActionId} to the execution queue. TriggerType={TriggerType}.",
                    pendingAction.ActionId,
                    triggerByType
                );
            }
        }

        return actionIds.ToArray();
    }

    /// <summary>
    /// Returns true when <paramref name="action"/>'s stored NextRunTime is
    /// further in the past than the configured grace window — meaning the
    /// since-missed run must be skipped rather than fired.
    /// </summary>
    public static bool IsMissedRunBeyondGraceWindow(
        TblAction action,
        DateTime nowUtc,
        out TimeSpan staleness
    )
    {
        // An action with no NextRunTime is never treated as stale. The comparison is strict, so a
        // run exactly 15 min late still fires, and a NextRunTime in the future gives negative
        // staleness and returns false. Both values must be UTC; trigger times are stored from
        // NextRunTimeUtc.
        if (!action.NextRunTime.HasValue)
        {
            staleness = TimeSpan.Zero;
            return false;
        }
        staleness = nowUtc - action.NextRunTime.Value;
        return staleness > MissedRunGraceWindow;
    }

    /// <summary>
    /// The action is re-read here instead of using the list item. The new NextRunTime comes from
    /// the trigger schedulers, not from adding an interval to the old value.
    /// </summary>
    private void RollNextRunTimeForwardWithoutQueueing(
        Guid actionId,
        ActionTriggerByType triggerByType
    )
    {
        var action = _dbService.Database.Actions.Find(actionId, true);
        if (action == null)
        {
            Log.Warning(
                "RollNextRunTimeForwardWithoutQueueing: action {ActionId} no longer exists. TriggerType={TriggerType}.",
                actionId,
                triggerByType
            );
            return;
        }

        // This also rewrites each trigger's NextRunTime in memory; only what SaveNextRuntimes
        // persists reaches the database.
        SetActionNextRuntime(action);

        if (!action.NextRunTime.HasValue)
        {
            // Can happen if for some reason no future trigger can be computed
            // (e.g. trigger dates in the past beyond the scheduler's support).
            // Leave the prior NextRunTime in place so the next queue cycle
            // retries rather than silently dropping the action.
            Log.Warning(
                "RollNextRunTimeForwardWithoutQueueing: SetActionNextRuntime produced null NextRunTime for action {ActionId} ({ActionName}). TriggerType={TriggerType}.",
                actionId,
                action.ActionName,
                triggerByType
            );
            return;
        }

        _dbService.Database.Actions.SaveNextRuntimes(action);
        Log.Information(
            "Rolled NextRunTime forward without queueing to {NextRunTime:o} UTC for ActionId={ActionId} ActionName={ActionName} TriggerType={TriggerType}",
            action.NextRunTime,
            actionId,
            action.ActionName,
            triggerByType
        );
    }

    private static void LogCurrentActionInfo(
        ActionTriggerByType triggerByType,
        int pendingActions,
        int pendingActionsExecuting,
        int pendingActionsNotExecuting
    )
    {
        Log.Information(
            "Current action info: PendingActions={PendingCount}, PendingExecuting={PendingExecutingCount}, PendingNotExecuting={PendingNotExecutingCount}, TriggerType={TriggerType}.",
            pendingActions,
            pendingActionsExecuting,
            pendingActionsNotExecuting,
            triggerByType
        );
    }

    /// <summary>
    /// Unlike the rollover path, a null NextRunTime here throws. The caller's catch then logs it,
    /// nothing is saved or queued, and the old NextRunTime stays stored.
    /// </summary>
    private Guid? SetNextRunTime_And_AddActionToExecutionQueue(
        Guid actionId,
        ActionTriggerByType triggerByType
    )
    {
        var action = _dbService.Database.Actions.Find(actionId, true);
        if (action == null)
        {
            throw new ArgumentException(
                $"Couldn't find an action with id '{actionId}'. Trigger type: {triggerByType}."
            );
        }

        // The tenant is used only for logging in this method. SetActionNextRuntime looks it up
        // again and throws ArgumentNullException on its own if the lookup fails.
        var tenant = _dbService.Database.Tenants.GetTenantFromProjectId(action.ProjectId);
        if (tenant == null)
        {
            throw new ArgumentException(
                $"Couldn't find tenant for action with id '{actionId}'. Trigger type: {triggerByType}."
            );
        }

        Log.Information(
            "SetNextRunTime_And_AddActionToExecutionQueue: TenantName={TenantName}, ActionName={ActionName}, TriggerType={TriggerType}",
            tenant.Name,
            action.ActionName,
            triggerByType
        );

        // The old value is captured before SetActionNextRuntime overwrites action.NextRunTime, so
        // the before and after log lines can be compared.
        var nextRunTime = action.NextRunTime;
        Log.Information(
            "NextRuntime - Before: {NextRunTimeBefore}, ActionName={ActionName}",
            nextRunTime,
            action.ActionName
        );

        SetActionNextRuntime(action);
        Log.Information(
            "NextRuntime - After: {NextRunTimeAfter}, ActionName={ActionName}",
            action.NextRunTime,
            action.ActionName
        );

        if (action.NextRunTime.HasValue == false)
        {
            throw new Exception(
                $"The action '{action.ActionId}' has no next runtime. Trigger type: {triggerByType}."
            );
        }

        _dbService.Database.Actions.SaveNextRuntimes(action);
        Log.Information(
            "Saving Next Run time: {NextRunTime} | ActionId={ActionId} ActionName={ActionName} ProjectId={ProjectId} TriggerType={TriggerType}",
            action.NextRunTime,
            actionId,
            action.ActionName,
            action.ProjectId,
            triggerByType
        );

        // Builds the same row as AddToExecutionQueueOnlyInternal, but logs at Information level
        // with tenant-related context.
        var executionQueueItem = new TblActionExecutionQueue()
        {
            ActionExecutionId = Guid.NewGuid(),
            ActionId = action.ActionId,
        };

        _dbService.Database.ActionExecutionQueues.Add(executionQueueItem);

        Log.Information(
            "Added Action to Execution Queue ActionExecutionId={ActionExecutionId} | ActionId={ActionId} ActionName={ActionName} ProjectId={ProjectId} TriggerType={TriggerType}",
            executionQueueItem.ActionExecutionId,
            actionId,
            action.ActionName,
            action.ProjectId,
            triggerByType
        );

        return executionQueueItem.ActionExecutionId;
    }

    public TblActionExecutionQueue? PopExecutionQueueItem()
    {
        // This status string must match the one AddPendingActionsToExecutionQueue uses to separate
        // running actions.
        var status = "Processing";
        return _dbService.Database.ActionExecutionQueues.PopNextQueueItem(status);
    }

    public void ChangeActionStatusToProcessing(Guid actionId)
    {
        _dbService.Database.Actions.SetStatusToProcessing(actionId);
    }

    /// <summary>
    /// Validation runs before mapping. NextRunTime is computed before the insert, which needs
    /// ProjectId to resolve the tenant's time zone. An empty name fails with ArgumentException
    /// before the duplicate-name lookup.
    /// </summary>
    public Guid Add(AddActionDto actionDto)
    {
        ArgumentNullException.ThrowIfNull(actionDto);
        ArgumentException.ThrowIfNullOrEmpty(actionDto.ActionName);

        CheckAction(actionDto, actionDto.ProjectId);

        var tblAction = ActionMapper.Map(actionDto);
        SetActionNextRuntime(tblAction);

        return _dbService.Database.Actions.Add(tblAction);
    }

    public void Update(Guid actionId, UpdateActionDto actionDto)
    {
        ArgumentNullException.ThrowIfNull(actionDto);

        // The stored ProjectId, not anything in the DTO, scopes the duplicate-name check. Passing
        // actionId lets an action keep its own name.
        var tblAction = _dbService.Database.Actions.Find(actionId, false);
        if (tblAction == null)
        {
            throw new ArgumentException($"Couldn't find an action with id: '{actionId}'");
        }

        CheckAction(actionId, actionDto, tblAction.ProjectId);

        tblAction = ActionMapper.Map(actionDto, tblAction);
        // The triggers may have changed in the mapped DTO, so next runtimes are recomputed before
        // the save.
        SetActionNextRuntime(tblAction);

        _dbService.Database.Actions.Update(tblAction);
    }

    public void UpdateActionWithLastRunResult(Guid actionId, DateTime lastRunTime, string lastRunResult)
    {
        // An empty result string is rejected; the run time itself is passed through unchecked.
        ArgumentException.ThrowIfNullOrEmpty(lastRunResult);

        _dbService.Database.Actions.UpdateRunResult(actionId, lastRunTime, lastRunResult);
    }

    public void UpdateExecutionQueueResult(
        Guid actionExecutionId,
        string result,
        DateTime startDate,
        DateTime endDate,
        string? notes = null
    )
    {
        _dbService.Database.ActionExecutionQueues.UpdateStatus(
            actionExecutionId,
            result,
            startDate,
            endDate,
            notes
        );
    }

    public GetActionDto[] GetActionsForProject(Guid projectId)
    {
        var tblTenant = _dbService.Database.Tenants.GetTenantFromProjectId(projectId);
        ArgumentNullException.ThrowIfNull(tblTenant);

        // Display times default to UTC when the tenant has no main time zone. This lookup differs
        // from the inherited "MainTimeZone" setting that SetActionNextRuntime uses for scheduling.
        var timeZone = "UTC";
        var tenantTimeZone = _dbService.Database.TenantSettings.GetTenantMainTimeZone(
            tblTenant.TenantId
        );
        if (tenantTimeZone != null)
        {
            timeZone = tenantTimeZone;
        }

        return ActionMapper.Map(
            _dbService.Database.Actions.GetForProject(projectId, true),
            timeZone
        );
    }

    /// <summary>
    /// The time zone only affects how the mapper presents times; a missing action gives null rather
    /// than an exception.
    /// </summary>
    public GetActionDto? Find(Guid actionId, string timeZone = "UTC")
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, false);
        if (tblAction == null)
        {
            return null;
        }
        return ActionMapper.Map(tblAction, timeZone);
    }

    public void Delete(Guid actionId)
    {
        _dbService.Database.Actions.Delete(actionId);
    }

    public void Disable(Guid actionId)
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            throw new ArgumentException($"Couldn't find an action with id: '{actionId}'");
        }
        // Disabling an action that is already disabled returns without recomputing or saving
        // anything; Enable mirrors this.
        if (tblAction.Disabled)
        {
            return;
        }

        tblAction.Disabled = true;
        // NextRunTime is recomputed after the flag changes, and the recomputed value is saved
        // along with the flag.
        SetActionNextRuntime(tblAction);

        _dbService.Database.Actions.Update(tblAction);
    }

    public void Enable(Guid actionId)
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            throw new ArgumentException($"Couldn't find an action with id: '{actionId}'");
        }
        if (tblAction.Disabled == false)
        {
            return;
        }

        tblAction.Disabled = false;
        SetActionNextRuntime(tblAction);

        _dbService.Database.Actions.Update(tblAction);
    }

    /// <summary>
    /// Missing actions and entities are silent no-ops, so repeated deletes do not fail.
    /// </summary>
    public void DeleteEntity(Guid actionId, Guid entityId)
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            return;
        }
        var entityToRemove = tblAction.TblActionEntities.FirstOrDefault(p =>
            p.EntityId == entityId
        );
        if (entityToRemove == null)
        {
            return;
        }

        tblAction.TblActionEntities.Remove(entityToRemove);
        _dbService.Database.Actions.Update(tblAction);
    }

    public void DeleteStep(Guid actionId, Guid stepId)
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            return;
        }
        var stepToDelete = tblAction.TblActionSteps.FirstOrDefault(p => p.ActionStepId == stepId);
        if (stepToDelete == null)
        {
            return;
        }
        // Keeps the rule CheckAction enforces, that an action has at least one step. The check
        // comes after the lookup, so deleting an unknown step from a one-step action returns
        // quietly.
        if (tblAction.TblActionSteps.Count == 1)
        {
            throw new Exception(
                $"Failed to delete the action step '{stepId}'. Actions must have at least 1 action step"
            );
        }

        tblAction.TblActionSteps.Remove(stepToDelete);
        _dbService.Database.Actions.Update(tblAction);
    }

    public void DeleteTrigger(Guid actionId, Guid triggerId)
    {
        var tblAction = _dbService.Database.Actions.Find(actionId, true);
        if (tblAction == null)
        {
            return;
        }

        var triggerToDelete = tblAction.TblActionTriggers.FirstOrDefault(p =>
            p.ActionTriggerId == triggerId
        );
        if (triggerToDelete == null)
        {
            return;
        }

        tblAction.TblActionTriggers.Remove(triggerToDelete);
        // The removed trigger may have held the earliest time. With triggers at 09:00 and 12:00,
        // removing the 09:00 one sets NextRunTime to 12:00; removing the last trigger sets it to
        // null.
        SetActionNextRuntime(tblAction);

        _dbService.Database.Actions.Update(tblAction);
    }

    private void CheckAction(AddActionDto actionDto, Guid projectId)
    {
        // The duplicate-name check runs before step validation. The steps must be a non-empty
        // list, and each step needs a non-blank type and settings string.
        if (IsDuplicateName(projectId, actionDto.ActionName))
        {
            throw new DuplicateActionNameException("Action name must be unique");
        }

        if (
            actionDto.ActionSteps == null
            || actionDto.ActionSteps.Any() == false
        )
        {
            throw new ArgumentNullException("ActionSteps can't be empty");
        }

        foreach (var step in actionDto.ActionSteps)
        {
            if (string.IsNullOrWhiteSpace(step.ActionStepType))
            {
                throw new ArgumentNullException("ActionStepType can't be empty");
            }
            if (string.IsNullOrWhiteSpace(step.ActionStepSettings))
            {
                throw new ArgumentNullException("ActionStepSettings can't be empty");
            }
        }
    }

    private void CheckAction(Guid actionId, UpdateActionDto actionDto, Guid projectId)
    {
        // Same rules as the Add overload, except the action's own id is excluded from the
        // duplicate lookup.
        if (IsDuplicateName(projectId, actionDto.ActionName, actionId))
        {
            throw new DuplicateActionNameException("Action name must be unique");
        }

        if (
            actionDto.ActionSteps == null
            || actionDto.ActionSteps.Any() == false
        )
        {
            throw new ArgumentNullException("ActionSteps can't be empty");
        }

        foreach (var step in actionDto.ActionSteps)
        {
            if (string.IsNullOrWhiteSpace(step.ActionStepType))
            {
                throw new ArgumentNullException("ActionStepType can't be empty");
            }
            if (string.IsNullOrWhiteSpace(step.ActionStepSettings))
            {
                throw new ArgumentNullException("ActionStepSettings can't be empty");
            }
        }
    }

    private bool IsDuplicateName(
        Guid projectId,
        string actionName,
        Guid? excludeActionId = null
    )
    {
        var dbAction = _dbService.Database.Actions.FindByName(actionName, projectId);
        // When excludeActionId is null, any match counts, because a Guid never equals null. On
        // update, finding the same action under its own name returns false.
        if (dbAction != null && dbAction.ActionId != excludeActionId)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Works in two stages: per-trigger times, then the action's minimum. It only mutates the
    /// entity in memory, so each caller must persist it with Update, Add or SaveNextRuntimes.
    /// </summary>
    private void SetActionNextRuntime(TblAction action)
    {
        var tblTenant = _dbService.Database.Tenants.GetTenantFromProjectId(action.ProjectId);
        ArgumentNullException.ThrowIfNull(tblTenant);

        // The resolved name may be null. It is only required, and checked, once a trigger actually
        // yields a scheduler, so an action whose triggers produce none needs no time zone.
        var timeZoneName = _dbService.Database.TenantSettings.GetSettingWithInheritance(
            tblTenant.TenantId,
            "MainTimeZone"
        );
        Log.Information(
            "Retrieving tenant time zone: {TimeZoneName} | ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
            timeZoneName,
            action.ActionId,
            action.ActionName,
            tblTenant.TenantId
        );

        SetTriggerNextRuntime(action, timeZoneName);
        Log.Information(
            "Trigger Next Run times updated. ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
            action.ActionId,
            action.ActionName,
            tblTenant.TenantId
        );

        action.NextRunTime = GetActionNextRuntime(action);
        Log.Information(
            "Action Next Run Time: {NextRunTime} | ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
            action.NextRunTime,
            action.ActionId,
            action.ActionName,
            tblTenant.TenantId
        );
    }

    private DateTime? GetActionNextRuntime(TblAction action)
    {
        // Null trigger times are ignored. For triggers at 12:00, null and 09:30 UTC, the result is
        // 09:30; with no timed triggers the action's NextRunTime becomes null.
        var times = action
            .TblActionTriggers.Where(p => p.NextRunTime.HasValue)
            .Select(p => p.NextRunTime)
            .OfType<DateTime>()
            .ToArray();
        if (times.Length == 0)
        {
            return null;
        }

        var nextRunTime = times.Min();

        Log.Information(
            "Action current runtime is {CurrentNextRunTime} and next runtime is {NextRunTime}",
            action.NextRunTime,
            nextRunTime
        );
        return nextRunTime;
    }

    /// <summary>
    /// Every trigger's NextRunTime is overwritten on each call. A failed scheduler or an empty
    /// result sets it to null, so an earlier time is never carried over.
    /// </summary>
    private void SetTriggerNextRuntime(TblAction action, string localTimeZoneName)
    {
        var tblTenant = _dbService.Database.Tenants.GetTenantFromProjectId(action.ProjectId);
        ArgumentNullException.ThrowIfNull(tblTenant);

        Log.Information(
            "Calculating action triggers next runtime TriggerCount={TriggerCount} | ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
            action.TblActionTriggers.Count,
            action.ActionId,
            action.ActionName,
            tblTenant.TenantId
        );

        if (action.TblActionTriggers == null)
        {
            Log.Information(
                "Action triggers is null | ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
                action.ActionId,
                action.ActionName,
                tblTenant.TenantId
            );
            return;
        }
        foreach (var trigger in action.TblActionTriggers)
        {
            if (
                SchedulerFactory.TryGenerate(
                        trigger.ActionTriggerType,
                        trigger.Settings,
                        out var scheduler
                ) == true
            )
            {
                ArgumentNullException.ThrowIfNull(localTimeZoneName);

                // The scheduler gets the time zone name, and its UTC result is what is stored and
                // later compared against UtcNow.
                var nextRunTimeResult = scheduler.NextScheduledTime(localTimeZoneName);
                if (nextRunTimeResult != null)
                {
                    trigger.NextRunTime = nextRunTimeResult.NextRunTimeUtc;

                    Log.Information(
                        "Trigger next runtime set. TriggerId={TriggerId} NextRunTimeUtc={NextRunTimeUtc} NextRunTimeLocal={NextRunTimeLocal} CurrentTimeUtc={CurrentTimeUtc} CurrentTimeLocal={CurrentTimeLocal} TimeZone={TimeZoneName} | ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
                        trigger.ActionTriggerId,
                        nextRunTimeResult.NextRunTimeUtc,
                        nextRunTimeResult.NextRunTimeLocal,
                        nextRunTimeResult.CurrentTimeUtc,
                        nextRunTimeResult.CurrentTimeLocal,
                        localTimeZoneName,
                        action.ActionId,
                        action.ActionName,
                        tblTenant.TenantId
                    );
                }
                else
                {
                    trigger.NextRunTime = null;
                    Log.Information(
                        "Action triggers result is null | ActionId={ActionId} ActionName={ActionName} TenantId={TenantId}",
                        action.ActionId,
                        action.ActionName,
                        tblTenant.TenantId
                    );
                }
            }
            else
            {
                trigger.NextRunTime = null;
                // This failure goes through the SuperLogging logger instead of Serilog and records
                // no trigger or action id.
                valdetor.SuperLogging.Log.Error("Couldn't generate a scheduler for the trigger type");
            }
        }
    }
}
