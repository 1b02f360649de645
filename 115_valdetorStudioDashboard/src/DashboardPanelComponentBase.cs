/*
 * Base for Blazor dashboard panel components. It holds the panel, block and notebook parameters
 * and the injected services, tracks whether the linked DashboardBlock has executed, and works out
 * the panel's colours. SubscribeToDashboardBlockExecuteEvent hooks the block's executed and
 * cleared events, and those handlers, like a matching RefreshDashboardPanelEvent, lead to the
 * subclass's RefreshPanel. SetColors lays per-panel overrides from DashboardPanel.ExtraOptions
 * over theme defaults and builds the inline style and chart colours. Dispose detaches the block
 * handlers and ends the session bus subscriptions listed in Subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.BlockViews;
using valdetor.Shared.Services;
using valdetor.Blazor.Gridstack;
using valdetor.Engine.Blocks;
using valdetor.Shared;
using System.Collections.Generic;
using System;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Shared.Events;
using valdetor.AMCharts.Components;
using System.Threading.Tasks;

namespace valdetor.Studio.Dashboard
{
    public abstract partial class  DashboardPanelComponentBase : ComponentBase, IDisposable
    {

        /// <summary>
        /// The panel definition whose Id and ExtraOptions this class reads. ForceRefreshPanel
        /// compares its Id, and the colour setters may rewrite its ExtraOptions.
        /// </summary>
        [Parameter]
        public DashboardPanelBase DashboardPanel { get; set; }
        [Parameter]
        public Dictionary<string, Object> BlockSettings { get; set; }
        [Parameter]
        public Dictionary<string, Object> ExtraParameters { get; set; } = new Dictionary<string, Object>();

        [Parameter]
        public Guid? TenantId { get; set; } = null;
        [Parameter]
        public Guid? UserId { get; set; } = null;
        [Parameter]
        public string UserDisplayName { get; set; }
        [Parameter]
        public Guid ProjectId { get; set; }

        [Parameter]
        public DashboardBlock DashboardBlock { get; set; }

        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        [Parameter]
        public bool IsNotebookDashboard { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }
        [Inject]
        public required ISessionBus SessionBus { get; set; }
        [Inject]
        public required IJSRuntime JSRuntime { get; set; }
        [Inject]
        public required ValdetorDbService DbService { get; set; }
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorViewFactory ViewFactory { get; set; }

        /// <summary>
        /// Ids of session bus subscriptions. Dispose unsubscribes each one, and a null list is
        /// skipped.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

        /// <summary>
        /// Indicates it the dashbaord block is finished executing.
        /// </summary>
        public bool HasExecuted { get; internal set; }

        /// <summary>
        /// Can be called more than once, because each handler is removed before it is added, so the
        /// block never holds two copies. HasExecuted is copied first so that an execution finished
        /// before subscribing still shows. The refresh is queued through InvokeAsync and is not
        /// awaited.
        /// </summary>
        internal void SubscribeToDashboardBlockExecuteEvent()
        {
            if (DashboardBlock != null)
            {
                HasExecuted = DashboardBlock.HasExecuted;
                DashboardBlock.ExecutedEvent -= OnDashboardBlockExecuted;
                DashboardBlock.ExecutedEvent += OnDashboardBlockExecuted;
                DashboardBlock.ClearedEvent -= OnDashboardBlockCleared;
                DashboardBlock.ClearedEvent += OnDashboardBlockCleared;
                
                InvokeAsync(RefreshPanel);
            }
        }

        /// <summary>
        /// Records the block's new state, re-renders, then asks the subclass to reload.
        /// Task.Delay(1) makes the rest of the method run after a short asynchronous wait.
        /// </summary>
        private async Task DashboardBlock_ExecutedEvent(BaseBlock executedBlock)
        {
            HasExecuted = executedBlock.HasExecuted;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            await RefreshPanel();
        }

        /// <summary>
        /// A null block leaves the state untouched. Otherwise the panel is marked as not executed,
        /// which also makes NavigateToAnalysis refuse to navigate until the next execution.
        /// </summary>
        private async Task DashboardBlock_ClearExecutedEvent(BaseBlock executedBlock)
        {
            if (executedBlock != null)
            {
                HasExecuted = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                await RefreshPanel();
            }
        }

        /// <summary>
        /// Only the panel whose Id matches the event's panel refreshes, and a null panel on either
        /// side is ignored.
        /// </summary>
        public async Task ForceRefreshPanel(RefreshDashboardPanelEvent x)
        {
            if (DashboardPanel != null && x.Panel != null && DashboardPanel.Id == x.Panel.Id)
            {
                await RefreshPanel();
            }
        }

        public abstract void LoadComponentParameters();

        public abstract Task UpdatePanel();

        public abstract Task RefreshPanel();

        public valdetor.AMCharts.Components.Colors ThemeColors { get; private set; } = new valdetor.AMCharts.Components.Colors();

        public string PanelBackgroundColor { get; set; }
        public string PanelTextColor { get; set; }
        public string PanelTitleColor { get; set; }

        public string StyleText { get; set; }

        /// <summary>
        /// All three colours must be set before StyleText and ThemeColors are built from them. The
        /// chart colour list is copied into a new List rather than shared with the theme.
        /// </summary>
        internal void SetColors()
        {
            SetBackgroundColor();
            SetTextColor();
            SetTitleTextColor();

            StyleText = $"background-color:{PanelBackgroundColor}; color:{PanelTextColor}; isolation: isolate;";

            ThemeColors = new AMCharts.Components.Colors()
            {
                List = new List<string>(ApplicationTheme.GetChartColors()),
                BackgroundColor = PanelBackgroundColor,
                HeaderTextColor = PanelTitleColor,
                TextColor = PanelTextColor
            };
        }

        private void SetBackgroundColor()
        {
            PanelBackgroundColor = ApplicationTheme.GetHexColorFromName("background");

            if (DashboardPanel?.ExtraOptions != null)
            {
                // When the misspelled key "PanelBackgoundColor" is found, its value moves to
                // "PanelBackgroundColor" (an empty string if null) and the old key is removed, so
                // later calls take the else branch.
                if (DashboardPanel.ExtraOptions.TryGetValue("PanelBackgoundColor", out var panelBackgoundColor))
                {
                    PanelBackgroundColor = panelBackgoundColor?.ToString();
                    DashboardPanel.ExtraOptions.Remove("PanelBackgoundColor");
                    DashboardPanel.ExtraOptions["PanelBackgroundColor"] = PanelBackgroundColor ?? string.Empty;
                }
                else if (DashboardPanel.ExtraOptions.TryGetValue("PanelBackgroundColor", out var panelBackgroundColor_))
                {
                    PanelBackgroundColor = panelBackgroundColor_?.ToString();
                }
            }

            // A null, empty or whitespace override falls back to the theme's background colour.
            if (string.IsNullOrWhiteSpace(PanelBackgroundColor))
            {
                PanelBackgroundColor = ApplicationTheme.GetHexColorFromName("background");
            }
        }

        public bool DisableTitle { get; private set; }

        private void SetTextColor()
        {
            PanelTextColor = ApplicationTheme.GetHexColorFromName("bodytext");

            if (DashboardPanel?.ExtraOptions != null)
            {
                if (DashboardPanel.ExtraOptions.TryGetValue("PanelTextColor", out var panelTextColor))
                {
                    PanelTextColor = panelTextColor?.ToString();
                }


                // PanelDisableTitle
                if (DashboardPanel.ExtraOptions.TryGetValue("PanelDisableTitle", out var panelDisableTextColor))
                {
                    // DisableTitle is set here even though this method handles text colour. It
                    // changes only when the option holds a bool; any other value leaves the
                    // previous setting in place.
                    if (panelDisableTextColor is bool cast)
                    {
                        DisableTitle = cast;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(PanelTextColor))
            {
                PanelTextColor = ApplicationTheme.GetHexColorFromName("bodytext");
            }
        }

        private void SetTitleTextColor()
        {
            PanelTitleColor = ApplicationTheme.GetHexColorFromName("headertext");

            if (DashboardPanel?.ExtraOptions != null)
            {
                if (DashboardPanel.ExtraOptions.TryGetValue("PanelTitleColor", out var panelTitleColor))
                {
                    PanelTitleColor = panelTitleColor?.ToString();
                }
            }

            // As with the other colours, a blank override falls back to the theme's header text
            // colour.
            if (string.IsNullOrWhiteSpace(PanelTitleColor))
            {
                PanelTitleColor = ApplicationTheme.GetHexColorFromName("headertext");
            }
        }

        /// <summary>
        /// Each instance gets its own id from a new Guid: panel_UI_ followed by the Guid's
        /// 36-character text.
        /// </summary>
        public string PanelInstanceId { get; set; } = $"panel_UI_{Guid.NewGuid().ToString()}";

        public string DefaultCSS { get; set; } = "tw-shadow-sm tw-overflow-hidden tw-rounded-lg";

        public string Title { get; set; }

        public string NavigationUrl { get; set; }

        /// <summary>
        /// Does nothing without a notebook. With one, it opens that notebook's analysis page only
        /// once HasExecuted is true, and otherwise shows an error message.
        /// </summary>
        internal void NavigateToAnalysis()
        {
            if (Notebook != null)
            {
                if (HasExecuted)
                {
                    this.Navigator.NavigateTo($"analysis/{Notebook.NotebookId}");
                }
                else
                {
                    MessageService.ShowError("Cannot navigate until pending execution is completed.");
                }
            }
        }


        /// <summary>
        /// A flag used to indicate if the panel is currently refreshing data.
        /// The end user cannot trigger a subsequent refresh event if it is currently executing.
        /// </summary>
        public bool RefreshingPanel { get; internal set; } = false;

        #region Event Handling
        /// <summary>
        /// These wrappers are fixed methods, so the -= calls in
        /// SubscribeToDashboardBlockExecuteEvent and Dispose remove the same delegates that +=
        /// added.
        /// </summary>
        private async void OnRefreshChartsEvent(RefreshValdetorChartsEvents e) => await this.RefreshPanel();
        private async void OnRefreshDashboardPanelEvent(RefreshDashboardPanelEvent x) => await this.ForceRefreshPanel(x);
        private async void OnDashboardBlockExecuted(BaseBlock x) => await this.DashboardBlock_ExecutedEvent(x);
        private async void OnDashboardBlockCleared(BaseBlock x) => await this.DashboardBlock_ClearExecutedEvent(x);

        #endregion

        protected DashboardPanelComponentBase() : base()
        {
        }

        /// <summary>
        /// Removing the block handlers means the block no longer holds delegates that point at this
        /// component once it is disposed.
        /// </summary>
        public void Dispose()
        {
            Subscriptions?.ForEach(x => SessionBus?.Unsubscribe(x));
            if (DashboardBlock != null)
            {
                DashboardBlock.ExecutedEvent -= OnDashboardBlockExecuted;
                DashboardBlock.ClearedEvent -= OnDashboardBlockCleared;
            }
        }
    }
}
