using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using valdetor.DataDesigner.Blazor.Services;

namespace valdetor.DataDesigner.Blazor.Components.Shared;

/// <summary>
/// Registers document-level keyboard shortcuts via JS interop.
/// Delegates save (active tab) and save-all requests to the tab service.
/// Invisible component - just registers listeners and delegates.
/// </summary>
public class MddKeyboardShortcuts : ComponentBase, IAsyncDisposable
{
    [Inject]
    private MddTabService TabService { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    private DotNetObjectReference<MddKeyboardShortcuts>? _dotNetRef;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Registers only once, after the first render, because JS interop is not available before
        // then. Registering on later renders would register again.
        if (firstRender)
        {
            // The reference is kept so script can call OnSave and OnSaveAll, and so it can be
            // released on dispose.
            _dotNetRef = DotNetObjectReference.Create(this);
            await JSRuntime.InvokeVoidAsync("mddKeyboardShortcuts.register", _dotNetRef);
        }
    }

    [JSInvokable]
    public async Task OnSave()
    {
        await TabService.SaveActiveTabAsync();
    }

    [JSInvokable]
    public async Task OnSaveAll()
    {
        await TabService.SaveAllAsync();
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Script listeners are removed before the reference is disposed, so no late shortcut
            // call reaches a disposed object.
            await JSRuntime.InvokeVoidAsync("mddKeyboardShortcuts.dispose");
        }
        catch (JSDisconnectedException)
        {
            // Circuit already closed
        }
        // Still null if the component was never rendered.
        _dotNetRef?.Dispose();
    }
}
