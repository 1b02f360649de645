using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace valdetor.Blazor.Gridstack.Grid;

/// <summary>
/// Every call below awaits the same imported module. Any exception is swallowed, so a lost page
/// connection never reaches callers.
/// </summary>
public class GridStackInterop : IAsyncDisposable
{
    public IJSRuntime JsRuntime { get; }

    public ElementReference GridContainer { get; }

    private readonly Lazy<Task<IJSObjectReference>> moduleTask;

    private ElementReference? renderedContainer;

    public GridStackInterop(IJSRuntime jsRuntime, NavigationManager navigator, string productVersion,
        ElementReference gridContainer)
    {
        JsRuntime = jsRuntime;
        GridContainer = gridContainer;
        // Lazy defers the import until the first call and shares one task, so the script loads
        // once per instance. The version query gives each product version its own URL.
        moduleTask = new Lazy<Task<IJSObjectReference>>(() =>
            jsRuntime.InvokeAsync<IJSObjectReference>("import",
                $"{navigator.BaseUri}_content/valdetor/Blazor.Gridstack/js/Grid/GridStackGrid.js?v={productVersion}").AsTask());
    }

    /// <summary>
    /// value names the module function to invoke with the container, options and .NET callback
    /// reference.
    /// </summary>
    internal async Task RenderGrid(string value, ElementReference gridContainer, GridOptions options,
        DotNetObjectReference<GridStackGrid> objectReference)
    {
        renderedContainer = gridContainer;
        try
        {
            IJSObjectReference jsObjectReference = await moduleTask.Value;

            await jsObjectReference.InvokeVoidAsync(value, gridContainer, options, objectReference);
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }

    internal async Task SetStaticMode(bool editMode, ElementReference gridContainer)
    {
        try
        {
            IJSObjectReference jsObjectReference = await moduleTask.Value;

            // The script takes a static flag, so edit mode is passed negated: editing on means
            // static off.
            await jsObjectReference.InvokeVoidAsync("setStaticMode", !editMode, gridContainer);
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }

    internal async Task MakeWidget(string id, ElementReference gridContainer)
    {
        try
        {
            IJSObjectReference jsObjectReference = await moduleTask.Value;

            await jsObjectReference.InvokeVoidAsync("makeWidget", id, gridContainer);
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }

    internal async Task RemoveWidget(string id, ElementReference gridContainer)
    {
        try
        {
            IJSObjectReference jsObjectReference = await moduleTask.Value;

            await jsObjectReference.InvokeVoidAsync("removeWidget", id, gridContainer);
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }

    internal async Task UpdateItem(string id, ElementReference gridContainer)
    {
        try
        {
            IJSObjectReference jsObjectReference = await moduleTask.Value;

            await jsObjectReference.InvokeVoidAsync("updateItem", id, gridContainer);
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }

    internal async Task UpdateGrid(IEnumerable<string> ids, ElementReference gridContainer)
    {
        try
        {
            IJSObjectReference jsObjectReference = await moduleTask.Value;

            await jsObjectReference.InvokeVoidAsync("updateGrid", ids, gridContainer);
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Skips disposal when no call ever loaded the module, rather than importing it only to
            // tear it down.
            if (moduleTask.IsValueCreated)
            {
                IJSObjectReference module = await moduleTask.Value;

                // The grid is disposed before the module, since this call still needs the module
                // reference.
                await module.InvokeVoidAsync("disposeGrid", renderedContainer ?? GridContainer);
                await module.DisposeAsync();
            }
        }
        catch (Exception)
        {
            // The javascript disconnects from the page so calls to JS are faulty
        }
    }
}
