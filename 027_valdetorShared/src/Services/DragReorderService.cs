/*
 * Turns a page element into a drag-and-drop sortable list through a browser script and relays each
 * move to the session bus. Create hands the script a reference to this service, so the script can
 * later call OnSortableListUpdated, which publishes the move as a SortableJSEvent for subscribers.
 */
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using Microsoft.Extensions.Logging;
using valdetor.Shared.Services.Sortable;

namespace valdetor.Shared.Services
{
    public class DragReorderService
    {
        private readonly IJSRuntime JSRuntime;
        public readonly ISessionBus SessionBus;
        private readonly ILogger Logger;

        public DragReorderService(IJSRuntime jSRuntime, ISessionBus sessionBus, ILogger<DragReorderService> logger)
        {
            JSRuntime = jSRuntime;
            SessionBus = sessionBus;
            Logger = logger;
        }

        /// <summary>
        /// Makes the element with the given id sortable by drag and drop.
        /// </summary>
        /// <param name="elementId"></param>
        public async ValueTask<object> Create(string elementId)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(elementId))
                {
                    var options = new SortableOptions();
                    await Task.Delay(50);
                    await JSRuntime.InvokeVoidAsync("createSortableElement", DotNetObjectReference.Create(this),
                        elementId, options);
                    return null;
                }

                // A blank id is thrown and caught just below, so it ends as a logged warning like
                // any script failure, and Create returns null in every case.
                throw new ArgumentNullException("ElementId cannot be null or empty, Element Id: " + elementId + ".");
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Cannot initialize drag & drop.");
                return null;
            }
        }

        /// <summary>
        /// Called from JavaScript when an item of the sortable list has been moved.
        /// </summary>
        /// <param name="data"></param>
        [JSInvokable]
        public void OnSortableListUpdated(SortableJSEvent data)
        {
            // A drop at the index it started from is not published, and neither is a null event.
            if (data != null && data.NewIndex != data.OldIndex)
            {
                SessionBus.Publish<SortableJSEvent>(data);
            }
        }
    }
}
