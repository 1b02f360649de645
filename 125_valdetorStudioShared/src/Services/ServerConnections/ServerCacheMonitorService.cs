/*
 * Every 10 seconds a timer compares the memory load to the memory the garbage collector reports as
 * available, and acts on the cached projects. If the load is above 90 percent, it unloads each
 * cached project that no UI session and no API session is using, then forces a collection.
 * Otherwise it records which users and API keys are on each project, refreshes the project's
 * last-use time, and unloads projects that have had no session for over 30 minutes. The _unloading
 * flag makes ticks return early while a memory-pressure unload is running.
 */
using System;
using System.Linq;
using System.Threading;
using valdetor.Blazor.Configuration;
using valdetor.Engine.Project;
using valdetor.Studio.TenantCache;
using valdetor.SuperLogging;

namespace valdetor.Studio.Shared.Services.ServerConnections
{
    /// <summary>
    /// This class runs in the background to monitor how tenantCaches are used
    /// Unloads that are not used in a while
    /// </summary>
    public class ServerCacheMonitorService
    {
        public ServerConnectionService ServerConnectionService { get; }

        /// <summary>
        /// Only applies in the normal path, and only to projects with no session this tick;
        /// measured against LastTimeInUse in UTC.
        /// </summary>
        private const int ProjectNotUsedUnLoadTimeInMinutes = 30;

        /// <summary>
        /// One hour; because _lastUpdate starts at DateTime.MinValue, the first normal tick logs
        /// usage at once.
        /// </summary>
        private TimeSpan logUsageEvery = new TimeSpan(1, 0, 0);
        private DateTime _lastUpdate = DateTime.MinValue;

        public ServerCacheMonitorService(ServerConnectionService serverConnectionService)
        {
            // Due time 0 fires the first tick at once, then every 10000 ms on a thread-pool
            // thread.
            _timer = new System.Threading.Timer(Tick, null, 0, 10000);
            this.ServerConnectionService = serverConnectionService;
        }

        private readonly System.Threading.Timer _timer;
        /// <summary>
        /// Set only by the memory-pressure branch and cleared in its finally block, including on
        /// its early return.
        /// </summary>
        private bool _unloading = false;

        private void Tick(object state)
        {
            // A fraction of the available memory, compared with GetMemoryUsedPercent's 0..1 ratio.
            var maxMemoryUsage = 0.90;

            if (_unloading)
            {
                return;
            }

            var memoryUsed = this.GetMemoryUsedPercent();

            if (memoryUsed > maxMemoryUsage)
            {
                _unloading = true;
                try
                {
                    Log.Information($"ServerConnectionService.Tick Unloading : memoryUsedPercent > {maxMemoryUsage} ({memoryUsed})");
                    var loadedProjects = ValdetorCache.GetLoadedProjects();
                    if (loadedProjects == null)
                    {
                        Log.Information("loadedprojects == null");
                        return;
                    }

                    var didUnload = false;

                    foreach (var project in loadedProjects)
                    {
                        // The memory-pressure path ignores LastTimeInUse, so an idle-time budget
                        // does not protect a project here.
                        var userHasProject = ServerConnectionService.GetAllSessions().Any(session => session.CurrentProjectId == project.ProjectId);
                        // A missing ApiConnectionService instance counts as no API session.
                        var apiHasProject = ApiConnectionService.Instance?.HasActiveSessionForProject(project.ProjectId) ?? false;
                        if (userHasProject == false && apiHasProject == false)
                        {
                            ValdetorCache.UnloadProject(project.ProjectId);
                            Log.Information($"Unloaded {project.ProjectId}");
                            didUnload = true;
                        }
                    }

                    // The collection is forced only after an unload, so the memory freed from the
                    // cache can be reclaimed.
                    if (didUnload)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
                catch (Exception err)
                {
                    Log.Error(err, "Error cleaning up memory");
                }
                finally
                {
                    _unloading = false;
                    Log.Information("ServerConnectionService - Finished unloading");
                }

                // Usage bookkeeping is skipped on a tick that took the memory-pressure path.
                return;
            }

            try
            {
                // This branch does not check for null; an exception is caught and logged below.
                var loadedProjects = ValdetorCache.GetLoadedProjects();

                if (DateTime.Now - _lastUpdate > logUsageEvery)
                {
                    Log.Information($"ServerConnectionService.Tick Memory Usage = {memoryUsed}, Loaded tenant count: {loadedProjects.Count}");
                    _lastUpdate = DateTime.Now;
                }

                if (loadedProjects.Count > 0)
                {
                    foreach (var project in loadedProjects)
                    {
                        // Check for UI sessions
                        var uiSessions = this.ServerConnectionService.GetSessions(session => session.CurrentProjectId == project.ProjectId);

                        // Check for active API sessions (filters out expired ones)
                        var apiSessions = ApiConnectionService.Instance?.GetProjectSessions(project.ProjectId)
                            ?? Enumerable.Empty<ApiSession>();

                        // Collect display names
                        var displayNames = new System.Collections.Generic.List<string>();
                        // Duplicate display names count once and empty names are dropped, while
                        // API keys get a prefix; two UI sessions named "A" plus key "k" give "A,
                        // API: k".
                        foreach (var uiSession in uiSessions.DistinctBy(s => s.UserDisplayName))
                        {
                            if (!string.IsNullOrEmpty(uiSession.UserDisplayName))
                            {
                                displayNames.Add(uiSession.UserDisplayName);
                            }
                        }
                        foreach (var apiSession in apiSessions.DistinctBy(s => s.ApiKeyName))
                        {
                            displayNames.Add($"API: {apiSession.ApiKeyName}");
                        }

                        // Each tick that finds a session resets LastTimeInUse, so the 30-minute
                        // window counts from the last tick with a session: seen at T, the project
                        // is unloaded on the first tick after T+30 minutes.
                        if (displayNames.Count > 0)
                        {
                            // Has active UI or API sessions - update LastTimeInUse
                            project.LastTimeInUse = DateTime.UtcNow;
                            project.LastUserDisplayName = string.Join(", ", displayNames);
                        }
                        else if ((DateTime.UtcNow - project.LastTimeInUse).TotalMinutes > ProjectNotUsedUnLoadTimeInMinutes)
                        {
                            // No active sessions and timeout exceeded - unload
                            Log.Information($"{project.TenantName} - Unload Tenant (no active UI or API sessions)");
                            ValdetorCache.UnloadProject(project.ProjectId);
                            Log.Information($"Unloaded {project.TenantName}");
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Log.Error(err, $"ServerConnectionService - Error logging tenant usage");
            }
        }

        private double GetMemoryUsedPercent()
        {
            var memoryInfo = GC.GetGCMemoryInfo();

            var memoryLoadBytes = memoryInfo.MemoryLoadBytes;
            var totalAvailable = memoryInfo.TotalAvailableMemoryBytes;

            // Memory load divided by total available bytes; 7.2 GB of 8 GB gives 0.9, which does
            // not exceed the threshold.
            var memoryUsedPercent = memoryLoadBytes / (double)totalAvailable;

            return memoryUsedPercent;
        }
    }
}
