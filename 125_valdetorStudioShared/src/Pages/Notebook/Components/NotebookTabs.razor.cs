/*
 * Renders notebook view tabs as an ARIA tablist by building the render tree by hand, and keeps the
 * selected tab in CurrentTab, which it reports through OnTabChanged. With EnableDetails on, each
 * tab also gets pin icons and, when a notebook is bound, counts of filter and calculator blocks or
 * of dashboard panels. During initialization the component subscribes to five dashboard panel
 * events on the session bus. An event for the bound dashboard toggles RefreshDashboardCount across
 * two renders, so the panel count is removed and then drawn again. Dispose unsubscribes using the
 * ids kept in Subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Shared.Events;
using System.Linq;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    public class NotebookTabs : ComponentBase, IDisposable
    {
        /// <summary>
        /// Render order follows list order; when null, only the empty tablist wrapper is rendered.
        /// </summary>
        [Parameter]
        public List<TabItem> Tabs { get; set; }

        /// <summary>
        /// Read only in OnInitialized, so a later change to this parameter does not move the
        /// selection.
        /// </summary>
        [Parameter]
        public TabItem InitialTab { get; set; }

        /// <summary>
        /// Its NotebookType, cast against each tab's View, decides which tab shows the pinned icon;
        /// when null, no counts are shown.
        /// </summary>
        [Parameter]
        public ValdetorNotebook Notebook { get; set; }

        /// <summary>
        /// Its DashboardId filters incoming bus events, and its DashboardPanels supply the panel
        /// count.
        /// </summary>
        [Parameter]
        public ValdetorDashboard Dashboard { get; set; }

        [Parameter]
        public EventCallback<TabItem> OnTabChanged { get; set; }

        /// <summary>
        /// Raised with the tab whose pin icon was clicked; that icon exists only on the selected
        /// tab when it is not already the notebook's type.
        /// </summary>
        [Parameter]
        public EventCallback<TabItem> OnPin { get; set; }

        [Parameter]
        public bool EnableDetails { get; set; } = false;

        /// <summary>
        /// When no bus is injected, no subscriptions are made and Dispose does nothing.
        /// </summary>
        [Inject] public ISessionBus SessionBus { get; set; }

        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Changed only by OnInitialized and SetActiveTab; tabs are matched to it by TabId, not by
        /// reference.
        /// </summary>
        public TabItem CurrentTab { get; private set; }

        protected override void OnInitialized()
        {
            // InitialTab takes precedence; with an empty Tabs list FirstOrDefault yields null and
            // no tab is highlighted.
            if (InitialTab != null)
                CurrentTab = InitialTab;
            else if (Tabs != null)
                CurrentTab = Tabs.FirstOrDefault();

            // Each Subscribe returns a Guid that is kept so Dispose can remove exactly these
            // handlers.
            if (SessionBus != null)
                Subscriptions = new List<Guid>
                {
                    SessionBus.Subscribe<AddDashboardPanelEvent>(async (AddDashboardPanelEvent x) => {
                        // The null-conditional turns a null event into a null id, which Update
                        // ignores.
                        await Update(x?.DashboardId);
                    }),
                    SessionBus.Subscribe<UpdateDashboardPanelEvent>(async (UpdateDashboardPanelEvent x) => {
                        await Update(x?.DashboardId);
                    }),
                    SessionBus.Subscribe<RemoveDashboardPanelEvent>(async (RemoveDashboardPanelEvent x) => {
                        await Update(x?.DashboardId);
                    }),
                    SessionBus.Subscribe<AddCustomDashboardPanelEvent>(async (AddCustomDashboardPanelEvent x) => {
                        await Update(x?.DashboardId);
                    }),
                    SessionBus.Subscribe<RemovedDashboardPanelEvent>(async (RemovedDashboardPanelEvent x) => {
                        await Update(x?.DashboardId);
                    })
                };
        }
        /// <summary>
        /// Stays null when SessionBus is null, which Dispose tolerates through the
        /// null-conditional.
        /// </summary>
        public List<Guid> Subscriptions { get; set; }

		/// <summary>
		/// While true, BuildRenderTree leaves out the dashboard panel count block.
		/// </summary>
		public bool RefreshDashboardCount { get; private set; } = false;

		/// <summary>
		/// Acts only for the bound dashboard: a null id, or an id for another dashboard, leaves the
		/// view untouched.
		/// </summary>
		private async Task Update(Guid? dashboardId)
        {
            // Example: Dashboard.DashboardId is A; an event for A redraws, an event for B or with
            // no id does nothing.
            if (dashboardId != null && Dashboard?.DashboardId == dashboardId)
            {
                // The first render drops the count element, and the second rebuilds it from the
                // current panels, so the new count is shown.
                RefreshDashboardCount = true;
                // The one-millisecond delay yields between renders so the flag change is seen by
                // each render.
                await Task.Delay(1);
                // InvokeAsync runs StateHasChanged on the renderer's dispatcher, which matters
                // because bus handlers are not called from the component's own event pipeline.
                await InvokeAsync(StateHasChanged);
                RefreshDashboardCount = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The returned classes are appended to TabClass; the active set applies only when
        /// CurrentTab has the same TabId.
        /// </summary>
        private string GetActiveClass(TabItem tab)
        {
            var active = "tw-bg-secondary tw-text-headertext-inactive";
            var inactive = "tw-bg-containerwrapper-alternate tw-shadow-inner hover:tw-bg-containerwrapper tw-text-headertext-inactive";
            return CurrentTab != null && CurrentTab.TabId == tab.TabId ? active : inactive;
        }

        /// <summary>
        /// CurrentTab is set before the callback, so the parent already sees the new selection;
        /// selecting the same tab again still raises OnTabChanged.
        /// </summary>
        public async Task SetActiveTab(TabItem tab)
        {
            CurrentTab = tab;

            await OnTabChanged.InvokeAsync(CurrentTab);
        }

		/// <summary>
		/// Returns 0 when there is no dashboard or its panel collection is null; otherwise it
		/// counts the panels at render time.
		/// </summary>
		private int GetDashboardCount()
		{

			if (this.Dashboard?.DashboardPanels == null)
				return 0;

			return this.Dashboard.DashboardPanels.Count();
		}

		/// <summary>
		/// Removes each subscription id from the bus, so the bus no longer holds handlers for this
		/// component.
		/// </summary>
		public void Dispose()
        {
            if (SessionBus != null)
                Subscriptions?.ForEach((x) => SessionBus.Unsubscribe(x));
        }

        /// <summary>
        /// Lets a parent force the same remove-and-redraw of the panel count; with no Dashboard the
        /// id is null and nothing happens.
        /// </summary>
        public async Task Refresh()
        {
            await Update(Dashboard?.DashboardId);
        }

        /// <summary>
        /// The trailing space is needed because GetActiveClass output is concatenated directly
        /// after this string.
        /// </summary>
        private const string TabClass = "tw-px-4 tw-py-2 tw-rounded-t-lg tw-flex-1 tw-flex tw-items-center tw-justify-center tw-cursor-pointer focus:tw-outline-none focus:tw-ring-2 focus:tw-ring-primary focus:tw-ring-inset ";

        /// <summary>
        /// Raw path markup inserted into an svg element to mark the tab that matches the notebook's
        /// type.
        /// </summary>
        private const string PinnedIconPath = "<path d=\"M8 17h2v5l-2 2v-7zm2-11.5c0-2.319 1.219-4.35 3.047-5.5h-9.047c.068 1.911 2.429 2.097 2.429 5 0 3.771-3.429 3.291-3.429 10h12c0-1.358-.145-2.412-.369-3.276-2.678-.803-4.631-3.284-4.631-6.224zm6.5-4.5c-2.486 0-4.5 2.015-4.5 4.5s2.014 4.5 4.5 4.5c2.484 0 4.5-2.015 4.5-4.5s-2.016-4.5-4.5-4.5zm-.469 6.484l-1.688-1.637.695-.697.992.94 2.115-2.169.697.696-2.811 2.867z\"></path>";

        /// <summary>
        /// Raw path markup for the clickable pin icon shown on the selected tab.
        /// </summary>
        private const string PinIconPath = "<path d=\"M11 17h2v5l-2 2v-7zm7-2h-12c0-3.128.091-4.744 1.874-7.276.551-.783.915-1.3.915-2.373 0-2.372-1.789-1.695-1.789-5.351h10c0 3.616-1.789 3.005-1.789 5.35 0 1.073.364 1.59.915 2.374 1.785 2.535 1.874 4.154 1.874 7.276zm-9.968-2h7.936c-.298-4.376-2.756-4.142-2.756-7.649-.001-1.605.521-2.351 1.271-3.351h-4.966c.75 1 1.272 1.745 1.272 3.35 0 3.487-2.46 3.29-2.757 7.65z\"></path>";

        /// <summary>
        /// Sequence numbers are fixed per source position and repeat on every loop iteration, so
        /// the diff matches tabs by position in the list.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-font-Poppins tw-text-xs tw-font-bold tw-space-x-3");
            builder.AddAttribute(2, "role", "tablist");
            builder.AddAttribute(3, "aria-label", "Analysis views");

            if (Tabs != null)
            {
                if (EnableDetails)
                {
                    foreach (var tab in Tabs)
                    {
                        // Computed once and reused for aria-selected and for choosing the icon.
                        bool isSelected = CurrentTab?.TabId == tab.TabId;

                        builder.OpenElement(4, "div");
                        builder.AddAttribute(5, "role", "tab");
                        builder.AddAttribute(6, "tabindex", "0");
                        builder.AddAttribute(7, "aria-label", tab.DisplayName);
                        builder.AddAttribute(8, "aria-selected", isSelected ? "true" : "false");
                        builder.AddAttribute(9, "class", TabClass + GetActiveClass(tab));
                        // The handler is created with this as receiver, so the component
                        // re-renders after the click is handled.
                        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SetActiveTab(tab)));
                        builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
                        {
                            // Enter and space activate the tab from the keyboard, as a click does.
                            if (e.Key == "Enter" || e.Key == " ")
                                await SetActiveTab(tab);
                        }));

                        // A matching notebook type shows the static pinned icon; otherwise only
                        // the selected tab gets the clickable pin.
                        if (Notebook?.NotebookType == (int)tab.View)
                        {
                            builder.OpenElement(12, "svg");
                            builder.AddAttribute(13, "xmlns", "http://www.w3.org/2000/svg");
                            builder.AddAttribute(14, "class", "tw-text-headertext-inactive  tw-fill-current tw-w-4 tw-h-4 tw-cursor-pointer");
                            builder.AddAttribute(15, "viewBox", "0 0 24 24");
                            builder.AddMarkupContent(16, PinnedIconPath);
                            builder.CloseElement();
                        }
                        else if (isSelected)
                        {
                            builder.OpenElement(17, "svg");
                            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnPin.InvokeAsync(tab)));
                            builder.AddAttribute(19, "class", "tw-text-headertext-inactive tw-fill-current tw-w-4 tw-h-4 tw-cursor-pointer");
                            builder.AddAttribute(20, "xmlns", "http://www.w3.org/2000/svg");
                            builder.AddAttribute(21, "viewBox", "0 0 24 24");
                            builder.AddMarkupContent(22, PinIconPath);
                            builder.CloseElement();
                        }

                        builder.OpenElement(23, "div");
                        builder.AddAttribute(24, "class", "tw-grow tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-text-center");
                        builder.OpenElement(25, "div");
                        builder.AddContent(26, tab.DisplayName);
                        builder.CloseElement();

                        // Counts need the notebook, so without one the tab shows only its label.
                        if (Notebook != null)
                        {
                            switch (tab.View)
                            {
                                case ENotebookViewType.Analysis:
                                    builder.OpenElement(27, "div");
                                    builder.AddAttribute(28, "class", "tw-flex tw-items-center tw-space-x-2 tw-px-1");
                                    builder.OpenElement(29, "div");
                                    builder.AddAttribute(30, "class", "tw-flex tw-items-center tw-space-x-1");
                                    builder.AddMarkupContent(31, "<i class=\"fas fa-filter tw-text-xs\"></i>\r\n                                            ");
                                    builder.OpenElement(32, "div");
                                    // Filter and calculator counts are recomputed from
                                    // Notebook.Blocks on each render; they do not use the bus
                                    // refresh.
                                    builder.AddContent(33, $"{Notebook?.Blocks.Count(x => x is FilterBlock)}");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.AddMarkupContent(34, "\r\n                                        ");
                                    builder.OpenElement(35, "div");
                                    builder.AddAttribute(36, "class", "tw-flex tw-items-center tw-space-x-1");
                                    builder.AddMarkupContent(37, "<i class=\"fas fa-calculator tw-text-xs\"></i>\r\n                                            ");
                                    builder.OpenElement(38, "div");
                                    builder.AddContent(39, $"{Notebook?.Blocks.Count(x => x is CalculatorBlock)}");
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    builder.CloseElement();
                                    break;

                                // Only this case reads RefreshDashboardCount; other view types add
                                // nothing after the label.
                                case ENotebookViewType.Dashboard:
                                    if (!RefreshDashboardCount)
                                    {
                                        builder.OpenElement(40, "div");
                                        builder.AddAttribute(41, "class", "tw-flex tw-items-center tw-space-x-2 tw-px-1");
                                        builder.OpenElement(42, "div");
                                        builder.AddAttribute(43, "class", "tw-flex tw-items-center tw-space-x-1");
                                        builder.AddMarkupContent(44, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m3 12.7v7.3c0 .62.519 1 1 1h7.3v-8.3zm18 0h-8.3v8.3h7.3c.621 0 1-.52 1-1zm-9.7-9.7h-7.3c-.478 0-1 .379-1 1v7.3h8.3zm1.4 0v8.3h8.3v-7.3c0-.478-.379-1-1-1z\" fill-rule=\"nonzero\"></path></svg>\r\n                                                ");
                                        builder.OpenElement(45, "div");
                                        builder.AddContent(46, $"{GetDashboardCount()}");
                                        builder.CloseElement();
                                        builder.CloseElement();
                                        builder.CloseElement();
                                    }
                                    break;
                            }
                        }

                        builder.CloseElement();

                        // A second icon with the same condition is rendered but invisible, taking
                        // the same space on the right so the label stays centered.
                        if (Notebook?.NotebookType == (int)tab.View)
                        {
                            builder.OpenElement(47, "svg");
                            builder.AddAttribute(48, "xmlns", "http://www.w3.org/2000/svg");
                            builder.AddAttribute(49, "class", "tw-text-headertext-inactive tw-invisible  tw-fill-current tw-w-4 tw-h-4 tw-cursor-pointer");
                            builder.AddAttribute(50, "viewBox", "0 0 24 24");
                            builder.AddMarkupContent(51, PinnedIconPath);
                            builder.CloseElement();
                        }
                        else if (isSelected)
                        {
                            // Written as a single markup fragment without a click handler, since
                            // it is never visible.
                            builder.AddMarkupContent(52, "<svg class=\"tw-text-headertext-inactive tw-fill-current tw-w-4 tw-h-4 tw-cursor-pointer tw-invisible\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\">" + PinIconPath + "</svg>");
                        }

                        builder.CloseElement();
                    }
                }
                else
                {
                    // Plain mode renders the same accessible tab behavior without icons or counts.
                    foreach (var tab in Tabs)
                    {
                        builder.OpenElement(53, "div");
                        builder.AddAttribute(54, "role", "tab");
                        builder.AddAttribute(55, "tabindex", "0");
                        builder.AddAttribute(56, "aria-label", tab.DisplayName);
                        builder.AddAttribute(57, "aria-selected", CurrentTab?.TabId == tab.TabId ? "true" : "false");
                        builder.AddAttribute(58, "class", TabClass + GetActiveClass(tab));
                        builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await SetActiveTab(tab)));
                        builder.AddAttribute(60, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, async (KeyboardEventArgs e) =>
                        {
                            if (e.Key == "Enter" || e.Key == " ")
                                await SetActiveTab(tab);
                        }));
                        builder.OpenElement(61, "div");
                        builder.AddAttribute(62, "class", "tw-grow tw-flex tw-items-center tw-justify-center tw-space-x-2 tw-text-center");
                        builder.OpenElement(63, "div");
                        builder.AddContent(64, tab.DisplayName);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
            }

            builder.CloseElement();
        }
    }
}
