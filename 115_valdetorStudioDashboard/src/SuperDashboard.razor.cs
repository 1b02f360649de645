/*
 * Shows a set of dashboard panels as a draggable, resizable grid and keeps the panels' positions
 * in step with the grid. OnInitialized sets Loading so the first render shows a loading indicator.
 * After that first render, InitializeDashboard turns DashboardPanels into GridItems, clears
 * Loading and re-renders so the grid appears. Layout changes flow back the other way: the grid's
 * item callbacks write X, Y, W and H onto the matching DashboardPanelBase objects and raise the
 * public callbacks. Callers push changes in through UpdateDashboard, UpdatePanelContent and
 * RemovePanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using valdetor.Blazor.Gridstack.Grid;
using valdetor.Engine.Blocks;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Dashboard
{
    public class SuperDashboard : ComponentBase
    {
        private const string StatusContainerClass = "tw-h-full tw-w-full tw-flex tw-flex-1 tw-items-center tw-justify-center tw-bg-background tw-rounded-md tw-overflow-hidden";

        [Parameter]
        public EventCallback<List<DashboardPanelBase>> OnDashboardPanelsChanged { get; set; }

        [Parameter]
        public EventCallback<DashboardPanelBase> OnDashboardPanelSizeChanged { get; set; }

        [Parameter]
        public EventCallback OnDashboardLoaded { get; set; }

        [Parameter]
        public List<DashboardPanelBase> DashboardPanels { get; set; }

        [Parameter]
        public bool AllowFloatingPanels { get; set; }

        [Parameter]
        public bool EnableOneColumnMode { get; set; }

        [Parameter]
        public string Gap { get; set; }

        [Parameter]
        public string AdditionalPanelClass { get; set; }

        [Parameter]
        public string HandleClassName { get; set; } = "panel-drag-handle";

        [Parameter]
        public bool StaticMode { get; set; } = true;

        /// <summary>
        /// Read from CyraNexStaticInfo in OnInitialized and passed on to the grid as a parameter.
        /// </summary>
        public string ProductVersion { get; private set; }

        /// <summary>
        /// Null until the first render completes, so the public methods guard it with
        /// null-conditional access.
        /// </summary>
        public List<GridItem> Items { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree; it stays null while the loading or
        /// refreshing markup is shown.
        /// </summary>
        public GridStackGrid GridStackGridRef { get; set; }

        public GridOptions Options { get; set; }

        public bool Ready { get; set; }

        public bool RefreshingDashboard { get; private set; }

        public bool Loading { get; private set; }

        protected override void OnInitialized()
        {
            ProductVersion = CyraNexStaticInfo.ProductVersion;
            Loading = true;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await InitializeDashboard();
            }
        }

        /// <summary>
        /// Renders one of three branches: loading text while Loading is set, the grid when not
        /// refreshing, and refreshing text otherwise. Each branch uses its own sequence numbers so
        /// the render diff can tell them apart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Loading)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", StatusContainerClass);
                builder.OpenComponent<SuperLoadingComponent>(2);
                builder.AddComponentParameter(3, "Text", "Loading...");
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            if (!RefreshingDashboard)
            {
                builder.OpenComponent<GridStackGrid>(4);
                builder.AddComponentParameter(5, "GridItems", Items);
                builder.AddComponentParameter(6, "AdditionalPanelClass", AdditionalPanelClass);
                builder.AddComponentParameter(7, "ProductVersion", ProductVersion);
                builder.AddComponentParameter(8, "OnItemsChanged", EventCallback.Factory.Create<List<GridItemOptions>>(this, HandleItemsChanged));
                builder.AddComponentParameter(9, "OnItemSizeChanged", EventCallback.Factory.Create<GridItemOptions>(this, HandleItemSizeChanged));
                // Forwards the grid's loaded signal to OnDashboardLoaded.
                builder.AddComponentParameter(10, "OnGridLoaded", EventCallback.Factory.Create(this, async () => await OnDashboardLoaded.InvokeAsync(EventCallback.Empty)));
                builder.AddComponentParameter(11, "Options", Options);
                builder.AddComponentReferenceCapture(12, value => GridStackGridRef = (GridStackGrid)value);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", StatusContainerClass);
            builder.OpenComponent<SuperLoadingComponent>(15);
            builder.AddComponentParameter(16, "Text", "Refreshing...");
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once, after the first render, so the grid is only created after the loading markup
        /// has been shown.
        /// </summary>
        private async Task InitializeDashboard()
        {
            Items = new List<GridItem>();

            // An empty or null Gap falls back to a margin of "10"; for example, a Gap of "4px" is
            // passed through unchanged.
            Options = new GridOptions() { Float = AllowFloatingPanels, Margin = string.IsNullOrEmpty(Gap) ? "10" : Gap, StaticGrid = StaticMode };

            if (DashboardPanels != null)
            {
                // Panel fields map to grid coordinates as follows: Column to X, Row to Y, SizeX to
                // W and SizeY to H.
                var items = DashboardPanels.Select(x => new GridItem()
                {
                    Options = new GridItemOptions()
                    {
                        Id = x.Id,
                        H = x.SizeY,
                        W = x.SizeX,
                        X = x.Column,
                        Y = x.Row
                    },

                    Content = (RenderFragment)(x.Content)
                }).ToList();

                Items = items;
            }

            Loading = false;
            // Yields briefly before asking for a re-render with Loading now false.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Looks up the grid item by panel id, swaps in its content and asks the item's component
        /// to redraw. An unknown id, or Items still null, leaves everything unchanged.
        /// </summary>
        public async Task UpdatePanelContent(Guid panelId, object content)
        {
            var panel = Items?.FirstOrDefault(x => x.Options.Id == panelId);
            if (panel != null)
            {
                panel.Content = (dynamic)content;
                await panel.ComponentRef.RefreshPanel(panel.Content);
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Removes the item from Items only; the matching entry in DashboardPanels stays in place.
        /// </summary>
        public async Task RemovePanel(Guid panelId)
        {
            var panel = Items?.FirstOrDefault(x => x.Options.Id == panelId);
            if (panel != null)
            {
                Items?.Remove(panel);
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Merges DashboardPanels into Items by Id. Matching items get a fresh options object and
        /// new content, while new ids are appended. Items whose ids are no longer in
        /// DashboardPanels are kept. Before initialization Items is null, so nothing is added.
        /// </summary>
        public async Task UpdateDashboard()
        {
            if (DashboardPanels != null)
            {
                foreach (var panel in DashboardPanels)
                {
                    var existingItem = Items?.FirstOrDefault(x => x.Options.Id == panel.Id);
                    if (existingItem != null)
                    {
                        existingItem.Options = new GridItemOptions()
                        {
                            Id = panel.Id,
                            H = panel.SizeY,
                            W = panel.SizeX,
                            X = panel.Column,
                            Y = panel.Row
                        };
                        existingItem.Content = (RenderFragment)panel.Content;
                    }
                    else
                    {
                        var item = new GridItem()
                        {
                            Options = new GridItemOptions()
                            {
                                Id = panel.Id,
                                H = panel.SizeY,
                                W = panel.SizeX,
                                X = panel.Column,
                                Y = panel.Row
                            },
                            Content = (RenderFragment)(panel.Content)
                        };
                        Items?.Add(item);
                    }
                }
                // The 250 ms wait and the re-render happen only when DashboardPanels is non-null.
                await Task.Delay(250);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Copies the layout the grid reports onto the matching panel objects, mutating the
        /// caller's list entries in place. Ids with no matching panel are dropped. The callback
        /// still fires with an empty list when nothing matches or DashboardPanels is null.
        /// </summary>
        private async Task HandleItemsChanged(List<GridItemOptions> gridItemOptions)
        {
            List<DashboardPanelBase> updatedPanels = new List<DashboardPanelBase>();
            if (DashboardPanels != null)
            {
                foreach (var gridItem in gridItemOptions)
                {
                    var panel = DashboardPanels.FirstOrDefault(x => x.Id == gridItem.Id);
                    if (panel != null)
                    {
                        panel.Column = gridItem.X;
                        panel.Row = gridItem.Y;
                        panel.SizeX = gridItem.W;
                        panel.SizeY = gridItem.H;
                        updatedPanels.Add(panel);
                    }
                }
            }
            await OnDashboardPanelsChanged.InvokeAsync(updatedPanels);
        }

        /// <summary>
        /// Copies only width and height back to the panel. The callback is raised only when a panel
        /// with that id exists.
        /// </summary>
        private async Task HandleItemSizeChanged(GridItemOptions gridItemOption)
        {
            if (DashboardPanels != null)
            {
                var panel = DashboardPanels.FirstOrDefault(x => x.Id == gridItemOption.Id);
                if (panel != null)
                {
                    panel.SizeX = gridItemOption.W;
                    panel.SizeY = gridItemOption.H;

                    await OnDashboardPanelSizeChanged.InvokeAsync(panel);
                }
            }
        }

        /// <summary>
        /// Forwards to the grid component, and does nothing until the grid has rendered and its
        /// reference has been captured.
        /// </summary>
        public async Task SetStaticMode(bool editMode)
        {
            if (GridStackGridRef != null) {
                await GridStackGridRef.SetStaticMode(editMode);
            }
        }
    }
}
