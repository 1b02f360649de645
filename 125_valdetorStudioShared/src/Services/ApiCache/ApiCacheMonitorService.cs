/*
 * Logs the unified project cache's size and the process's managed memory use once a minute from a
 * timer. The constructor starts the timer with no initial delay, so the first check runs at once
 * on a thread-pool thread. Each tick runs the cache count check and then the memory check, and any
 * exception from either is logged so it never leaves the timer callback. Dispose stops the timer.
 */
using System;
using System.Threading;

namespace valdetor.Studio.Shared.Services.ApiCache
{
    /// <summary>
    /// Background service that monitors project cache status.
    /// This service primarily provides monitoring/logging capabilities.
    /// </summary>
    public class ApiCacheMonitorService : IDisposable
    {
        private const int CheckIntervalMilliseconds = 60000; // 60 seconds

        private Timer? _timer;
        private bool _disposed;

        public ApiCacheMonitorService()
        {
            valdetor.SuperLogging.Log.Information("CacheMonitorService: Starting (unified cache mode)");
            // A due time of 0 fires the first tick immediately; later ticks follow every 60000 ms.
            _timer = new Timer(Tick, null, 0, CheckIntervalMilliseconds);
        }

        private void Tick(object? state)
        {
            try
            {
                CheckCacheStatus();
                CheckMemoryPressure();
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "CacheMonitorService: Error in Tick");
            }
        }

        /// <summary>
        /// Monitor cache status - the unified ValdetorCache handles all loading on-demand.
        /// </summary>
        private void CheckCacheStatus()
        {
            // No proactive loading needed here.
            var loadedCount = valdetor.Studio.TenantCache.ValdetorCache.GetLoadedProjectCount();

            // Just log status in debug mode for monitoring
            if (loadedCount > 0)
            {
                // Logged only when at least one project is loaded, so an empty cache stays silent.
                valdetor.SuperLogging.Log.Debug($"CacheMonitorService: {loadedCount} projects in unified cache");
            }
        }

        /// <summary>
        /// Check system memory pressure and log if getting high.
        /// </summary>
        private void CheckMemoryPressure()
        {
            var gcMemory = GC.GetGCMemoryInfo();
            long totalMemory = gcMemory.TotalAvailableMemoryBytes;
            long usedMemory = GC.GetTotalMemory(false);
            // Managed heap bytes as a share of the memory the GC reports as available. For
            // example, 3 GB used of 4 GB gives 75.0, which logs nothing because both tests are
            // strict greater-than, while 3.2 GB gives 80.0 and logs at Information.
            double memoryPercent = ((double)usedMemory / totalMemory) * 100;

            if (memoryPercent > 90)
            {
                var loadedCount = valdetor.Studio.TenantCache.ValdetorCache.GetLoadedProjectCount();
                valdetor.SuperLogging.Log.Warning($"CacheMonitorService: HIGH MEMORY PRESSURE - {memoryPercent:F1}% used, {loadedCount} projects in cache. Consider manually unloading unused projects.");
            }
            else if (memoryPercent > 75)
            {
                valdetor.SuperLogging.Log.Information($"CacheMonitorService: Elevated memory usage - {memoryPercent:F1}% used");
            }
        }

        public void Dispose()
        {
            // The flag makes a second Dispose a no-op, so the timer is not disposed again and
            // "Disposed" is logged once.
            if (!_disposed)
            {
                _timer?.Dispose();
                _timer = null;
                _disposed = true;
                valdetor.SuperLogging.Log.Information("CacheMonitorService: Disposed");
            }
        }
    }
}
