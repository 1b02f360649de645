/*
 * Loads the component's JavaScript module lazily from the app's base URI and reads a textarea's
 * caret index through it. The first GetCaretPosition call starts the import, and later calls reuse
 * the same task. DisposeAsync releases the module only if it was loaded.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.Blazor.SimpleComponents.Inputs.Mention;

public class ValdetorInputMentionInterop : IAsyncDisposable
{
    private readonly Lazy<Task<IJSObjectReference>> moduleTask;
    public IJSRuntime JsRuntime { get; }

    public ValdetorInputMentionInterop(IJSRuntime jsRuntime, NavigationManager navigationManager)
    {
        JsRuntime = jsRuntime;
        moduleTask = new Lazy<Task<IJSObjectReference>>(() =>
            jsRuntime.InvokeAsync<IJSObjectReference>("import", 
                $"{navigationManager.BaseUri}_content/valdetor/Blazor.SimpleComponents/js/valdetorinputmention.js").AsTask());
    }

    public async ValueTask<int?> GetCaretPosition(string elementId)
    {
        var module = await moduleTask.Value;
        // The module is imported even when elementId is blank; blank ids then return null without
        // a module call.
        if (!string.IsNullOrWhiteSpace(elementId))
        {
            return await module.InvokeAsync<int?>("getCaretIndex", elementId);
        }

        return null;
    }

    public async ValueTask DisposeAsync()
    {
        if (moduleTask.IsValueCreated)
        {
            var module = await moduleTask.Value;
            await module.DisposeAsync();
        }
    }
}
