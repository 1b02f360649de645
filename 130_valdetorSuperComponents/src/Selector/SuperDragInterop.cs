/*
 * Links a dropdown selector to a sortable.js module. The module is imported lazily from the
 * navigator's base URI, an element is made draggable with fixed options, and reorder events from
 * the script are passed on to SuperDropdownSelector.GetOrderedItems.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using valdetor.Shared.Services.Sortable;

namespace valdetor.Super.Components.Selector
{
    public class SuperDragInterop : IAsyncDisposable
    {
        /// <summary>
        /// Lazy defers the import until the first InitDraggable call and lets DisposeAsync check
        /// whether the import ever happened.
        /// </summary>
        private readonly Lazy<Task<IJSObjectReference>> moduleTask;
        public IJSRuntime JsRuntime { get; }
        public SuperDropdownSelector SuperDropdownSelector { get; }

        public SuperDragInterop(IJSRuntime jsRuntime, SuperDropdownSelector superDropdownSelector)
        {
            JsRuntime = jsRuntime;
            SuperDropdownSelector = superDropdownSelector;
            moduleTask = new (() => jsRuntime.InvokeAsync<IJSObjectReference>(
                "import", superDropdownSelector.Navigator.BaseUri + "_content/valdetor/Super.Components/js/sortable.js").AsTask());
        }

        public async ValueTask InitDraggable(string elementId)
        {
            // Options are passed through CleanSortableOptions.RemoveNulls before being sent to the
            // script.
            SortableDragOptions options = new()
            {
                Animation = 150,
                GhostClass = ".tw-bg-gray-200",
            };
            var cleanOptions = CleanSortableOptions.RemoveNulls(options);
            var module = await moduleTask.Value;
            // The script receives a reference to this instance so it can call
            // OnSortableListUpdated after a drag.
            await module.InvokeVoidAsync("createSortableElement", DotNetObjectReference.Create(this), elementId, cleanOptions);
        }

        [JSInvokable]
        public async Task OnSortableListUpdated(SortableJSEvent data)
        {
            await SuperDropdownSelector.GetOrderedItems(data);
        }

        public async ValueTask DisposeAsync()
        {
            // Checking IsValueCreated keeps disposal from starting an import only to dispose of
            // it.
            if (moduleTask.IsValueCreated)
            {
                var module = await moduleTask.Value;
                await module.DisposeAsync();
            }
        }
    }
}
