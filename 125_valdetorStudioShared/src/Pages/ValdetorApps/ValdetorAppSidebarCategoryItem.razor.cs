/*
 * Renders one collapsible group in an app sidebar, listing app items that point at dashboards or
 * analyses, or a flat list of top-level items when those are passed in. OnInitialized builds
 * AppItems, drops items whose linked entity has no resolvable name, and retitles the rest with
 * that name. OnAfterRender decides on the first render whether the group starts open, and the
 * chevron toggle flips it afterwards. BuildRenderTree draws the header and, while open, one
 * clickable row per item with an icon chosen by entity type; clicks are forwarded through
 * OnItemSelected. Name and AI-dashboard lookups use the current project's in-memory objects first
 * and fall back to DbService.Database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    public class ValdetorAppSidebarCategoryItem : ComponentBase
    {
        /// <summary>
        /// Supplies CurrentAppItem for selection and opening, and the current project used for name
        /// lookups. Most members use it without a null check.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public TblAppItemCategory Category { get; set; }

        /// <summary>
        /// Defaults to an empty array so Any() can be called without a null check. When it is
        /// non-empty, it replaces the category's items, and the group opens on first render.
        /// </summary>
        [Parameter]
        public IEnumerable<TblAppItem> TopLevelItems { get; set; } = Array.Empty<TblAppItem>();

        [Parameter]
        public EventCallback<TblAppItem> OnItemSelected { get; set; }

        /// <summary>
        /// Decides whether the item rows are rendered. It starts false and changes only in
        /// OnAfterRender and ToggleCategoryItems.
        /// </summary>
        public bool IsOpened { get; set; }
        
        /// <summary>
        /// The rows actually shown, after OnInitialized has filtered and retitled them.
        /// </summary>
        public List<TblAppItem> AppItems { get; set; } = new();

        [Inject]
        public required NavigationManager Navigator { get; set; }
        
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// AppItems is assigned only here, so it is built once per component instance and later
        /// parameter updates do not rebuild it.
        /// </summary>
        protected override void OnInitialized()
        {
            // TopLevelItems wins over Category. If it is empty and Category is null, AppItems
            // stays an empty list and no rows render.
            if (TopLevelItems.Any())
            {
                AppItems = TopLevelItems.ToList();
            } else if (Category != null)
            {
                // Needs Category.App and its TblAppItems loaded. It keeps only the items whose
                // AppItemCategoryId matches this category.
                var categoryItems = Category.App.TblAppItems.Where(x => x.AppItemCategoryId == Category.AppItemCategoryId);
                AppItems = categoryItems.OrderBy(x => x.ItemOrder).ToList();
            }
            // Create a copy of AppItems for safe iteration
            var appItemsCopy = AppItems.ToList();

            if (appItemsCopy != null)
            {
                // Items are removed from AppItems while this loop walks the snapshot. For example,
                // with three items where one analysis's notebook is not found, AppItems ends with
                // the other two.
                foreach (var appItem in appItemsCopy)
                {
                    var entityName = GetEntityName(appItem);

                    // Safely find the item to remove
                    var itemToRemove = AppItems.FirstOrDefault(x => x.AppItemId == appItem.AppItemId);
                    if (itemToRemove != null)
                    {
                        // A blank name comes from an entity type other than Dashboard or Analysis,
                        // a missing EntityId, or an entity that is missing or has a blank name.
                        // Such items are not shown.
                        if (string.IsNullOrWhiteSpace(entityName))
                        {
                            AppItems.Remove(itemToRemove);
                        }
                        else
                        {
                            // Overwrites the stored title with the linked entity's current name,
                            // so the sidebar shows that name rather than the one saved on the
                            // item.
                            itemToRemove.Title = entityName;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// All opening logic runs only after the first render. IsOpened changes after rendering, so
        /// each change is followed by StateHasChanged; otherwise the rows would not appear until
        /// some other render.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                // Top-level mode always starts open and returns early, skipping the category and
                // current-item checks.
                if (TopLevelItems.Any())
                {
                    IsOpened = true;
                    StateHasChanged();
                    return;
                }

                // Category being null gives null here, so no category is auto-opened.
                var sortedCategories = Category?.App.TblAppItemCategories.OrderBy(x => x.CategoryOrder).ToList();
                if (sortedCategories != null && sortedCategories.Any())
                {
                    // Only the category that comes first by CategoryOrder opens by default; with
                    // orders 2, 0 and 1, the one with order 0 opens. IsOpened is still false at
                    // this point, so the toggle opens it.
                    if ((sortedCategories.First().AppItemCategoryId == Category?.AppItemCategoryId))
                    {
                        ToggleCategoryItems();
                    }
                }

                // Opens the group that contains the current item. It sets IsOpened rather than
                // toggling it, so a first category that also holds the current item stays open.
                if (ApplicationState.CurrentAppItem != null)
                {
                    var currentAppItem = AppItems.Any(x => x.AppItemId == ApplicationState.CurrentAppItem.AppItemId);
                    if (currentAppItem)
                    {
                        IsOpened = true;
                        StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Called from both chevron icons and from OnAfterRender. It flips IsOpened and asks for a
        /// re-render.
        /// </summary>
        private void ToggleCategoryItems()
        {
            IsOpened = !IsOpened;
            StateHasChanged();
        }

        /// <summary>
        /// Casts the raw byte to EntityType. Any value other than Dashboard or Analysis returns
        /// null, which makes OnInitialized drop the item.
        /// </summary>
        private string GetEntityName(TblAppItem appItem)
        {
            EntityType? entityType = (EntityType)appItem.EntityType;

            switch (entityType)
            {
                case EntityType.Dashboard:
                    return GetDashboardName(appItem);
                case EntityType.Analysis:
                    return GetAnalysisName(appItem);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the name of the notebook that the item's EntityId points to. It returns null
        /// when there is no EntityId, or when the database row is missing or its name is blank.
        /// </summary>
        private string GetAnalysisName(TblAppItem appItem)
        {
            if (appItem.EntityId.HasValue)
            {
                if (this.ApplicationState.HasProject())
                {
                    // A notebook found in the current project is returned as is, without the blank
                    // check applied to the database path.
                    var cachedNotebook = this.ApplicationState.GetCurrentProject().FindNotebookById(appItem.EntityId.Value);
                    if (cachedNotebook != null)
                    {
                        return cachedNotebook.Name;
                    }
                }

                var notebook = DbService.Database.Notebooks.Find(appItem.EntityId.Value);
                var name = notebook?.Name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup order as GetAnalysisName, but for dashboards: the project's copy first, then
        /// the Dashboards set, then null.
        /// </summary>
        private string GetDashboardName(TblAppItem appItem)
        {
            if (appItem.EntityId.HasValue)
            {
                if (this.ApplicationState.HasProject())
                {
                    var cachedDashboard = this.ApplicationState.GetCurrentProject().FindDashboardById(appItem.EntityId.Value);
                    if (cachedDashboard != null)
                    {
                        return cachedDashboard.Name;
                    }
                }

                var dashboard = DbService.Database.Dashboards.Find(appItem.EntityId.Value);
                var name = dashboard?.Name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return name;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps the stored byte to a nullable EntityType for rendering. Unknown values give null,
        /// which renders the blank placeholder icon.
        /// </summary>
        private EntityType? GetEntityType(byte entityType)
        {
            switch (entityType)
            {
                case (byte)(EntityType.Dashboard):
                    return EntityType.Dashboard;
                case (byte)(EntityType.Analysis):
                    return EntityType.Analysis;
                default:
                    return null;
            }
        }

        // Per-item DashboardType cache. Render path hot — avoid re-querying the DB on every navigation.
        private readonly Dictionary<Guid, bool> _aiDashboardCache = new();

        /// <summary>
        /// Entries are keyed by AppItemId and are only ever added, so each dashboard item's type is
        /// resolved at most once per component instance.
        /// </summary>
        public bool IsAiDashboard(TblAppItem appItem)
        {
            // Non-dashboard items and dashboards without an EntityId return false before the cache
            // is consulted, so they are never stored in it.
            if (appItem.EntityType != (byte)EntityType.Dashboard) return false;
            if (!appItem.EntityId.HasValue) return false;

            if (_aiDashboardCache.TryGetValue(appItem.AppItemId, out var cached)) return cached;

            var isAi = ResolveIsAiDashboard(appItem.EntityId.Value);
            _aiDashboardCache[appItem.AppItemId] = isAi;
            return isAi;
        }

        /// <summary>
        /// The project copy's DashboardType is compared as an int and the database row's as a byte.
        /// A dashboard missing from both sources counts as not AI.
        /// </summary>
        private bool ResolveIsAiDashboard(Guid dashboardId)
        {
            if (ApplicationState.HasProject())
            {
                var cached = ApplicationState.GetCurrentProject().FindDashboardById(dashboardId);
                if (cached != null)
                {
                    return cached.DashboardType == (int)DashboardType.AiChatter;
                }
            }

            var dashboard = DbService.Database.Dashboards.Find(dashboardId);
            if (dashboard == null) return false;
            return dashboard.DashboardType == (byte)DashboardType.AiChatter;
        }

        /// <summary>
        /// Compares by AppItemId, so a different object instance of the same item still counts as
        /// selected.
        /// </summary>
        private bool IsSelected(TblAppItem item)
        {
            return this.ApplicationState.CurrentAppItem != null && this.ApplicationState.CurrentAppItem.AppItemId == item.AppItemId;
        }

        /// <summary>
        /// Clicking the item that is already current does nothing. When ApplicationState or
        /// CurrentAppItem is null, currentItemId is null, never equals the Guid, and the callback
        /// fires.
        /// </summary>
        private async Task HandleSelection(TblAppItem selectedItem)
        {
            var currentItemId = ApplicationState?.CurrentAppItem?.AppItemId;
            if (currentItemId != selectedItem.AppItemId)
            {
                await OnItemSelected.InvokeAsync(selectedItem);
            }
        }

        /// <summary>
        /// Each sequence number is tied to one fixed source position, and the open and closed
        /// chevrons use separate ranges. This lets the renderer's diff match elements between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            const string iconClass = "tw-w-5 tw-h-5 tw-cursor-pointer hover:tw-text-[rgb(var(--app-sidebar-item-background-active))]";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-space-y-2");

            if (Category != null)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-space-x-4");

                builder.OpenElement(4, "div");
                // Groups with items get a small uppercase heading; an empty group's title is shown
                // at base size.
                builder.AddAttribute(5, "class", " tw-font-medium " + (AppItems.Any() ? "tw-uppercase tw-text-sm" : "tw-text-base"));
                builder.AddContent(6, Category.Title);
                builder.CloseElement();

                // The toggle appears only when there are items. Open shows an upward chevron
                // titled Action.Close; closed shows a downward chevron titled Action.Open.
                if (AppItems.Any())
                {
                    if (IsOpened)
                    {
                        builder.OpenElement(7, "svg");
                        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCategoryItems));
                        builder.AddAttribute(9, "xmlns", "http://www.w3.org/2000/svg");
                        builder.AddAttribute(10, "fill", "none");
                        builder.AddAttribute(11, "viewBox", "0 0 24 24");
                        builder.AddAttribute(12, "stroke-width", "1.5");
                        builder.AddAttribute(13, "stroke", "currentColor");
                        builder.AddAttribute(14, "class", iconClass);
                        builder.OpenElement(15, "title");
                        builder.AddContent(16, L["Action.Close"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(17, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"m4.5 15.75 7.5-7.5 7.5 7.5\"></path>");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(18, "svg");
                        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCategoryItems));
                        builder.AddAttribute(20, "xmlns", "http://www.w3.org/2000/svg");
                        builder.AddAttribute(21, "fill", "none");
                        builder.AddAttribute(22, "viewBox", "0 0 24 24");
                        builder.AddAttribute(23, "stroke-width", "1.5");
                        builder.AddAttribute(24, "stroke", "currentColor");
                        builder.AddAttribute(25, "class", iconClass);
                        builder.OpenElement(26, "title");
                        builder.AddContent(27, L["Action.Open"].Value);
                        builder.CloseElement();
                        builder.AddMarkupContent(28, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"m19.5 8.25-7.5 7.5-7.5-7.5\"></path>");
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }

            // Both conditions are needed, so an open group that has no items renders no list
            // container.
            if (IsOpened && AppItems.Any())
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "tw-space-y-0.5");

                foreach (var item in AppItems)
                {
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "title", item.Title);
                    // Each foreach iteration gets its own item variable, so every row's lambda
                    // passes its own item to HandleSelection.
                    builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleSelection(item)));
                    // The active background is added only for the row that matches
                    // ApplicationState.CurrentAppItem.
                    builder.AddAttribute(34, "class", "tw-flex tw-space-x-3 tw-w-full tw-items-center tw-overflow-hidden tw-p-2 tw-cursor-pointer  hover:tw-bg-[rgb(var(--app-sidebar-item-background-active))] tw-rounded " + (IsSelected(item) ? "tw-bg-[rgb(var(--app-sidebar-item-background-active))]" : ""));

                    builder.OpenElement(35, "div");
                    builder.AddAttribute(36, "class", "tw-shrink-0");

                    // Dashboards are split by IsAiDashboard, which may hit the project or the
                    // database on its first call per item. Analyses get a chart icon.
                    var itemType = GetEntityType(item.EntityType);
                    if (itemType == EntityType.Dashboard)
                    {
                        if (IsAiDashboard(item))
                        {
                            builder.AddMarkupContent(37, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-5 tw-h-5 tw-text-primary\" title=\"AI Dashboard (*)\"><path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path></svg>");
                        }
                        else
                        {
                            builder.AddMarkupContent(38, "<svg class=\"tw-w-5 tw-h-5\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m11.6 11c0-.552-.448-1-1-1-1.655 0-4.945 0-6.6 0-.552 0-1 .448-1 1v9c0 .552.448 1 1 1h6.6c.552 0 1-.448 1-1 0-2.092 0-6.908 0-9zm9.4 6c0-.552-.448-1-1-1h-6c-.538 0-1 .477-1 1v3c0 .552.448 1 1 1h6c.552 0 1-.448 1-1zm-1.5.5v2h-5v-2zm-9.4-6v8h-5.6v-8zm10.9-7.5c0-.552-.448-1-1-1-1.537 0-4.463 0-6 0-.552 0-1 .448-1 1v9.6c0 .552.448 1 1 1h6c.552 0 1-.448 1-1 0-2.194 0-7.406 0-9.6zm-1.5.5v8.6h-5v-8.6zm-7.9-.5c0-.552-.448-1-1-1-1.655 0-4.945 0-6.6 0-.552 0-1 .448-1 1v3.6c0 .552.448 1 1 1h6.6c.552 0 1-.448 1-1 0-1.017 0-2.583 0-3.6zm-1.5.5v2.6h-5.6v-2.6z\" fill-rule=\"nonzero\"></path></svg>");
                        }
                    }
                    else if (itemType == EntityType.Analysis)
                    {
                        builder.AddMarkupContent(39, "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-5 tw-h-5\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M3.75 3v11.25A2.25 2.25 0 0 0 6 16.5h2.25M3.75 3h-1.5m1.5 0h16.5m0 0h1.5m-1.5 0v11.25A2.25 2.25 0 0 1 18 16.5h-2.25m-7.5 0h7.5m-7.5 0-1 3m8.5-3 1 3m0 0 .5 1.5m-.5-1.5h-9.5m0 0-.5 1.5M9 11.25v1.5M12 9v3.75m3-6v6\"></path></svg>");
                    }
                    else
                    {
                        // This placeholder has the same size as the icons, so titles of untyped
                        // items stay aligned with the others.
                        builder.AddMarkupContent(40, "<div class=\"tw-w-5 tw-h-5\">&nbsp;</div>");
                    }

                    builder.CloseElement();

                    // The title sits in a flex-1 truncating box, so long names are cut off inside
                    // the row, while the full name remains in the row's title attribute.
                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "tw-text-base tw-flex-1 tw-truncate");
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "tw-truncate");
                    builder.AddContent(46, item.Title);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}
