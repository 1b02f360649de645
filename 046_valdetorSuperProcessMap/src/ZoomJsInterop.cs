/*
 * Lazily imports a JavaScript module and forwards zoomFit calls to it; disposal releases the
 * module only if it was loaded.
 */
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace valdetor.Super.ProcessMap;

public class ZoomJsInterop : IAsyncDisposable
{
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    public ZoomJsInterop(IJSRuntime jsRuntime)
    {
        // The import runs on the first ZoomFit call, and later calls reuse the same task.
        this.moduleTask = new (() => jsRuntime.InvokeAsync<IJSObjectReference>(
            "import", "./_content/valdetor/Super.ProcessMap/js/superzoom.js").AsTask());
    }

    public async ValueTask<double> ZoomFit(string elementID, int margin = 10)
    {
        var module = await this.moduleTask.Value;
        return await module.InvokeAsync<double>("zoomFit", elementID, margin);
    }

    public async ValueTask DisposeAsync()
    {
        // Avoids starting an import just to dispose of it.
        if (this.moduleTask.IsValueCreated)
        {
            var module = await this.moduleTask.Value;
            await module.DisposeAsync();
        }
    }
}
