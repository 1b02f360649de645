/*
 * Measures how long components take to render, with help from a browser script, and reports slow
 * renders. StartTracking gives a component a fresh GUID id, stores it with the name in
 * _activeTrackings and a DotNetObjectReference in _dotNetRefs, and asks the script to start
 * measuring. EndTracking passes the id and reference back to the script, which calls
 * HandlePerformanceResult with the duration. That callback finds the entry by id, removes both
 * dictionary entries and disposes the reference, then logs the duration locally or, above the
 * threshold, sends it on through LogSlowRender. EndTracking does nothing for a component without
 * an active tracking, so StartTracking must come first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using LicenseSpring;
using valdetor.Api.Dto.GlobalLog;
using valdetor.Engine.Licensing;
using valdetor.Studio.Types;
using valdetor.Api.Client;

namespace valdetor.Shared.Services
{
    /// <summary>
    /// Service for tracking Blazor component render performance using JavaScript Performance API.
    /// </summary>
    public class PerformanceTrackerService : IPerformanceTracker, IDisposable
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly ILogger<PerformanceTrackerService> _logger;
        private const double PERFORMANCE_THRESHOLD_MS = 5000; // Only report renders over 5 seconds

        // Track ongoing measurements
        private readonly Dictionary<ComponentBase, TrackingInfo> _activeTrackings = new();

        // Store DotNetObjectReferences to dispose later
        private readonly Dictionary<ComponentBase, DotNetObjectReference<PerformanceTrackerService>> _dotNetRefs = new();

        public PerformanceTrackerService(IJSRuntime jsRuntime, ILogger<PerformanceTrackerService> logger)
        {
            _jsRuntime = jsRuntime;
            _logger = logger;
        }

        /// <summary>
        /// Start tracking render performance for a component.
        /// </summary>
        public async Task StartTracking(ComponentBase component, string componentName)
        {
            // A null component is ignored and the script is not called.
            if (component == null)
                return;

            try
            {
                // Generate a unique ID for this tracking instance
                var componentId = Guid.NewGuid().ToString();

                // Store tracking info
                _activeTrackings[component] = new TrackingInfo
                {
                    ComponentId = componentId,
                    ComponentName = componentName,
                    StartTime = DateTime.UtcNow
                };

                // Create DotNetObjectReference for JSInterop callback
                var dotNetRef = DotNetObjectReference.Create(this);
                // Both dictionaries are keyed by the component instance, so a second StartTracking
                // for the same component replaces its id, and results reported for the older id
                // are then treated as unknown.
                _dotNetRefs[component] = dotNetRef;

                // Call JavaScript to start performance observation
                await _jsRuntime.InvokeVoidAsync("performanceTracker.startTracking", componentId, componentName);

                _logger.LogDebug("Started performance tracking for {ComponentName} ({ComponentId})",
                    componentName, componentId);
            }
            catch (Exception ex)
            {
                // Failures here, including a failed script call, are only logged, so callers never
                // see an exception.
                _logger.LogWarning(ex, "Failed to start performance tracking for {ComponentName}", componentName);
            }
        }

        /// <summary>
        /// End tracking; JavaScript reports the measured duration back.
        /// </summary>
        public async Task EndTracking(ComponentBase component)
        {
            if (component == null || !_activeTrackings.ContainsKey(component))
                return;

            try
            {
                var tracking = _activeTrackings[component];
                var dotNetRef = _dotNetRefs.ContainsKey(component) ? _dotNetRefs[component] : null;

                // Call JavaScript to collect results and potentially trigger callback
                await _jsRuntime.InvokeVoidAsync("performanceTracker.endTracking",
                    tracking.ComponentId, dotNetRef);

                // This call does not return the measured duration, which arrives only if the
                // script calls HandlePerformanceResult.
                _logger.LogDebug("Ended performance tracking for {ComponentName} ({ComponentId})",
                    tracking.ComponentName, tracking.ComponentId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to end performance tracking");
            }
        }

        /// <summary>
        /// Called from JavaScript when rendering completes and duration is measured.
        /// </summary>
        [JSInvokable]
        public async Task HandlePerformanceResult(string componentId, string componentName, double duration)
        {
            try
            {
                // Find tracking info by ID
                TrackingInfo? tracking = null;
                ComponentBase? component = null;
                // A linear scan over all active trackings, because entries are keyed by component
                // while the script only knows the id.
                foreach (var kvp in _activeTrackings)
                {
                    if (kvp.Value.ComponentId == componentId)
                    {
                        component = kvp.Key;
                        tracking = kvp.Value;
                        break;
                    }
                }

                // An id that was already handled, cleared by Dispose or replaced by a newer
                // StartTracking lands here.
                if (tracking == null)
                {
                    _logger.LogWarning("Received performance result for unknown component {ComponentId}", componentId);
                    return;
                }

                // Clean up tracking
                if (component != null)
                {
                    // Removing the entry before logging means a repeated report for the same id is
                    // treated as unknown.
                    _activeTrackings.Remove(component);

                    // Dispose DotNetObjectReference
                    if (_dotNetRefs.ContainsKey(component))
                    {
                        _dotNetRefs[component]?.Dispose();
                        _dotNetRefs.Remove(component);
                    }
                }

                // Only log if exceeds threshold
                if (duration > PERFORMANCE_THRESHOLD_MS)
                {
                    // The comparison is strictly greater, so exactly 5000 ms counts as normal, and
                    // the name logged is the one the script sends, not the stored one.
                    await LogSlowRender(componentName, duration, PERFORMANCE_THRESHOLD_MS, tracking);
                }
                else
                {
                    _logger.LogInformation("Component {ComponentName} rendered in {Duration:F0}ms (under {Threshold:F0}ms threshold)",
                        componentName, duration, PERFORMANCE_THRESHOLD_MS);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling performance result");
            }
        }

        /// <summary>
        /// Sends one slow-render record to the global log, or only logs locally when telemetry is
        /// off or the app is offline. For a 7250 ms render the text gives a render time of 7250ms,
        /// a threshold of 5000ms and an excess of 2250ms.
        /// </summary>
        private async Task LogSlowRender(string componentName, double duration, double threshold, TrackingInfo tracking)
        {
            // Respect telemetry settings
            if (!CyraNexStaticInfo.IsTelemetryEnabled || CyraNexStaticInfo.IsOfflineMode)
            {
                _logger.LogWarning("Slow render detected but not sent (telemetry disabled): {ComponentName} took {Duration:F0}ms",
                    componentName, duration);
                return;
            }

            try
            {
                // The license only supplies the owner email, and a missing license or owner leaves
                // it null.
                ILicense license = LicenseHelper.GetCurrentLicense();

                // Build comprehensive error details
                var largeText = new StringBuilder();
                largeText.AppendLine($"Component: {componentName}");
                largeText.AppendLine($"Render Time: {duration:F0}ms");
                largeText.AppendLine($"Threshold: {threshold:F0}ms");
                largeText.AppendLine($"Exceeded By: {duration - threshold:F0}ms");

                // Add any additional tracking data
                if (tracking.AdditionalData != null)
                {
                    // Extra context is appended only when the tracking entry has AdditionalData
                    // set.
                    largeText.AppendLine();
                    largeText.AppendLine("Additional Context:");
                    foreach (var kvp in tracking.AdditionalData)
                    {
                        largeText.AppendLine($"  {kvp.Key}: {kvp.Value}");
                    }
                }

                // Log to GlobalLog
                var result = await GloblaLogClient.SendLog(new GlobalLogRequest
                {
                    action = "SlowComponentRender",
                    short_text = $"{componentName}: {duration:F0}ms (threshold: {threshold:F0}ms)",
                    large_text = largeText.ToString(),

                    // Context
                    session_id = null,
                    tenant_name = null,
                    user_email = null,
                    user_name = null,
                    product_name = CyraNexStaticInfo.GetProductName(),
                    product_version = CyraNexStaticInfo.ProductVersion,
                    license_email = license?.Owner()?.Email,
                    source_url = null,
                    is_visible_error = false,

                    // Additional parameters
                    AdditionalParameters = new Dictionary<string, string>
                    {
                        { "Component", componentName },
                        { "RenderTime", duration.ToString("F0") },
                        { "Threshold", threshold.ToString("F0") }
                    }
                });

                // The boolean from SendLog only picks which local warning is written, and neither
                // outcome is retried.
                if (result)
                {
                    _logger.LogWarning("Slow render logged to GlobalLog: {ComponentName} took {Duration:F0}ms",
                        componentName, duration);
                }
                else
                {
                    _logger.LogWarning("Failed to send slow render to GlobalLog: {ComponentName} took {Duration:F0}ms",
                        componentName, duration);
                }
            }
            catch (Exception ex)
            {
                // Errors from the license lookup or from sending are logged and not rethrown, so a
                // failed report never fails the result callback.
                _logger.LogError(ex, "Error logging slow render to GlobalLog");
            }
        }

        /// <summary>
        /// Disposes every stored reference and clears both dictionaries, so results that arrive
        /// afterwards find no entry and take the unknown-component path.
        /// </summary>
        public void Dispose()
        {
            // Dispose all DotNetObjectReferences
            foreach (var dotNetRef in _dotNetRefs.Values)
            {
                dotNetRef?.Dispose();
            }
            _dotNetRefs.Clear();
            _activeTrackings.Clear();
        }

        /// <summary>
        /// Holds one in-flight measurement: the id sent to the script, the name used in local logs,
        /// the UTC start time, and optional extra context for slow-render reports.
        /// </summary>
        private class TrackingInfo
        {
            public string ComponentId { get; set; } = string.Empty;
            public string ComponentName { get; set; } = string.Empty;
            public DateTime StartTime { get; set; }
            public Dictionary<string, object>? AdditionalData { get; set; }
        }
    }
}
