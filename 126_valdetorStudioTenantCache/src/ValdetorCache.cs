using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Engine.Storage;
using valdetor.Engine.EnrichmentAPI;
using valdetor.IO.Binary;
using valdetor.SolutionIO;
using valdetor.SuperLogging;
using valdetor.Blazor.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Claims;

using Log = valdetor.SuperLogging.Log;

namespace valdetor.Studio.TenantCache
{
    /// <summary>
    /// Cache of the loaded Project objects. :-)
    /// </summary>
    public static class ValdetorCache
    {
        /// <summary>
        /// Shared project instances keyed by project id. USER-role loads never go in here.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, ValdetorProject> ProjectDictionary =
            new ConcurrentDictionary<Guid, ValdetorProject>();

        /// <summary>
        /// Loaded event logs keyed by dataset id. Each item also keeps the dataset, tenant and
        /// project rows, which the eviction and tenant queries rely on.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, EventLogCacheItem> EventLogDictionary =
            new ConcurrentDictionary<Guid, EventLogCacheItem>();

        /// <summary>
        /// Project-load semaphores keyed by tenant name.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> PerTenantSemaphore =
            new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Dataset-level semaphores, keyed by dataset id as a string, guarded by the lock in
        /// GetOrCreateSemaphore.
        /// </summary>
        private static readonly Dictionary<string, SemaphoreSlim> _semaphores =
            new Dictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Initializes the cash and loads the needed functions.
        /// </summary>
        public static void InitializeCache()
        {
            // Event subscription with +=, so every call adds another handler and each request then
            // runs the load once per subscription. Call this once at startup.
            ExecutionQueue.Instance.LoadDatasetRequest += Instance_LoadDatasetRequest;
        }

        /// <summary>
        /// Handler for ExecutionQueue dataset requests. It never throws: every missing row, failed
        /// load or exception ends in a logged error and a null return, so the queue has to treat
        /// null as "not available".
        /// </summary>
        private static SuperLog Instance_LoadDatasetRequest(Guid datasetId)
        {
            try
            {
                Log.Information($"Instance_LoadDatasetRequest - started for dataset id: {datasetId}");
                Console.WriteLine("Instance_LoadDatasetRequest - started");

                var database = new ValdetorDatabase(null);

                // now get the dataset object
                Log.Debug($"var tblDataset = database.Datasets.Get(datasetId)");
                var tblDataset = database.Datasets.Get(datasetId);
                if (tblDataset == null)
                {
                    Log.Error("tblDataset == null");
                    return null;
                }

                Log.Debug($"var tblTenant = database.Datasets.GetTenantFromDataset(tblDataset.DatasetId)");
                var tblTenant = database.Datasets.GetTenantFromDataset(tblDataset.DatasetId);
                if (tblTenant == null)
                {
                    Log.Error("tblTenant == null");
                    return null;
                }

                Log.Debug($"var tblTenant = database.Datasets.GetProjectFromDataset(tblDataset.DatasetId)");
                var tblProject = database.Datasets.GetProjectFromDataset(tblDataset.DatasetId);
                if (tblProject == null)
                {
                    Log.Error("tblProject == null");
                    return null;
                }


                Log.Debug($"Task<SuperLog> task = Task.Run(async () => await LoadData({tblDataset.DatasetName}, {tblTenant.Name}))");
                // The async load runs on a pool thread and is then blocked on with .Result,
                // because the ExecutionQueue handler is synchronous and must return the SuperLog
                // directly. Running it through Task.Run keeps the blocking wait from depending on
                // the caller's synchronization context.
                var task = Task.Run(async () => await GetOrLoadLogAsyncNew(tblDataset, tblTenant, tblProject));

                if (task == null)
                {
                    Log.Error($"Error loading log from Instance_LoadDatasetRequest => GetOrLoadLog()");
                    return null;
                }

                // Blocks until the load finishes. An exception thrown inside the load surfaces
                // here as an AggregateException and is logged by the catch below.
                var result = task.Result;
                if (result.Success)
                {
                    Log.Information("Success: GetOrLoadLogAsyncNew: " + tblDataset.DatasetName);
                    return result.EventLog;
                }
                else
                {
                    if (result.ErrorMessage != null)
                    {
                        Log.Error(result.ErrorMessage);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets the current loaded version of the log if it is in the cache, otherwise it loads the requested log from the
        /// persistence services, enters it in the cache, and returns it too the calling function
        /// </summary>
        /// <param name="tblDataset">The dataset to load.</param>
        /// <returns>The requested log if found, or null of the log can not be found.</returns>
        public static async Task<SuperLog> GetOrLoadLogAsync(TblDataset tblDataset)
        {
            // Lookup failures throw ArgumentNullException instead of returning null, unlike the
            // ExecutionQueue handler.
            var database = new ValdetorDatabase(null);

            var tblProject = database.Datasets.GetProjectFromDataset(tblDataset.DatasetId);
            ArgumentNullException.ThrowIfNull(tblProject, nameof(tblProject));

            var tblTenant = database.Datasets.GetTenantFromDataset(tblDataset.DatasetId);
            ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));

            return await GetOrLoadLogAsync(tblDataset, tblTenant, tblProject);
        }

        /// <summary>
        /// Gets a cached log or loads the log from disk.
        /// </summary>
        /// <param name="datasetId">The dataset id.</param>
        /// <returns>The SuperLog.</returns>
        public static async Task<SuperLog> GetOrLoadLogAsync(Guid datasetId)
        {
            var database = new ValdetorDatabase(null);

            // now get the dataset object
            var tblDataset = database.Datasets.FindById(datasetId);
            ArgumentNullException.ThrowIfNull(tblDataset, nameof(tblDataset));

            return await GetOrLoadLogAsync(tblDataset);
        }

        /// <summary>
        /// Gets the loaded version of the log, or loads the log from the persistent store if it does not currently exist.
        /// </summary>
        /// <param name="tblDataset">The dataset object to load.</param>
        /// <param name="tblTenant">The tenant that owns the dataset.</param>
        /// <param name="tblProject">The project that contains the dataset.</param>
        /// <returns>The loaded log, or null if an error occurred.</returns>
        public static async Task<SuperLog> GetOrLoadLogAsync(TblDataset tblDataset, TblTenant tblTenant, TblProject tblProject)
        {
            // Both key and IV must be present even though this path passes them only through to
            // LoadDataAsync. A tenant row missing either throws here before any lock is taken.
            ArgumentNullException.ThrowIfNull(tblTenant.AesEncryptionKey);
            ArgumentNullException.ThrowIfNull(tblTenant.AesEncryptionIv);

            return (await LoadDataAsync(tblDataset, tblTenant, tblProject, tblTenant.AesEncryptionKey, tblTenant.AesEncryptionIv)).EventLog;
        }

        /// <summary>
        /// Gets the loaded version of the log, or loads the log from the persistent store if it does not currently exist.
        /// </summary>
        /// <param name="tblDataset">The dataset object to load.</param>
        /// <param name="tblTenant">The tenant that owns the dataset.</param>
        /// <param name="tblProject">The project that contains the dataset.</param>
        /// <returns>The load logResult object.</returns>
        public static async Task<LoadDatasetResult> GetOrLoadLogAsyncNew(TblDataset tblDataset, TblTenant tblTenant, TblProject tblProject)
        {
            // Same precondition as GetOrLoadLogAsync. Unlike that overload, this one returns the
            // whole result, so callers can see Success and ErrorMessage.
            ArgumentNullException.ThrowIfNull(tblTenant.AesEncryptionKey);
            ArgumentNullException.ThrowIfNull(tblTenant.AesEncryptionIv);

            return await LoadDataAsync(tblDataset, tblTenant, tblProject, tblTenant.AesEncryptionKey, tblTenant.AesEncryptionIv);
        }

        /// <summary>
        /// Only this path writes a freshly read log into EventLogDictionary. LoadDataDirectly reads
        /// the same storage but leaves the cache untouched.
        /// </summary>
        private static async Task<LoadDatasetResult> LoadDataAsync(TblDataset tblDataset, TblTenant tblTenant, TblProject tblProject, byte[] key, byte[] iv)
        {
            var result = new LoadDatasetResult();
            SemaphoreSlim semaphore = null;

            try
            {
                if (tblDataset == null)
                {
                    return result.SetError("LoadDataAsync : tblDataset == null");
                }

                // The key is the dataset id alone, so loads of different datasets run in parallel
                // and only loads of the same dataset are serialized. ReplaceLog and the Remove
                // methods do not take this semaphore.
                semaphore = GetOrCreateSemaphore($"{tblDataset.DatasetId}");

                await semaphore.WaitAsync();

                // Checked again after the wait so that a caller that queued behind a load of the
                // same dataset gets the entry that load stored instead of reading storage a second
                // time.
                if (EventLogDictionary.ContainsKey(tblDataset.DatasetId))
                {
                    var cached = EventLogDictionary[tblDataset.DatasetId];
                    result.Success = true;
                    result.CacheItem = cached;
                    result.EventLog = cached.EventLog;
                    return result;
                }

                Log.Information($"Loading dataset from storage: {tblDataset.DatasetId} for tenant: {tblTenant.Name}");
                var log = await DatasetReadHelper.LoadSuperLogAsync(tblTenant, tblDataset);

                if (log != null)
                {
                    // Set the ProcessLogCreated time from file metadata
                    SetProcessCreatedTimeOnLog(log, tblTenant.Name, tblDataset);

                    // Set ProcessName from database if it's not already set in the stored log
                    if (log.ProcessName != tblDataset.ProcessName)
                    {
                        log.ProcessName = tblDataset.ProcessName;
                    }

                    // Set DatasetDisplayName so the Log Tab shows the user-entered name
                    // (the file format doesn't persist the display name, only the unique name)
                    log.DatasetDisplayName = tblDataset.DatasetName;

                    Log.Information($"ValdetorCache:LoadDataAsync:IsLocalTime: {tblDataset.IsLocalTime}");
                    // When the flag is set, local time wins and the tenant time zone is not
                    // applied. A flag of false leaves whatever IsLocalTime the file held.
                    if (tblDataset.IsLocalTime)
                    {
                        log.IsLocalTime = true;
                    }
                    else
                    {
                        SetMainTimeZone(log, tblTenant);
                    }

                    // Ensure the DatasetId is set - critical for variant labels and activity annotations
                    // The SuperLog may not have saved the DatasetId in older exports
                    log.DatasetId = tblDataset.DatasetId;

                    // Sync UseDateOnlySorting from database (source of truth)
                    // The database is the authoritative source - always update the log to match
                    if (log.UseDateOnlySorting != tblDataset.UseDateOnlySorting)
                    {
                        log.UseDateOnlySorting = tblDataset.UseDateOnlySorting;
                        // Rebuilds the derived tables without caching, because they were ordered
                        // under the old UseDateOnlySorting value. Skipping it would leave the
                        // tables ordered by the flag stored in the file instead of the database
                        // value.
                        log.FinishTables(false);
                    }

                    // Populate ActivityInfoList with note/tag/bookmark counts from database
                    // This must be done after DatasetId is set since it needs to query by dataset
                    log.TopUpActivityInfoList();

                    // Load variant labels from database to L0
                    // ActivityAnnotations are NOT loaded - they are loaded on-demand when Activity View opens
                    // This avoids unnecessary memory overhead since ActivityAnnotations are only
                    // accessed via GetActivityForCalculation() when visualizations are computed
                    var database = new ValdetorDatabase(null);
                    // Variant labels are read from the database into the log after it comes from
                    // storage, so database labels override anything the file held. Activity
                    // annotations are deliberately not loaded here.
                    var variantInfoIO = new DatasetVariantInfoIO(database);

                    // Load variant info into L0's VariantInfoList (database is authoritative source)
                    variantInfoIO.FillVariantInfoList(log.VariantInfoList, tblDataset.DatasetId);
                }

                if (log != null)
                {
                    result.EventLog = log;
                    result.CacheItem = new EventLogCacheItem(log, tblDataset, tblTenant, tblProject);
                    result.Success = true;
                    // An indexer write rather than TryAdd, so a load that finds an entry already
                    // present replaces it. Under the semaphore this only happens if ReplaceLog
                    // added one for this id meanwhile.
                    EventLogDictionary[tblDataset.DatasetId] = result.CacheItem;
                }
                else
                {
                    // A null log from storage gives Success false with no ErrorMessage, so callers
                    // must not assume an ErrorMessage exists on failure.
                    result.Success = false;
                    return result;
                }

                return result;
            }
            finally
            {
                if (semaphore != null)
                {
                    // The finally releases exactly once per successful WaitAsync. semaphore is
                    // still null only when tblDataset was null and no wait was taken.
                    semaphore.Release();
                }
            }

        }

        /// <summary>
        /// _semaphores is a plain Dictionary, so every read and write of it must happen inside this
        /// lock. The lock object is EventLogDictionary, so nothing else may lock on
        /// EventLogDictionary while waiting on a dataset semaphore. Entries are never removed, so
        /// one semaphore per dataset id ever requested stays for the life of the process.
        /// </summary>
        private static SemaphoreSlim GetOrCreateSemaphore(string key)
        {
            lock (EventLogDictionary)
            {
                if (!_semaphores.TryGetValue(key, out var semaphore))
                {
                    semaphore = new SemaphoreSlim(1, 1);
                    _semaphores[key] = semaphore;
                }

                return semaphore;
            }
        }

        /// <summary>
        /// Sets the ProcessLogCreated time on the SuperLog from the file's last modified timestamp.
        /// </summary>
        /// <param name="log">The SuperLog to set the time on.</param>
        /// <param name="tenantName">The tenant name.</param>
        /// <param name="dataset">The dataset object.</param>
        private static void SetProcessCreatedTimeOnLog(SuperLog log, string tenantName, TblDataset dataset)
        {
            // Get the file info for the dataset file
            var fileInfo = ValdetorStorageHelper.GetFileInfo(
                tenantName,
                dataset.ProjectId,
                dataset.DatasetId,
                dataset.FormatVersion);

            if (fileInfo != null)
            {
                // Set the process log created time from the file's modification time
                log.ProcessLogCreated = fileInfo.LastModified;
            }
        }

        /// <summary>
        /// Replaces a log in the cache with a different up to date version.
        /// </summary>
        /// <param name="superLog">The log to replace the version in the cache with.</param>
        /// <param name="datasetId">The dataset id for the log to replace.</param>
        public static void ReplaceLog(SuperLog superLog, Guid datasetId)
        {
            // remove the fresh entry from the cache to make sure that we replace the complete log
            if (EventLogDictionary.ContainsKey(datasetId))
            {
                EventLogDictionary.Remove(datasetId, out var proj);
            }

            var database = new ValdetorDatabase(null);

            // now get the dataset object
            var tblDataset = database.Datasets.Get(datasetId);

            if (tblDataset == null)
            {
                throw new Exception("tblDataset == null");
            }

            var tblTenant = database.Datasets.GetTenantFromDataset(tblDataset.DatasetId);

            if (tblTenant == null)
            {
                throw new Exception("tblTenant == null");
            }

            var tblProject = database.Datasets.GetProjectFromDataset(tblDataset.DatasetId);

            if (tblProject == null)
            {
                throw new Exception("tblProject == null");
            }

            // TryAdd returns false if another thread stored this id between the removal and here,
            // and in that case superLog is dropped. If a lookup throws above, the dataset is left
            // out of the cache altogether.
            EventLogDictionary.TryAdd(datasetId, new EventLogCacheItem(superLog, tblDataset, tblTenant, tblProject));
        }

        /// <summary>
        /// Tests if a version of this log is already loaded.
        /// </summary>
        /// <param name="datasetId">The dataset id to test against.</param>
        /// <returns>True if the log is loaded, false otherwise.</returns>
        public static bool IsLogLoaded(Guid datasetId)
        {
            if (EventLogDictionary.ContainsKey(datasetId))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the loaded log for a dataset.
        /// </summary>
        /// <param name="datasetId">The dataset id.</param>
        /// <returns>The loaded log, or null if it is not in the cache.</returns>
        public static SuperLog GetLoadedLog(Guid datasetId)
        {
            if (EventLogDictionary.ContainsKey(datasetId))
            {
                return EventLogDictionary[datasetId].EventLog;
            }

            return null;
        }

        /// <summary>
        /// Gets the full EventLogCacheItem for a dataset.
        /// </summary>
        /// <param name="datasetId">The dataset ID to look up.</param>
        /// <returns>The EventLogCacheItem if found, null otherwise.</returns>
        public static EventLogCacheItem? GetCachedEventLogItem(Guid datasetId)
        {
            if (EventLogDictionary.ContainsKey(datasetId))
            {
                return EventLogDictionary[datasetId];
            }

            return null;
        }

        /// <summary>
        /// Executes all of the notebooks, if not executed, that are used in an investigation.
        /// </summary>
        /// <param name="project">The project whose notebooks are queued.</param>
        /// <param name="userId">The user identifier.</param>
        public static void ExecutionAllNotebooks(ValdetorProject project, Guid userId)
        {
            try
            {
                // Each dataset id appears once even when several investigations share it.
                Guid[] datasetList = project.Investigations.DistinctBy(p => p.DatasetId).Select(p => p.DatasetId).ToArray();

                var database = new ValdetorDatabase(userId, null);

                database.Datasets.GetDatasetsFromList(datasetList);

                foreach (ValdetorInvestigation investigation in project.Investigations)
                {
                    foreach (ValdetorNotebook notebook in investigation.NotebookList.Where(p => !p.IsExecuted))
                    {
                        // The main investigation notebook is excluded here, as in base knowledge
                        // queuing.
                        if( ! notebook.IsMainInvestigationNotebook)
                        {
                            ExecutionQueue.Instance.AddToQueue(notebook);
                        }
                    }
                }

            }
            catch (Exception exception)
            {
                Log.Error(exception, "UpdateExecutionQueue - Error");
            }
        }

        /// <summary>
        /// Forces a reload of a project.
        /// </summary>
        /// <param name="userId">The userId</param>
        /// <param name="roleName">The role of the user.</param>
        /// <param name="projectId">The projectId to reload</param>
        /// <returns>Task.</returns>
        public static async Task ReloadProject(Guid userId, string roleName, Guid projectId)
        {
            UnloadProject(projectId);
            await GetProjectFromCacheOrLoad(userId, roleName, projectId);
        }

        /// <summary>
        /// Removes a project from the cache.
        /// </summary>
        /// <param name="projectId">The projectId to unload</param>
        public static void UnloadProject(Guid projectId)
        {
            if (ProjectDictionary.TryRemove(projectId, out var proj))
            {
                Log.Debug($"UnloadProject: Removed project {projectId} from cache");
                // Only runs when a project was actually removed, so unloading an uncached project
                // leaves event logs alone.
                RemoveUnusedDatasetFromMemory();
            }
        }

        /// <summary>
        /// Evicts every cached event log whose project is no longer in ProjectDictionary. Logs
        /// cached through the dataset-only paths are evicted too unless their project is loaded at
        /// that moment.
        /// </summary>
        private static void RemoveUnusedDatasetFromMemory()
        {
            // Get a list of all active project Id's
            List<Guid> projects = ProjectDictionary.Keys.ToList();

            var list = new List<Guid>();

            foreach (var item in EventLogDictionary.Values)
            {
                if (!projects.Contains(item.TblProject.ProjectId))
                {
                    list.Add(item.TblDataset.DatasetId);
                }
            }

            // Remove the datasets from the Project, if they nolonger point to a valid item
            foreach (var item in list)
            {
                EventLogDictionary.Remove(item, out var hold);
            }
        }

        /// <summary>
        /// Removes an event log from the cache.
        /// </summary>
        /// <param name="datasetId">The dataset id to remove from the cache.</param>
        public static void RemoveDatasetFromMemory(Guid datasetId)
        {
            EventLogDictionary.TryRemove(datasetId, out var item);
        }

        /// <summary>
        /// Reloads an investigation if in the Cache, only, with the newest version from Storage
        /// </summary>
        /// <param name="userId">The userId</param>
        /// <param name="roleName">The role of the user.</param>
        /// <param name="projectId">The projectId that contains the investigation</param>
        /// <param name="investigationId">The investigation to reload.</param>
        public static void ReloadInvestigation(Guid userId, string roleName, Guid projectId, Guid investigationId)
        {
            var database = new ValdetorDatabase(userId, null);
            
            var tblProject = database.Projects.GetById(projectId);
            ArgumentNullException.ThrowIfNull(tblProject, nameof(tblProject));
            var tblTenant = database.Tenants.GetTenantById(tblProject.TenantId);
            ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));

            // The project is taken out of the dictionary while its investigation is swapped, so
            // concurrent lookups miss it and may start a full load during that window.
            if (ProjectDictionary.TryRemove(projectId, out var project))
            {
                var investigationIO = new InvestigationIO(projectId, database);

                var investigation = investigationIO.LoadInvestigation(projectId, investigationId);
                project.DeleteInvestigation(investigationId);
                project.AddInvestigation(investigation);
                ProjectDictionary.TryAdd(projectId, project);
            }
            // Throws when the project was not cached, after nothing was changed. An uncached
            // project is therefore an error here, not a no-op.
            ArgumentNullException.ThrowIfNull(project, nameof(project));
        }

        /// <summary>
        /// Reloads a dataset if in the cache, only, with the most recent version.
        /// </summary>
        /// <param name="userId">The userId of the logged in user.</param>
        /// <param name="roleName">The current role of the user in question.</param>
        /// <param name="datasetId">The dataset id of the dataset to reload in the cache.</param>
        public static async Task ReloadDataset(Guid userId, string roleName, Guid datasetId)
        {
            var database = new ValdetorDatabase(userId, null);
            
            var tblDataset = database.Datasets.GetWithInvestigations(datasetId);

            if (tblDataset != null)
            {
                var tblTenant = database.Tenants.GetTenantFromProjectId(tblDataset.ProjectId);
                ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));

                // Only the event log is dropped. The project stays cached, so the next
                // GetOrLoadLog call reads the dataset from storage again.
                EventLogDictionary.TryRemove(datasetId, out var cacheItem);

                ArgumentNullException.ThrowIfNull(roleName, nameof(roleName));

                // roleName "USER" makes this a fresh, uncached project load, so the re-execution
                // below then runs on that private copy.
                var result = await GetProjectFromCacheOrLoad(userId, roleName, tblDataset.ProjectId);

                ArgumentNullException.ThrowIfNull(result, nameof(result));

                // new reexecute dependent notebooks
                result.Project.ReExecuteNotebooksIfTheyUseDataset(datasetId);
            }
        }

        /// <summary>
        /// Loads a dataset asyncronously and returns the log.
        /// </summary>
        /// <param name="dataset">The dataset to load.</param>
        /// <param name="tenantName">The tenant name.</param>
        /// <param name="key">The encryption key.</param>
        /// <param name="iv">The encryption IV.</param>
        /// <returns>The log created by loading the dataset.</returns>
        public static async Task<SuperLog> LoadDataDirectly(TblDataset dataset, string tenantName, byte[] key, byte[] iv)
        {
            if (dataset != null)
            {
                // FormatVersion 2 = packed array (encrypted), FormatVersion 1 = legacy (plain)
                SuperLog log;
                // FormatVersion 2 and above is read as encrypted, hash-named files using only the
                // key. Versions 0 and 1 are read as legacy GUID-named packed arrays that also need
                // the IV.
                if (dataset.FormatVersion >= 2)
                {
                    // Load using hash-based file naming (new format)
                    log = await ValdetorStorageHelper.LoadDatasetBytesEncryptedAsync(
                        tenantName,
                        dataset.ProjectId,
                        dataset.DatasetId,
                        key);
                }
                else
                {
                    // Load legacy file (GUID-based naming, plain binary format)
                    var legacyBytes = await ValdetorStorageHelper.LoadDatasetBytesAsync(tenantName, dataset.DatasetId);
                    ArgumentNullException.ThrowIfNull(legacyBytes, nameof(legacyBytes));
                    log = BinaryHelper.LoadFromPackedArray(legacyBytes, key, iv);
                }

                if (log != null)
                {
                    // Set the ProcessLogCreated time from file metadata
                    SetProcessCreatedTimeOnLog(log, tenantName, dataset);

                    // Set ProcessName from database if it's not already set in the stored log
                    if (log.ProcessName != dataset.ProcessName)
                    {
                        log.ProcessName = dataset.ProcessName;
                    }

                    // Ensure the DatasetId is set - critical for variant labels and activity annotations
                    if (log.DatasetId == Guid.Empty)
                    {
                        log.DatasetId = dataset.DatasetId;
                    }

                    // Set DatasetDisplayName so the Process Map builders can find their notebooks
                    // (notebooks are filtered by Investigation.DatasetDisplayName == SuperLog.DatasetDisplayName)
                    // The database DatasetName is the user-entered display name.
                    log.DatasetDisplayName = dataset.DatasetName;

                    var database = new ValdetorDatabase(null);
                    var tenant = database.Tenants.GetTenantByName(tenantName);

                    // The tenant is looked up again by name, so tenantName must match a tenant row
                    // exactly or the load throws after the file was already read.
                    ArgumentNullException.ThrowIfNull(tenant, "tblTtenant");

                    // Set the base currency from tenant settings
                    var baseCurrency = database.TenantSettings.GetSettingWithInheritance(tenant.TenantId, "BaseCurrency");
                    // The base currency is applied only on this path. Logs loaded through
                    // LoadDataAsync keep the currency stored in the file.
                    if (baseCurrency != null)
                    {
                        log.BaseCurrency = baseCurrency;
                    }

                    Log.Information($"ValdetorCache:LoadDataDirectly:IsLocalTime: {dataset.IsLocalTime}");
                    if (dataset.IsLocalTime)
                    {
                        log.IsLocalTime = true;
                    }
                    else
                    {
                        SetMainTimeZone(log, tenant);
                    }

                    // Sync UseDateOnlySorting from database (source of truth)
                    if (log.UseDateOnlySorting != dataset.UseDateOnlySorting)
                    {
                        log.UseDateOnlySorting = dataset.UseDateOnlySorting;
                        // Same rebuild as in LoadDataAsync. The derived tables depend on the sort
                        // mode, so they are rebuilt only when the database value differs from the
                        // stored one.
                        log.FinishTables(false);
                    }
                }

                return log;
            }

            return null;
        }

        /// <summary>
        /// Checks if a project is already in the cache.
        /// </summary>
        /// <param name="projectId">The project identifier to check.</param>
        /// <returns>True if the project is in the cache, false otherwise.</returns>
        public static bool IsProjectInCache(Guid projectId)
        {
            // Scans all values instead of looking up the key. The result matches IsProjectLoaded
            // only while every entry is stored under its own ProjectId.
            return ProjectDictionary.Values.Any(p => p.ProjectId == projectId);
        }

        /// <summary>
        /// Gets the project from the cache if it is available, or loads it from the database if it is not.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="roleName">The role of the user.</param>
        /// <param name="projectId">The project to load from the database.</param>
        /// <param name="execute">True to automatically execute all of the notebooks that have not yet been executed. </param>
        /// <param name="progressReporter">Optional progress reporter.</param>
        /// <returns>The ValdetorProject or null if it can not be loaded.</returns>
        public static async Task<ProjectLoadResult> GetProjectFromCacheOrLoad(Guid? userId, string roleName, Guid projectId, bool execute = true, IProgressReporter progressReporter = null)
        {
            Log.Debug($"GetTenantProject : Start, UserId: {userId},ProjectId: {projectId}");
            var timer = Stopwatch.StartNew();

            ValdetorDatabase database = new ValdetorDatabase(null);

            if (userId != null)
            {
                database = new ValdetorDatabase((Guid)userId, null);

            }
            // The USER role never reads or writes ProjectDictionary, so every call loads and
            // executes a private copy of the project.
            if (roleName == "USER")
            {
                // disable caching for user role - just to be safe
                return await LoadProjectAnExecuteDefaultAsync(userId, roleName, projectId, execute, database, progressReporter);
            }


            var dictionaryKey = projectId;
            // Fast path without the lock. It is repeated under the semaphore below because another
            // load for the same tenant may have finished while this one waited.
            if (ProjectDictionary.ContainsKey(dictionaryKey))
            {
                return new ProjectLoadResult() { Project = ProjectDictionary[dictionaryKey], FailedInvestigations = new List<FailedInvestigation>() };
            }

            var tblTenant = database.Tenants.GetTenantFromProjectId(projectId);
            if (tblTenant == null)
            {
                throw new Exception("tblTenant == null");
            }
            var tenantName = tblTenant.Name;

            // One semaphore per tenant name, so project loads for the same tenant run one at a
            // time even for different projects, and different tenants load in parallel.
            SemaphoreSlim semaphore;
            if (PerTenantSemaphore.ContainsKey(tenantName))
            {
                semaphore = PerTenantSemaphore[tenantName];
            }
            else
            {
                semaphore = new SemaphoreSlim(1, 1);
                PerTenantSemaphore.TryAdd(tenantName, semaphore);
            }

            Log.Information($"[PROJECT LOAD] Waiting for semaphore lock for tenant '{tenantName}' (project {projectId})...");
            await semaphore.WaitAsync();
            Log.Information($"[PROJECT LOAD] Acquired semaphore lock for tenant '{tenantName}' after {timer.ElapsedMilliseconds}ms total elapsed");
            Log.Debug($"Finished await semaphore.WaitAsync - {timer.ElapsedMilliseconds} ms");

            try
            {
                // Second check under the tenant lock. Callers that queued behind the first load of
                // this project receive the cached instance instead of loading it again.
                if (ProjectDictionary.ContainsKey(dictionaryKey))
                {
                    return new ProjectLoadResult() { Project = ProjectDictionary[dictionaryKey], FailedInvestigations = new List<FailedInvestigation>() };
                }

                var result = await LoadProjectAnExecuteDefaultAsync(userId, roleName, projectId, execute, database, progressReporter);
                Log.Debug($"Finished ReloadProject - {timer.ElapsedMilliseconds} ms");
                ArgumentNullException.ThrowIfNull (result, nameof(result));
                // TryAdd cannot overwrite here, because the lock and the check above guarantee the
                // key is absent unless UpdateProject or ReloadInvestigation run concurrently.
                ProjectDictionary.TryAdd(dictionaryKey, result.Project);
                return result;
            }
            finally
            {
                // Released in finally so a failed load does not block later loads for this tenant.
                semaphore.Release();
                Log.Debug("GetTenantProject : End");
            }
        }

        /// <summary>
        /// Loads a project from the database and executes all of the notebooks.   This is used to check if a project is OK.
        /// </summary>
        /// <param name="userId">The userId of the user attempting the load.</param>
        /// <param name="roleName">The userRole of the current user..</param>
        /// <param name="projectId">The id of the project to load.</param>
        /// <param name="executeAll">by default true; set this to true to execute all of the notebooks an super slow; or set to false for fast.</param>
        /// <param name="valdetorDatabase">The database connection to use</param>
        /// <param name="progressReporter">Optional progress reporter.</param>
        /// <returns>The Project object with all notebooks executed.</returns>
        public static async Task<ProjectLoadResult> LoadProjectAnExecuteDefaultAsync(Guid? userId, string roleName, Guid projectId, bool executeAll, ValdetorDatabase valdetorDatabase, IProgressReporter progressReporter = null)
        {
            var projectIO = new ProjectIO(valdetorDatabase);

            var result = await projectIO.LoadProjectAsync(userId, roleName, projectId, executeAll, progressReporter);

            if (result?.Project != null)
            {
                // Queue PMT calculator notebooks
                foreach (var notebook in result.Project.GetAllNotebooks())
                {
                    // Process map test calculator notebooks are queued on every load whether or
                    // not they have already executed.
                    if (notebook.Blocks.Any(p => p.GetBlockType() == BlockTypeEnum.ProcessMapTestCalculator))
                    {
                        ExecutionQueue.Instance.AddToQueue(notebook);
                    }
                }

                // Queue base knowledge notebooks for execution
                // Base knowledge investigations contain analytical queries that check multiple conditions
                // Executing these notebooks is crucial for monitoring and alerting use cases
                // Note: We directly queue base knowledge investigations rather than using ReExecuteNotebooksIfTheyUseDataset
                // because base knowledge notebooks may not have a MainDataset block
                Log.Information("Queueing base knowledge notebooks for automatic execution on project load");
                var baseKnowledgeCount = 0;
                // All investigations are read and then filtered to this project, so the cost grows
                // with every investigation in the database, not just this project's.
                var baseKnowledgeInvestigationIds = valdetorDatabase.Investigations.GetAllInvestigations()
                    .Where(i => i.IsBaseKnowledge && i.ProjectId == result.Project.ProjectId)
                    .Select(i => i.InvestigationId)
                    .ToHashSet();

                foreach (var investigation in result.Project.Investigations)
                {
                    if (baseKnowledgeInvestigationIds.Contains(investigation.InvestigationId))
                    {
                        foreach (var notebook in investigation.NotebookList)
                        {
                            // Skip main investigation notebook (it's the Investigation Log, not analytical logic)
                            // and skip notebooks that are already executed
                            if (!notebook.IsMainInvestigationNotebook && !notebook.IsExecuted)
                            {
                                ExecutionQueue.Instance.AddToQueue(notebook);
                                baseKnowledgeCount++;
                                Log.Debug($"Queued base knowledge notebook '{notebook.Name}' from investigation ID '{investigation.InvestigationId}'");
                            }
                        }
                    }
                }
                Log.Information($"Queued {baseKnowledgeCount} base knowledge notebooks for automatic execution");
            }
            return result;
        }

        /// <summary>
        /// Without a MainTimeZone setting, the log keeps the time zone stored in the file.
        /// </summary>
        private static void SetMainTimeZone(SuperLog log, TblTenant tenant)
        {
            var database = new ValdetorDatabase(null);

            var MainTimeZone = database.TenantSettings.GetSettingWithInheritance(tenant.TenantId, "MainTimeZone");
            Log.Information("ValdetorCache:Setting Main Time Zone for Tenant: " + MainTimeZone);
            
            if (MainTimeZone != null)
            {
                log.TimeZoneName = MainTimeZone;
            }
        }

        /// <summary>
        /// Gets a list of loaded logs for the tenant.
        /// </summary>
        /// <param name="tenantName">The tenant name.</param>
        /// <returns>The list of loaded logs for the tenant.</returns>
        public static List<KeyValuePair<Guid, SuperLog>> GetLoadedLogs(String tenantName)
        {
            // Filters by tenant name, so two tenant rows sharing a name would see each other's
            // logs.
            var entries = EventLogDictionary.Where(l => l.Value.TblTenant.Name == tenantName).ToList();
            List<KeyValuePair<Guid, SuperLog>> result = new List<KeyValuePair<Guid, SuperLog>>();
            foreach (var item in entries)
            {
                result.Add(new KeyValuePair<Guid, SuperLog>(item.Key, item.Value.EventLog));
            }

            return result;
        }

        /// <summary>
        /// Get the loaded project list.
        /// </summary>
        /// <returns>The loaded project list.</returns>
        public static List<ValdetorProject> GetLoadedProjects()
        {
            return ProjectDictionary.Values.ToList();
        }

        /// <summary>
        /// Checks if the dataset source file has been modified since the provided log was loaded.
        /// </summary>
        /// <param name="tenantName">The tenant name.</param>
        /// <param name="datasetId">The dataset ID to check.</param>
        /// <param name="currentLog">The currently loaded log to compare against.</param>
        /// <returns>True if the source file has been updated since the log was loaded, false otherwise.</returns>
        public static bool HasDatasetChanged(string tenantName, Guid datasetId, SuperLog currentLog)
        {
            // The result is true when the timestamp is unknown, forcing a refresh rather than
            // risking a stale log.
            ArgumentNullException.ThrowIfNull(currentLog, nameof(currentLog));

            // If we don't have a ProcessLogCreated time, we can't compare
            if (!currentLog.ProcessLogCreated.HasValue)
            {
                return true; // Assume changed if we don't have timestamp
            }

            var database = new ValdetorDatabase(null);

            var tblDataset = database.Datasets.Get(datasetId);
            if (tblDataset == null)
            {
                // A missing dataset row gives false, because there is nothing to reload from.
                return false; // Dataset doesn't exist, can't refresh
            }

            // Get the current file's last modified time
            var currentFileInfo = ValdetorStorageHelper.GetFileInfo(
                tenantName,
                tblDataset.ProjectId,
                tblDataset.DatasetId,
                tblDataset.FormatVersion);

            // A file that cannot be found counts as unchanged.
            if (currentFileInfo != null)
            {
                // Compare with tolerance of 1 minute to account for file system timestamp variations
                var timeDifference = currentFileInfo.LastModified - currentLog.ProcessLogCreated.Value;
                // ProcessLogCreated was taken from the same file's LastModified at load time, so
                // this compares two file timestamps. Example: 10:00:00 at load and 10:00:40 now is
                // 0.67 minutes, so the result is false. 10:02:00 now gives 2 minutes, so the
                // result is true. A file that became older gives a negative difference and false.
                if (timeDifference.TotalMinutes > 1)
                {
                    return true; // File was modified more than 1 minute after log was loaded
                }
            }

            return false; // File hasn't changed
        }

        /// <summary>
        /// Try to get the requested loaded project
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>The project if loaded, otherwise null.</returns>
        public static ValdetorProject TryToGetProject(Guid projectId)
        {
            var range = ProjectDictionary.Keys.ToList();

            foreach (var item in range)
            {
                if (item == projectId)
                {
                    return ProjectDictionary[item];
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the cache to have the newest version of the project, useful after the project is modified in any way.
        /// </summary>
        /// <param name="project">The project to go in the cache overwriting the existing project.</param>
        public static void UpdateProject(ValdetorProject project)
        {
            if (IsProjectInCache(project.ProjectId))
            {
                var currentValue = ProjectDictionary[project.ProjectId];

                // TryUpdate replaces the project only if the entry still equals currentValue. If
                // another thread replaced or removed it in between, this update is silently
                // skipped.
                ProjectDictionary.TryUpdate(project.ProjectId, project, currentValue);
            }
        }

        /// <summary>
        /// Clears the cache of all project and event Logs. This is useful when we push code changes to tenants.
        /// </summary>
        public static void ClearCache()
        {
            ProjectDictionary.Clear();
            // Only the two caches are emptied. Per-dataset and per-tenant semaphores stay, so
            // loads running at that moment still hold their locks and may write their entry back
            // afterwards.
            EventLogDictionary.Clear();
        }

        /// <summary>
        /// Loads a project for API access into the SHARED cache.
        /// This is designed for API use where projects are loaded on first access and reused.
        /// </summary>
        /// <param name="projectId">The project ID to load.</param>
        /// <param name="user">The ClaimsPrincipal from the authenticated API request.</param>
        /// <param name="executeBaseKnowledge">Whether to execute base knowledge notebooks. Default is false.</param>
        /// <returns>The loaded ValdetorProject, or null if loading failed.</returns>
        public static async Task<ValdetorProject> LoadProjectForApi(Guid projectId, ClaimsPrincipal user = null, bool executeBaseKnowledge = false)
        {
            // Used only for logging and session tracking. A missing claim or user becomes "Unknown
            // API".
            var apiKeyName = user?.FindFirst("ApiKeyName")?.Value ?? "Unknown API";

            Log.Information($"[API] Loading project into shared cache: {projectId} (API key: {apiKeyName})");

            // Use shared cache - the project stays loaded for reuse
            var result = await GetProjectFromCacheOrLoad(null, "API", projectId, executeBaseKnowledge);

            if (result?.Project != null)
            {
                // Track this API session in the global tracker for GUI display
                if (ApiConnectionService.Instance != null)
                {
                    ApiConnectionService.Instance.AddOrUpdateSession(
                        projectId,
                        result.Project.ProjectName,
                        result.Project.TenantId,
                        result.Project.TenantName,
                        apiKeyName);
                }

                Log.Information($"[API] Project loaded successfully by '{apiKeyName}': {projectId} (cache size: {ProjectDictionary.Count})");
                return result.Project;
            }

            Log.Warning($"[API] Failed to load project: {projectId}");
            return null;
        }

        /// <summary>
        /// Checks if a project is currently loaded in the cache.
        /// </summary>
        /// <param name="projectId">The project ID to check.</param>
        /// <returns>True if the project is in the cache.</returns>
        public static bool IsProjectLoaded(Guid projectId)
        {
            return ProjectDictionary.ContainsKey(projectId);
        }

        /// <summary>
        /// Gets a loaded project without trying to load it if not present.
        /// </summary>
        /// <param name="projectId">The project ID to get.</param>
        /// <returns>The project if loaded, otherwise null.</returns>
        public static ValdetorProject GetProjectIfLoaded(Guid projectId)
        {
            return ProjectDictionary.TryGetValue(projectId, out var project) ? project : null;
        }

        /// <summary>
        /// Gets the count of currently loaded projects.
        /// </summary>
        /// <returns>Number of projects in the cache.</returns>
        public static int GetLoadedProjectCount()
        {
            return ProjectDictionary.Count;
        }

        /// <summary>
        /// Gets the list of all loaded project IDs.
        /// </summary>
        /// <returns>List of project IDs currently in the cache.</returns>
        public static List<Guid> GetLoadedProjectIds()
        {
            return ProjectDictionary.Keys.ToList();
        }

        /// <summary>
        /// Adds a newly created investigation to the cached project if the project is loaded.
        /// This is necessary because GetProjectFromCacheOrLoad returns cached projects
        /// without reloading, so newly created investigations won't appear unless added explicitly.
        /// </summary>
        /// <param name="projectId">The project ID</param>
        /// <param name="investigationId">The investigation ID to add</param>
        /// <returns>True if the investigation was added to the cache, false if project not in cache</returns>
        public static bool AddInvestigationToCache(Guid projectId, Guid investigationId)
        {
            // Only a cached project is changed. An uncached project picks the investigation up
            // from the database the next time it is loaded.
            if (!ProjectDictionary.TryGetValue(projectId, out var project))
            {
                Log.Debug($"[API] Project {projectId} not in cache, skipping investigation add");
                return false;
            }

            try
            {
                var database = new ValdetorDatabase(null);
                var investigationIO = new InvestigationIO(projectId, database);
                var investigation = investigationIO.LoadInvestigation(projectId, investigationId);

                if (investigation != null)
                {
                    // The investigation is added to the shared instance, so every caller holding
                    // this project sees it at once.
                    project.AddInvestigation(investigation);
                    Log.Information($"[API] Added investigation {investigationId} to cached project {projectId}");
                    return true;
                }
                else
                {
                    Log.Warning($"[API] Failed to load investigation {investigationId} for cache update");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"[API] Error adding investigation {investigationId} to cache: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Saves the log with its metadata back to file storage for API operations.
        /// </summary>
        /// <param name="datasetId">The dataset ID</param>
        /// <param name="log">The SuperLog with updated metadata to persist</param>
        /// <returns>True if metadata was successfully updated, false otherwise</returns>
        public static async Task<bool> UpdateDatasetMetadataAsync(Guid datasetId, SuperLog log)
        {
            try
            {
                var database = new ValdetorDatabase(null);

                // Get dataset from database
                var dataset = database.Datasets.Get(datasetId);
                if (dataset == null)
                {
                    Log.Warning($"UpdateDatasetMetadataAsync: Dataset {datasetId} not found");
                    return false;
                }

                // Get the tenant to retrieve encryption key
                var tenant = database.Datasets.GetTenantFromDataset(datasetId);
                if (tenant == null)
                {
                    Log.Warning($"UpdateDatasetMetadataAsync: Tenant not found for dataset {datasetId}");
                    return false;
                }

                ArgumentNullException.ThrowIfNull(tenant.Name, "tblTenant.Name");
                // The IV is not required because the save always writes the encrypted format,
                // which uses the key only.
                ArgumentNullException.ThrowIfNull(tenant.AesEncryptionKey, "tblTenant.AesEncryptionKey");

                // Save metadata back to file storage
                // The log's metadata (ProcessName, DatasetDisplayName, IsLocalTime) will be persisted
                await ValdetorStorageHelper.SaveDatasetBytesEncryptedAsync(
                    tenant.Name,
                    dataset.ProjectId,
                    datasetId,
                    log,
                    tenant.AesEncryptionKey);

                Log.Information($"UpdateDatasetMetadataAsync: Successfully updated metadata for dataset {datasetId}");
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"UpdateDatasetMetadataAsync: Error updating metadata for dataset {datasetId}");
                return false;
            }
        }
    }
}
