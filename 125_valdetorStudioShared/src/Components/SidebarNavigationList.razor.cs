/*
 * Renders a generic list of sidebar items with single selection, keyed by the caller-supplied
 * KeySelector. Clicks and SelectItem both replace the selection dictionary with one entry and then
 * raise OnSelectionChanged. IsSelected and SelectedItem read that dictionary back. OnInitialized
 * guarantees a ContainerId, which InitReorderService later passes to the drag-reorder service.
 * Refresh renders twice while toggling the ForceRefresh flag.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Components
{
    public partial class SidebarNavigationList<TItem> : ComponentBase
    {
        #region Parameters

        [Parameter]
        public List<TItem> Items { get; set; }

        [Parameter]
        public RenderFragment<TItem> ChildContent { get; set; }

        [Parameter]
        public EventCallback<TItem> OnSelectionChanged { get; set; }

        [Parameter]
        public Func<TItem, string> KeySelector { get; set; }

        [Parameter]
        public string ItemWrapperCssClass { get; set; }

        [Parameter]
        public bool IsLoading { get; set; }

        [Parameter]
        public string ContainerId { get; set; }

        #endregion Parameters

        #region Dependency Injection
        [Inject] public required DragReorderService ReorderService { get; set; }
        [Inject] public MessageService? MessageService { get; set; }
        [Inject] public required ILogger<SidebarNavigationList<TItem>> Logger { get; set; }
        #endregion Dependency Injection
        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }


        #region State

        /// <summary>
        /// Holds at most one entry, because every selection path clears it before adding.
        /// </summary>
        private Dictionary<string, TItem> _selected = new();

        private bool ForceRefresh { get; set; } = false;

        #endregion State

        #region Lifecycle

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            // A caller-supplied id is kept; otherwise a fresh GUID string gives each instance its
            // own container id for the reorder service.
            if (string.IsNullOrEmpty(ContainerId))
            {
                ContainerId = $"{Guid.NewGuid()}";
            }
        }

        /// <summary>
        /// Relies on OnInitialized having filled ContainerId. Failures from the reorder service are
        /// logged, not rethrown.
        /// </summary>
        public async Task InitReorderService()
        {
            try
            {
                if (!string.IsNullOrEmpty(ContainerId))
                {
                    await ReorderService.Create(ContainerId);
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, "Error Initializing SidebarNavigationList reorder");
            }
        }

        #endregion Lifecycle

        #region Event Handlers

        private async Task OnItemClicked(TItem item, MouseEventArgs e)
        {
            _selected.Clear();
            // KeySelector must be set. Because of the Clear above, Add never meets a duplicate
            // key.
            string key = KeySelector(item);
            _selected.Add(key, item);

            await OnSelectionChanged.InvokeAsync(item);
        }

        #endregion Event Handlers

        #region Public API

        public async Task SelectItem(TItem item)
        {
            try
            {
                // A null item leaves the current selection untouched and raises no callback.
                if (item is null)
                    return;

                // Update internal selection state
                _selected.Clear();
                _selected.Add(KeySelector(item), item);

                // Allow component to settle
                await Task.Delay(1);

                // UI-safe invoke of selection callback
                await InvokeAsync(() => { _ = OnSelectionChanged.InvokeAsync(item); });
            }
            catch (Exception ex)
            {
                // Exceptions, including those from KeySelector, are logged as warnings. The
                // callback's own task is discarded inside InvokeAsync, so SelectItem does not wait
                // for the handler.
                Logger?.LogWarning(ex, "Error selecting item");
            }
        }

        public bool IsSelected(TItem item)
        {
            return _selected.ContainsKey(KeySelector(item));
        }

        /// <summary>
        /// Returns default(TItem) when nothing is selected.
        /// </summary>
        public TItem SelectedItem => _selected.Values.FirstOrDefault();

        #endregion Public API

        #region Helpers

        private string GetId(TItem item)
        {
            string id = KeySelector(item);
            // For example, a key of "42" yields "notebook-thumbnail-42".
            return $"notebook-thumbnail-{id}";
        }

        private string GetRawId(TItem item)
        {
            // A null key becomes an empty string.
            return KeySelector(item) ?? "";
        }

        public async Task Refresh()
        {
            // Requests two renders in sequence, the first with ForceRefresh true and the second
            // with it back to false, so the flag ends up false.
            ForceRefresh = true;
            await InvokeAsync(StateHasChanged);
            ForceRefresh = false;
            await InvokeAsync(StateHasChanged);
        }

        #endregion Helpers
    }
}
