/*
 * Blazor component code that keeps a name-keyed dictionary of saved column views for one dataset
 * and view type, shows them in a dropdown, and raises callbacks for selecting a view, creating one
 * or editing one. On first render it adds a "(Show All)" entry mapped to null, loads the matching
 * views from the database, reports the dictionary through ViewsChanged and selects the current
 * entry. Session bus events for added, edited and deleted views keep the dictionary in step and
 * move the selection. The bus subscriptions taken in OnInitialized are released in Dispose.
 */
using valdetor.Super.Components.Dropdown;
using valdetor.Types;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using Microsoft.Extensions.Logging;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.DatasetAttributeView.Components
{
    public partial class ColumnOptionsDropdownMenu : ComponentBase, IDisposable
    {
        [Parameter]
        public EventCallback OnNew { get; set; }
        [Parameter]
        public EventCallback OnEdit { get; set; }
        [Parameter]
        public EventCallback<TblDatasetAttributeView> OnColumnOptionSelected { get; set; }
        [Parameter]
        public Guid DatasetId { get; set; }
        [Parameter]
        public EDataViewType ViewType { get; set; }
        [Parameter]
        public string ButtonTextCss { get; set; }
        [Parameter]
        public string DropdownContainerCss { get; set; }
        [Parameter]
        public EventCallback<Dictionary<string, TblDatasetAttributeView>> ViewsChanged { get; set; }
        [Inject]
        public ValdetorDbService DbService { get; set; }
        [Inject]
        public ILogger<ColumnOptionsDropdownMenu> Logger { get; set; }
        [Inject]
        public MessageService MessageService { get; set; }
        [Inject]
        public ISessionBus SessionBus { get; set; }

        /// <summary>
        /// Ids returned by the session bus, one per event type. Guid.Empty is stored when
        /// SessionBus is null, and Dispose hands every entry back to Unsubscribe.
        /// </summary>
        private List<Guid> Subscriptions { get; set; }
        private SuperDropdownClick SuperDropdownClick { get; set; }
        private bool Toggled { get; set; } = false;
        /// <summary>
        /// Key of the current entry in Views. It can hold a name that is not in Views, because
        /// HandleOnColumnOptionSelected sets it before looking the name up.
        /// </summary>
        private string SelectedView { get; set; }
        /// <summary>
        /// Key of the entry that maps to null, so selecting it passes null to
        /// OnColumnOptionSelected.
        /// </summary>
        private const string SHOW_ALL_VIEW = "(Show All)";
        private const string DEFAULT_DROPDOWN_CONTAINER_CSS = "tw-absolute tw-mt-2 tw-bg-background tw-rounded-lg tw-shadow-lg tw-min-w-max tw-w-80 tw-z-50";
        /// <summary>
        /// Keyed by DataViewName, and filled with Dictionary.Add, which throws on a duplicate name,
        /// including a view actually named "(Show All)". In SetViews that exception reaches the
        /// catch in OnAfterRenderAsync.
        /// </summary>
        private Dictionary<string, TblDatasetAttributeView> Views { get; set; }
        /// <summary>
        /// Names the menu lists. Search results replace them, and they are reset to every key in
        /// Views when the menu opens.
        /// </summary>
        private IEnumerable<string> FilteredViews { get; set; }

        protected override void OnInitialized()
        {
            Views = new Dictionary<string, TblDatasetAttributeView>();
            // Not awaited. Views is never reassigned after this, so the parent receives the same
            // instance that later calls fill and change in place.
            ViewsChanged.InvokeAsync(Views);
            Subscriptions = new List<Guid>()
            {
                SessionBus?.Subscribe<DatasetViewAddedEvent>(async x => await HandleOnDatasetViewAdded(x)) ?? Guid.Empty,
                SessionBus?.Subscribe<DatasetViewEditedEvent>(async x => await HandleOnDatasetViewEdited(x)) ?? Guid.Empty,
                SessionBus?.Subscribe<DatasetViewDeletedEvent>(async x => await HandleOnDatasetViewDeleted(x)) ?? Guid.Empty
            };
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (!firstRender)//We only want to initialize the component on the initial render.
                    return;
                // Loads the views first, then yields for one millisecond before queuing a
                // re-render through the dispatcher.
                await SetViews();
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }
        }

        private async Task SetViews()
        {
            // Runs first so the null "(Show All)" entry exists before any stored view is added.
            SetDefaultView();
            var result = DbService?.Database.DatasetAttributeViews.GetByDatasetId(this.DatasetId);
            if (result != null)
            {
                foreach (var view in result)
                {
                    // ViewType is stored as an int, so the enum parameter is cast for the
                    // comparison. Views of other types for the same dataset are skipped.
                    if (view != null && view.ViewType == (int)ViewType)
                    {
                        Views?.Add(view.DataViewName, view);
                    }
                }
                // These steps run only when the query returns a result. On a null result no
                // selection callback is raised.
                await ViewsChanged.InvokeAsync(Views);
                SetFilteredViews();
                // SelectedView is still "(Show All)" here, so the parent receives null on load.
                await HandleOnColumnOptionSelected(SelectedView);
            }
        }


        private void SetFilteredViews()
        {
            if (Views != null)
            {
                FilteredViews = Views.Keys;
            }
        }

        private void SetDefaultView()
        {
            this.SelectedView = SHOW_ALL_VIEW;
            // Dictionary.Add throws if the key already exists, so this can run only once per Views
            // instance. It runs once, from SetViews on first render.
            Views?.Add(SelectedView, null);
            ViewsChanged.InvokeAsync(Views);
        }

        private void TriggerCloseMenu()
        {
            // Nothing happens until SuperDropdownClick has been assigned. Otherwise the toggled
            // flag is cleared before the dropdown is told a selection was made.
            if (SuperDropdownClick != null)
            {
                HandleOnMenuToggled(false);
                SuperDropdownClick.HandleSelect();
            }
        }

        private string GetColumnOptionLabelCss(string columnOptionName)
        {
            // The "(Show All)" label is styled grey and italic to set it apart from saved views.
            if (!string.IsNullOrEmpty(columnOptionName) && columnOptionName == SHOW_ALL_VIEW)
                return "tw-italic tw-text-gray-400";
            return "tw-text-secondary";
        }

        private string GetDropdownContainerCss()
        {
            // Caller CSS is appended to the defaults. Without it, tw-right-0 is added instead.
            if (!string.IsNullOrEmpty(DropdownContainerCss))
            {
                return $"{DEFAULT_DROPDOWN_CONTAINER_CSS} {DropdownContainerCss}";
            }
            return $"{DEFAULT_DROPDOWN_CONTAINER_CSS} tw-right-0";
        }


        private async Task HandleOnDatasetViewAdded(DatasetViewAddedEvent args)
        {
            try
            {
                if (args == null)
                    return;
                // Events for other view types are ignored. The view's type is checked again after
                // the database lookup by id.
                if (args.ViewType != (int)ViewType)
                    return;
                var view = DbService?.Database.DatasetAttributeViews.Get(args.DatasetViewId);
                if (view != null && view.ViewType == (int)ViewType)
                {
                    Views?.Add(view.DataViewName, view);
                    // Selecting the new view makes it the active one and closes the menu. Work
                    // goes through InvokeAsync so it runs on the component's dispatcher, whatever
                    // thread raised the bus event.
                    await InvokeAsync(async () =>
                    {
                        await HandleOnColumnOptionSelected(view.DataViewName);
                    });
                }
                // ViewsChanged is raised even if the lookup returned nothing.
                await InvokeAsync(async () =>
                {
                    await ViewsChanged.InvokeAsync(Views);
                });
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }
        }


        private async Task HandleOnDatasetViewEdited(DatasetViewEditedEvent args)
        {
            try
            {
                if (args == null)
                    return;
                if (args.ViewType != (int)ViewType)
                    return;
                // The view is removed under the name carried by the event, then re-added under its
                // stored name, so a rename works. For example, "Sales" renamed to "Revenue":
                // "Sales" is removed, then "Revenue" is added and selected. Remove does nothing
                // for an unknown name.
                Views?.Remove(args.DatasetViewName);
                var view = DbService?.Database.DatasetAttributeViews.Get(args.DatasetViewId);
                if (view != null && view.ViewType == (int)ViewType)
                {
                    Views?.Add(view.DataViewName, view);
                    await InvokeAsync(async () =>
                    {
                        await HandleOnColumnOptionSelected(view.DataViewName);
                    });
                }
                await InvokeAsync(async () =>
                {
                    await ViewsChanged.InvokeAsync(Views);
                });
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }
        }

        private async Task HandleOnDatasetViewDeleted(DatasetViewDeletedEvent args)
        {
            try
            {
                if (args == null)
                    return;
                if (args.ViewType != (int)ViewType)
                    return;
                if (Views != null)
                {
                    Views?.Remove(args.DatasetViewName);
                    await InvokeAsync(async () =>
                    {
                        await ViewsChanged.InvokeAsync(Views);
                    });
                    // Only a deleted view that was selected moves the selection back to "(Show
                    // All)", which passes null to the parent. Any other selection is left
                    // unchanged.
                    if (this.SelectedView == args.DatasetViewName)
                    {
                        await InvokeAsync(async () =>
                        {
                            await HandleOnColumnOptionSelected(SHOW_ALL_VIEW);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }
        }


        private void HandleOnMenuToggled(bool args)
        {
            Toggled = args;
            // Opening the menu resets the list to every key, so an earlier search does not carry
            // over.
            if (Toggled)
            {
                SetFilteredViews();
            }
        }

        private async Task HandleOnNewClicked()
        {
            TriggerCloseMenu();
            await OnNew.InvokeAsync();
        }

        private async Task HandleOnEditClicked()
        {
            TriggerCloseMenu();
            await OnEdit.InvokeAsync();
        }

        private async Task HandleOnColumnOptionSelected(string args)
        {
            try
            {
                // Null or empty names are ignored and leave SelectedView unchanged.
                if (string.IsNullOrEmpty(args))
                    return;
                this.SelectedView = args;
                // The menu closes and the callback fires only for a name in Views. For "(Show
                // All)" the value passed is null.
                if (Views != null && Views.TryGetValue(args, out var view))
                {
                    TriggerCloseMenu();
                    await OnColumnOptionSelected.InvokeAsync(view);
                }
            }
            catch (Exception ex)
            {
                Logger?.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
                MessageService?.ShowError(new ValdetorException("An unexpected error has occurred", ex));
            }
        }

        private async Task HandleOnSearch(IEnumerable<string> args)
        {
            // The dropdown's search supplies the filtered names, which replace the list until the
            // menu is opened again.
            FilteredViews = args;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            // Unsubscribe is skipped when SessionBus is null.
            Subscriptions?.ForEach(x =>
            {
                SessionBus?.Unsubscribe(x);
            });
        }
    }
}
