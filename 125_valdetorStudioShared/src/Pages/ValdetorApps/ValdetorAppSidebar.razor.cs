/*
 * Renders the left-hand menu of an app: a header, a scrollable list of menu groups, and a footer.
 * The menu is built from the ValdetorApp parameter into two sorted arrays, root items and
 * categories. Because SetCurrentApp runs on initialization and on every parameter update, the
 * arrays are rebuilt only when the app's AppId changes. Each group is a
 * ValdetorAppSidebarCategoryItem, and its selections are forwarded to the OnItemSelected callback
 * supplied by the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    public class ValdetorAppSidebar : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        #region Parameters

        [Parameter]
        public EventCallback<TblAppItem> OnItemSelected { get; set; }

        [Parameter]
        public required TblApp ValdetorApp { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        #endregion Parameters

        public TblAppItemCategory[] AppCategories { get; private set; } = Array.Empty<TblAppItemCategory>();

        /// <summary>
        /// Holds the id the arrays were built for; because it starts as null, the first non-null
        /// app always triggers a load.
        /// </summary>
        private Guid? CurrentAppId { get; set; } = null;

        public TblAppItem[] TopLevelItems { get; private set; } = Array.Empty<TblAppItem>();

        protected override void OnInitialized()
        {
            SetCurrentApp();
        }

        protected override void OnParametersSet()
        {
            SetCurrentApp();
        }

        private void SetCurrentApp()
        {
            var valdetorApp = ValdetorApp;
            if (valdetorApp != null)
            {
                // Comparing ids rather than instances skips the rebuild when the parent passes a
                // new TblApp object for the same app.
                if (CurrentAppId != valdetorApp.AppId)
                {
                    CurrentAppId = valdetorApp.AppId;
                    LoadMenu();
                }
            }
        }

        private void LoadMenu()
        {
            if (ValdetorApp != null)
            {
                // Both arrays are reset first so that a newly selected app with no root items or
                // no categories doesn't keep the previous app's menu.
                this.TopLevelItems = Array.Empty<TblAppItem>();
                this.AppCategories = Array.Empty<TblAppItemCategory>();

                // Root items are the ones with no category; they are sorted by ItemOrder, and
                // categories are sorted by CategoryOrder.
                var appItems = ValdetorApp.TblAppItems.Where(x => x.AppItemCategoryId == null);
                if (appItems.Any())
                {
                    var list = new System.Collections.Generic.List<TblAppItem>();
                    list.AddRange(appItems.OrderBy(x => x.ItemOrder));
                    this.TopLevelItems = list.ToArray();
                }

                if (ValdetorApp.TblAppItemCategories.Any())
                {
                    var list = new System.Collections.Generic.List<TblAppItemCategory>();
                    list.AddRange(ValdetorApp.TblAppItemCategories.OrderBy(x => x.CategoryOrder));
                    this.AppCategories = list.ToArray();
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-64 tw-h-full tw-overflow-hidden tw-bg-[rgb(var(--app-sidebar-background))] tw-text-[rgb(var(--app-sidebar-text))] tw-divide-y tw-divide-[rgb(var(--app-sidebar-border))] tw-shrink-0 tw-flex tw-flex-col");

            // Without an app, only the outer container and the footer are rendered.
            if (ValdetorApp != null)
            {
                builder.OpenComponent<ValdetorAppSidebarHeader>(2);
                builder.CloseComponent();

                builder.AddMarkupContent(3, "\r\n        ");

                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "tw-flex-1 tw-flex tw-flex-col tw-overflow-hidden");

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", " tw-flex-1 tw-space-y-4 tw-overflow-auto tw-p-4");

                if (ValdetorApp != null)
                {
                    if (TopLevelItems.Any())
                    {
                        // All root items go into a single group, passed as TopLevelItems and
                        // placed ahead of the categories.
                        builder.OpenComponent<ValdetorAppSidebarCategoryItem>(8);
                        builder.AddComponentParameter(9, "TopLevelItems", (IEnumerable<TblAppItem>)TopLevelItems);
                        // The group's callback passes the selected item on to the parent's
                        // OnItemSelected.
                        builder.AddComponentParameter(10, "OnItemSelected",
                            EventCallback.Factory.Create<TblAppItem>(this, async item => await OnItemSelected.InvokeAsync(item)));
                        builder.CloseComponent();
                    }

                    foreach (var category in AppCategories)
                    {
                        // Each category gets its own group, in CategoryOrder; the group receives
                        // the category itself rather than a list of its items.
                        builder.OpenComponent<ValdetorAppSidebarCategoryItem>(11);
                        builder.AddComponentParameter(12, "Category", category);
                        builder.AddComponentParameter(13, "OnItemSelected",
                            EventCallback.Factory.Create<TblAppItem>(this, async item => await OnItemSelected.InvokeAsync(item)));
                        builder.CloseComponent();
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<ValdetorAppSidebarFooter>(14);
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
