using Microsoft.JSInterop;

namespace valdetor.Super.ProcessMap;

/// <summary>
/// JS interop for panzoom: https://www.npmjs.com/package/panzoom
/// </summary>
public class PanZoomJsInterop : IAsyncDisposable
{
    /// <summary>
    /// The cached task can complete with null when the load gives up, so every caller checks the
    /// module for null before using it.
    /// </summary>
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    /// <summary>
    /// JS interop for panzoom: https://www.npmjs.com/package/panzoom
    /// </summary>
    public PanZoomJsInterop(IJSRuntime jsRuntime)
    {
        // Lazy keeps the first task, so a load that ended in null or an exception is reused as is
        // by every later call and never retried.
        moduleTask = new(() => LoadModuleWithRetry(jsRuntime, "./_content/valdetor/Super.ProcessMap/js/superpanzoom.js", 3));
    }

    /// <summary>
    /// With maxRetries 3 the attempts wait 0, 200 and 400 ms (100 * 2^retry). The catch filters
    /// stop matching on the last attempt, so its exception reaches the caller. Null comes back only
    /// when maxRetries is 0 or less.
    /// </summary>
    private async Task<IJSObjectReference?> LoadModuleWithRetry(IJSRuntime jsRuntime, string modulePath, int maxRetries = 3)
    {
        int retry = 0;
        while (retry < maxRetries)
        {
            try
            {
                if (retry > 0)
                {
                    // Exponential backoff delay
                    await Task.Delay(TimeSpan.FromMilliseconds(100 * Math.Pow(2, retry)));
                }

                // "import" loads the ES module from the package's static web assets.
                return await jsRuntime.InvokeAsync<IJSObjectReference>("import", modulePath);
            }
            catch (JSException) when (retry < maxRetries - 1)
            {
                // Module not ready yet, retry
            }
            catch (TaskCanceledException) when (retry < maxRetries - 1)
            {
                // Timeout, retry
            }

            retry++;
        }

        // All retries exhausted
        return null;
    }


    /// <summary>
    /// Zooms the process map in. The parent element must have the panzoom-parent class 
    /// and the element to zoom in must have the panzoom-element class.
    /// </summary>
    public async ValueTask ZoomIn(string elementID)
    {
        if (string.IsNullOrEmpty(elementID))
        {
            // Both null and empty ids are rejected with ArgumentNullException.
            throw new ArgumentNullException(nameof(elementID), "A valid elementId is required to increase zoom.");
        }

        try
        {
            // The first call of any method starts the import, and later calls await the same task.
            // Only JSException is swallowed here, so a TaskCanceledException from the last load
            // attempt passes through.
            var module = await moduleTask.Value;
            if (module != null)
            {
                await module.InvokeVoidAsync("panZoomIn", elementID);
            }
        }
        catch (JSException)
        {
            // JS module not loaded - zoom not available
        }
    }

    /// <summary>
    /// Zooms the process map out. The parent element must have the panzoom-parent class 
    /// and the element to zoom in must have the panzoom-element class.
    /// </summary>
    public async ValueTask ZoomOut(string elementID)
    {
        if (!string.IsNullOrEmpty(elementID))
        {
            try
            {
                var module = await moduleTask.Value;
                if (module != null)
                {
                    await module.InvokeVoidAsync("panZoomOut", elementID);
                }
            }
            catch (JSException)
            {
                // JS module not loaded - zoom not available
            }
        }
        else
        {
            throw new ArgumentNullException(nameof(elementID), "A valid elementId is required to increase zoom.");
        }
    }

    /// <summary>
    /// Resets the zoom level in the process map. The parent element must have the panzoom-parent class 
    /// and the element to zoom in must have the panzoom-element class.
    /// </summary>
    public async ValueTask ZoomReset(string elementID)
    {
        if (string.IsNullOrEmpty(elementID))
        {
            throw new ArgumentNullException(nameof(elementID), "A valid elementId is required to reset zoom.");
        }

        try
        {
            var module = await moduleTask.Value;
            if (module != null)
            {
                await module.InvokeVoidAsync("panZoomReset", elementID);
            }
        }
        catch (JSException)
        {
            // JS module not loaded - zoom not available
        }
    }

    /// <summary>
    /// Removes containment for the zoom/pan display.
    /// </summary>
    public async ValueTask ZoomUnContain(string elementID)
    {
        if (string.IsNullOrEmpty(elementID))
        {
            throw new ArgumentNullException(nameof(elementID), "A valid elementId is required to reset zoom.");
        }

        try
        {
            var module = await moduleTask.Value;
            if (module != null)
            {
                await module.InvokeVoidAsync("panZoomUnContain", elementID);
            }
        }
        catch (JSException)
        {
            // JS module not loaded - zoom not available
        }
    }

    /// <summary>
    /// Initializes panZoom on the element. Returns true if successful, false if JS module not available.
    /// </summary>
    public async ValueTask<bool> InitializePanZoom(string elementID)
    {
        if (string.IsNullOrEmpty(elementID))
        {
            throw new ArgumentNullException(nameof(elementID), "A valid elementId is required to initialize pan zoom.");
        }

        try
        {
            var module = await moduleTask.Value;
            if (module == null)
            {
                // A null module means the map stays without pan and zoom, and the caller sees
                // false instead of an exception.
                return false;
            }
            await module.InvokeVoidAsync("initializePanZoom", elementID);
            return true;
        }
        catch (JSException)
        {
            // JS module not loaded - zoom/pan will not work
            return false;
        }
        catch (TaskCanceledException)
        {
            // Module loading timed out
            return false;
        }
    }

    /// <summary>
    /// Disposes panZoom from the element. The reference to the element is not removed from the JS dictionary.
    /// </summary>
    public async ValueTask DisposePanZoom(string elementID)
    {
        if (string.IsNullOrEmpty(elementID))
        {
            throw new ArgumentNullException(nameof(elementID), "A valid elementId is required to dispose panZoom.");
        }

        try
        {
            var module = await moduleTask.Value;
            if (module != null)
            {
                await module.InvokeVoidAsync("disposePanZoom", elementID);
            }
        }
        catch (JSException)
        {
            // JS module not loaded - nothing to dispose
        }
    }

    /// <summary>
    /// Disposes the loaded JS module reference, if it was loaded.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            // Checking IsValueCreated keeps disposal from starting an import that never ran.
            if (moduleTask.IsValueCreated)
            {
                // A load that faulted rethrows here. JSException is swallowed, but other exception
                // types pass through.
                var module = await moduleTask.Value;
                if (module != null)
                {
                    await module.DisposeAsync();
                }
            }
        }
        catch (JSException)
        {
            // JS module not loaded - nothing to dispose
        }
    }
}
