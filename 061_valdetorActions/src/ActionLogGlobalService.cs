/*
 * Collects action-log events raised by the logging layer into an in-memory queue and writes them
 * to a SQL store in batches every ten seconds. Creating the service subscribes it to the static
 * ActionLogEvent and starts the timer, so events are captured from then on. Each event is mapped
 * into a TblActionlog row and appended under a lock. On each tick the queue is emptied under that
 * lock, and the rows are enriched outside it with project and tenant, process data and assembly
 * versions, then passed to SaveAll. Exceptions in these paths are logged rather than rethrown.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Model.Super;
using valdetor.SuperLogging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace valdetor.Actions
{
    public class ActionLogGlobalService
    {
        /// <summary>
        /// Static, so each constructor call replaces it; the field also keeps the timer referenced
        /// so it is not garbage collected and stops firing.
        /// </summary>
        private static System.Threading.Timer _saveTimer;
        /// <summary>
        /// Lets a tick return at once while an earlier save is still running, for example when a
        /// database write takes longer than the 10 second period.
        /// </summary>
        private bool _saving = false;
        private IActionLogStore _sqlActionLogStore;

        private static ActionLogGlobalService _instance;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// The lock is taken on every read; the first caller creates the instance and every later
        /// caller gets the same object.
        /// </summary>
        public static ActionLogGlobalService Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new ActionLogGlobalService();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Shared between the event handler and the timer callback, and also used as the lock
        /// object by both.
        /// </summary>
        List<TblActionlog> _queueList = new List<TblActionlog>();

        public ActionLogGlobalService()
        {
            _sqlActionLogStore = new LogStore.SQLActionLogStore();
            // From here every raised ActionLogEvent reaches this instance's handler.
            valdetor.SuperLogging.ActionLog.ActionLogEvent += ActionLog_ActionLogEvent;
            StartTimer();
        }

        private void StartTimer()
        {
            // A due time of 0 runs the first save immediately, then every 10000 ms.
            _saveTimer = new System.Threading.Timer(SaveActionLogs, null, 0, 10000);
        }


        /// <summary>
        /// stateInfo is the null passed to the timer and is not read.
        /// </summary>
        private void SaveActionLogs(Object stateInfo)
        {
            if (_saving)
            {
                return;
            }
            _saving = true;

            try
            {
                // The queue is copied and cleared under the lock so the slow enrichment and
                // database work run outside it; events arriving meanwhile go into the next batch.
                List<TblActionlog> list = new List<TblActionlog>();

                lock (_queueList)
                {
                    if (_queueList.Count > 0)
                    {
                        list.AddRange(_queueList);
                        _queueList.Clear();
                    }
                }
                if (list.Count > 0)
                {
                    // Computed once per batch rather than once per row.
                    var engineVersion = GetEngineVersion();
                    var webVersion = GetWebVersion();
                    
                    foreach (var log in list)
                    {
                        // A per-row try means a failed lookup stops only that row's enrichment;
                        // the row is still saved with whatever fields were set before the failure.
                        try
                        {
                            // get the project and tenant for all the strings that do not have project id yet
                            if (!log.ProjectId.HasValue)
                            {
                                // Returns null for entity types other than Notebook,
                                // CalculatorBlock and FilterBlock, so those rows keep no project.
                                var projectAndTenant = GetProjectAndTenant(log);
                                if (projectAndTenant != null)
                                {
                                    log.ProjectId = projectAndTenant.ProjectId;
                                    log.ProjectName = projectAndTenant.ProjectName;
                                    log.TenantId = projectAndTenant.TenantId;
                                    log.TenantName = projectAndTenant.TenantName;
                                }
                            }

                            if (!log.ProcessId.HasValue)
                            {
                                // Process id, name and memory describe the process at save time,
                                // which can be up to 10 seconds after the event was raised.
                                var process = Process.GetCurrentProcess();
                                if (process != null)
                                {
                                    log.ProcessId = process.Id;
                                    log.ProcessName = process.ProcessName;
                                    log.PrivateMemorySize64 = process.PrivateMemorySize64;
                                }
                            }

                            // add the engine version and web version
                            log.EngineVersion = engineVersion;
                            log.WebVersion = webVersion;
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, GetType().Name + "::SaveActionLogs - Looking up project values");
                        }
                    }

                    // The queue is already cleared at this point, so a batch skipped here is not
                    // kept.
                    if (_sqlActionLogStore != null)
                    {
                        _sqlActionLogStore.SaveAll(list);
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions from SaveAll also land here; the rows are not put back into the
                // queue.
                Log.Error(e, GetType().Name + "::SaveActionLogs");
            }
            finally
            {
                // Runs even after a failure, so the next tick is not blocked.
                _saving = false;
            }
        }

        /// <summary>
        /// Returns the version of the assembly that contains this class, formatted by
        /// Version.ToString, or "N/A" when it cannot be read.
        /// </summary>
        private string GetWebVersion()
        {
            try
            {
                var currentAssembly = Assembly.GetAssembly(GetType());
                var version = currentAssembly?.GetName().Version;
                if (version != null)
                {
                    return $"{version}";
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error: GetWebVersion");
            }

            return "N/A";
        }

        /// <summary>
        /// Same as GetWebVersion but for the assembly that defines SuperCaseRow.
        /// </summary>
        private string GetEngineVersion()
        {
            try
            {
                var engineAssembly = Assembly.GetAssembly(typeof(SuperCaseRow));
                var version = engineAssembly?.GetName().Version;
                if (version != null)
                {
                    return $"{version}";
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error: GetWebVersion");
            }

            return "N/A";
        }

        /// <summary>
        /// Public, so rows can be queued directly without raising the event; they are saved on the
        /// next tick.
        /// </summary>
        public void AddToQueue( TblActionlog actionLog)
        {
            lock (_queueList)
            {
                _queueList.Add(actionLog);
            }
        }

        /// <summary>
        /// Runs on whatever thread raises the event, which is why the queue is only touched through
        /// the locked AddToQueue.
        /// </summary>
        public void ActionLog_ActionLogEvent(ActionLogItems actionLogItems)
        {
            try
            {
                // A null ActivityName throws into the catch below, so that event is logged and
                // dropped rather than queued.
                ArgumentNullException.ThrowIfNull(actionLogItems.ActivityName, "actionLogItems.ActivityName");

                // Save the new value
                TblActionlog tblActionLog = new TblActionlog()
                {
                    // Action Information
                    ActivityName = actionLogItems.ActivityName,
                    ActivityDetails = actionLogItems.ActivityDetails,

                    ApplicationLayer = actionLogItems.ApplicationLayer,

                    // Custom Value to Save as JSON, not required.
                    CustomValues = actionLogItems.CustomValues,

                    // Resolution in Milliseconds, not required.
                    DurationMilliseconds = actionLogItems.DurationMilliseconds,

                    // You can use your own Guid to link a page to actions
                    EntityId = actionLogItems.EntityId,

                    // Name of the Page
                    EntityName = actionLogItems.EntityName,

                    // Type of the Page
                    EntityType = actionLogItems.EntityType,

                    // Machine Name, not required
                    MachineName = Environment.MachineName,

                    // You can use another Guid to link activities, not required
                    ParentEntityId = actionLogItems.ParentEntityId,

                    // Name of the Page or Activity Linked, not required.
                    ParentEntityName = actionLogItems.ParentEntityName,

                    // Error message, not required, best for string values.
                    ErrorMessage = actionLogItems.ErrorMessage,

                    // Outcome, often OK or EXCEPTION
                    Outcome = actionLogItems.Outcome,

                    IsHighResolution = actionLogItems.IsHighResolution,

                    // Source (Application or User control so you can filter out reports that are not valid)
                    Source = "cyraNex",

                    // Activity Date, required
                    StartDate = DateOnly.FromDateTime(actionLogItems.StartTime),

                    // Activity Time, required
                    StartTime = TimeOnly.FromDateTime(actionLogItems.StartTime),
                    InstanceId = actionLogItems.InstanceId,
                    ExecutionId = actionLogItems.ExecutionId,
                    CaseCount = actionLogItems.CaseCount,
                    EventCount = actionLogItems.EventCount
                };

                // Rows wait in the queue until the next timer tick.
                AddToQueue(tblActionLog);
            }
            catch (Exception ex)
            {
                Log.Error(ex, GetType().Name + "::ActionLog_ActionLogEvent");
            }
        }

        /// <summary>
        /// Chooses the lookup by EntityType and uses EntityId as the key; any other type, including
        /// null, matches no case and returns null.
        /// </summary>
        ProjectAndTenant GetProjectAndTenant(TblActionlog tblActionLog)
        {
            try
            {
                // A new database object is created for every row that needs a lookup.
                var database = new ValdetorDatabase(null);
                switch (tblActionLog.EntityType)
                {
                    case "Notebook":
                        return database.ActionLogs.GetProjectAndTenantFromNotebook(tblActionLog.EntityId);
                    case "CalculatorBlock":
                    case "FilterBlock":
                        return database.ActionLogs.GetProjectAndTenantFromBlock(tblActionLog.EntityId);
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and returns null, so the row is saved without project
                // and tenant.
                Log.Error(ex, "GetProjectAndTenant");
            }
            return null;
        }
    }
}
