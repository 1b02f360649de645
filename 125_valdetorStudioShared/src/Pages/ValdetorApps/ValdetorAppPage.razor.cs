/*
 * Serves the /app route and, on its first render, loads the app whose id comes from the AppId
 * query string, stores it in the cascading ApplicationState and opens the first page item it can
 * find. OnAfterRenderAsync runs the work in a fixed order: theme colors, role impersonation,
 * LoadApp, app settings, then LoadFirstAppPage. Settings and page lookup run only if LoadApp
 * succeeded. LoadFirstAppPage reads the app back from ApplicationState.CurrentApp, which LoadApp
 * sets, so the two must run in that order. The page draws markup of its own only when no item was
 * found, showing a localized message with an illustration.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using valdetor.Actions;
using valdetor.Api.Dto.GlobalLog;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationThemeManager;
using valdetor.Studio.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    /// <summary>
    /// Only users who satisfy the LoggedInPolicy authorization policy can reach this page.
    /// </summary>
    [Authorize(Policy = "LoggedInPolicy")]
    [Route("/app")]
    public class ValdetorAppPage : ComponentBase
    {
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L{ get; set; }

        /// <summary>
        /// Filled from the AppId query string value; null when the query string has none, which
        /// makes LoadApp return false.
        /// </summary>
        [SupplyParameterFromQuery]
        public Guid? AppId { get; set; }

        [Inject]
        public required NavigationManager Navigator { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }

        [Inject]
        public required ActionLogScopedService ActionLogScoped { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        public bool Loaded { get; private set; } = false;

        /// <summary>
        /// LoadApp sets this to the same object it stores in ApplicationState.CurrentApp.
        /// </summary>
        public TblApp? CurrentApp { get; private set; }

        /// <summary>
        /// LoadFirstAppPage fills this with the root items sorted by ItemOrder; it stays empty when
        /// the app has none, and then the category search runs.
        /// </summary>
        public TblAppItem[] TopLevelItems { get; private set; } = Array.Empty<TblAppItem>();

        public TblAppItemCategory[] AppCategories { get; private set; } = Array.Empty<TblAppItemCategory>();

        /// <summary>
        /// Controls BuildRenderTree: the page emits markup only while this is true.
        /// </summary>
        public bool NoItemsFound { get; private set; } = false;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The loading sequence runs only on the first render of this component instance; later
            // renders skip it.
            if (firstRender)
            {
                ApplicationTheme.LoadDefaultCustomAppColors();

                // This completes before the app is loaded.
                await ApplicationState.ImpersonateUserRole();

                // LoadApp returns false for a null id or any load error; settings and navigation
                // are then skipped, NoItemsFound stays false, and the page renders nothing.
                if (LoadApp(AppId))
                {
                    await ApplicationState.LoadAppSettings();
                    await LoadFirstAppPage();
                }

                // Yields briefly before the re-render is requested.
                await Task.Delay(1);

                // This forces the app to re-render.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Load the first app page that we find.
        /// This is either the first page of the root level items or the first page of the first category.
        /// </summary>
        /// <returns></returns>
        private async Task LoadFirstAppPage()
        {
            try
            {
                // The app is read from ApplicationState, which LoadApp set to the same object as
                // CurrentApp.
                if (ApplicationState.CurrentApp != null)
                {
                    // Check for items in the root of the app.
                    var appItems = ApplicationState.CurrentApp.TblAppItems.Where(x => x.AppItemCategoryId == null);
                    // Items with a null AppItemCategoryId are root items; sorting by ItemOrder
                    // means First() below picks the one with the lowest order.
                    if (appItems.Any())
                    {
                        var list = new List<TblAppItem>();
                        list.AddRange(appItems.OrderBy(x => x.ItemOrder));
                        this.TopLevelItems = list.ToArray();
                    }

                    // Check for items in the app categories.
                    if (ApplicationState.CurrentApp.TblAppItemCategories.Any())
                    {
                        var list = new List<TblAppItemCategory>();
                        list.AddRange(ApplicationState.CurrentApp.TblAppItemCategories.OrderBy(x => x.CategoryOrder));
                        this.AppCategories = list.ToArray();
                    }

                    // Go find the first page to load into the app.
                    if (TopLevelItems.Any())
                    {
                        // Root items in the app.
                        await ApplicationState.NavigateToAppItem(TopLevelItems.First());
                        // When root items exist, the method returns here and categories are never
                        // consulted.
                        NoItemsFound = false;
                        return;
                    }

                    // Now look to see if we have any categories.  We first look at the order of the category and then the order of the items in the category.
                    bool foundItem = false;
                    // Categories are walked in CategoryOrder, and the lowest-ordered item of the
                    // first non-empty one is opened. For example, if category A (order 1) is empty
                    // and category B (order 2) holds items with orders 3 and 1, the B item with
                    // order 1 opens.
                    foreach (var category in AppCategories)
                    {
                        // Items come from the category's App navigation and are filtered by the
                        // category's id.
                        var categoryItems = category.App.TblAppItems.Where(x => x.AppItemCategoryId == category.AppItemCategoryId).OrderBy(x => x.ItemOrder);
                        if (categoryItems.Any())
                        {
                            foundItem = true;
                            await ApplicationState.NavigateToAppItem(categoryItems.First());
                            NoItemsFound = false;
                            break;
                        }
                    }

                    // Reached when there are no root items and no category holds items, including
                    // an app with no categories; the empty-state markup appears after the
                    // re-render in OnAfterRenderAsync.
                    if (!foundItem)
                    {
                        NoItemsFound = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure, including one from navigation, is shown to the user, and
                // NoItemsFound keeps its previous value.
                MessageService.ShowError(exception);
            }
        }

        /// <summary>
        /// Loads the app with its menu by id. On success it stores the app in CurrentApp and in
        /// ApplicationState, writes a global log entry, and returns true; every other path returns
        /// false.
        /// </summary>
        private bool LoadApp(Guid? appId)
        {
            try
            {
                if (appId != null)
                {
                    var app = DbService.Database.MindizeApps.GetAppWithMenuById(appId.Value);
                    // A missing app is turned into an exception so that it lands in the catch
                    // block and yields false.
                    ArgumentNullException.ThrowIfNull(app, nameof(app));

                    CurrentApp = app;
                    ApplicationState.CurrentApp = app;
                    // Records the load in the global log under the "Apps" area, with the app name
                    // in the message.
                    ApplicationState.SendEntityGlobalLogSession(GlobalActionConstants.LoadApp, "Apps", "Loaded App: " + CurrentApp?.Name, null);
                    return true;
                }
                else
                {
                    // A null id throws here, so this branch also ends in the catch block, where
                    // the error is logged and false is returned.
                    ArgumentNullException.ThrowIfNull(appId, nameof(appId));
                    return false;
                }
            }
            catch (Exception exception)
            {
                // Errors are only logged here, not shown to the user, unlike in LoadFirstAppPage.
                MessageService.LogError($"Unable to load app. {appId}", exception);
                return false;
            }
        }

        /// <summary>
        /// Opens the chosen item through ApplicationState, the same navigation call that is used
        /// for the first page.
        /// </summary>
        private async Task HandleItemSelection(TblAppItem item)
        {
            await ApplicationState.NavigateToAppItem(item);
        }

        /// <summary>
        /// Emits markup only in the empty state; otherwise this component renders nothing itself.
        /// The sequence numbers are fixed literals so Blazor's diff can match frames across
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (NoItemsFound)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-overflow-hidden tw-flex tw-flex-col tw-items-center tw-justify-center tw-w-full tw-h-full tw-space-y-8 tw-p-8");

                builder.OpenElement(2, "h2");
                builder.AddAttribute(3, "class", "tw-font-bold tw-text-3xl tw-text-secondary");
                // The message text comes from the SharedResources localizer under the
                // App.NoAppsFound key.
                builder.AddContent(4, L["App.NoAppsFound"].Value);
                builder.CloseElement();

                builder.AddMarkupContent(5, "\r\n        ");

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-flex-1 tw-max-h-96 tw-max-w-96");

                builder.OpenElement(8, "svg");
                builder.AddAttribute(9, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(10, "xmlns:xlink", "http://www.w3.org/1999/xlink");
                builder.AddAttribute(11, "viewBox", "0 0 647.63626 632.17383");
                builder.AddAttribute(12, "class", "tw-w-60 tw-h-60");

                builder.AddMarkupContent(13,
                    "<path d=\"M687.3279,276.08691H512.81813a15.01828,15.01828,0,0,0-15,15v387.85l-2,.61005-42.81006,13.11a8.00676,8.00676,0,0,1-9.98974-5.31L315.678,271.39691a8.00313,8.00313,0,0,1,5.31006-9.99l65.97022-20.2,191.25-58.54,65.96972-20.2a7.98927,7.98927,0,0,1,9.99024,5.3l32.5498,106.32Z\" transform=\"translate(-276.18187 -133.91309)\" fill=\"#f2f2f2\"></path>\r\n                "
                    + "<path d=\"M725.408,274.08691l-39.23-128.14a16.99368,16.99368,0,0,0-21.23-11.28l-92.75,28.39L380.95827,221.60693l-92.75,28.4a17.0152,17.0152,0,0,0-11.28028,21.23l134.08008,437.93a17.02661,17.02661,0,0,0,16.26026,12.03,16.78926,16.78926,0,0,0,4.96972-.75l63.58008-19.46,2-.62v-2.09l-2,.61-64.16992,19.65a15.01489,15.01489,0,0,1-18.73-9.95l-134.06983-437.94a14.97935,14.97935,0,0,1,9.94971-18.73l92.75-28.4,191.24024-58.54,92.75-28.4a15.15551,15.15551,0,0,1,4.40966-.66,15.01461,15.01461,0,0,1,14.32032,10.61l39.0498,127.56.62012,2h2.08008Z\" transform=\"translate(-276.18187 -133.91309)\" fill=\"#3f3d56\"></path>\r\n                ");

                builder.OpenElement(14, "path");
                builder.AddAttribute(15, "d", "M398.86279,261.73389a9.0157,9.0157,0,0,1-8.61133-6.3667l-12.88037-42.07178a8.99884,8.99884,0,0,1,5.9712-11.24023l175.939-53.86377a9.00867,9.00867,0,0,1,11.24072,5.9707l12.88037,42.07227a9.01029,9.01029,0,0,1-5.9707,11.24072L401.49219,261.33887A8.976,8.976,0,0,1,398.86279,261.73389Z");
                builder.AddAttribute(16, "transform", "translate(-276.18187 -133.91309)");
                // These shapes take the theme's secondary color at render time, while the static
                // markup keeps fixed fills.
                builder.AddAttribute(17, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();

                builder.AddMarkupContent(18, "\r\n                ");

                builder.OpenElement(19, "circle");
                builder.AddAttribute(20, "cx", "190.15351");
                builder.AddAttribute(21, "cy", "24.95465");
                builder.AddAttribute(22, "r", "20");
                builder.AddAttribute(23, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();

                builder.AddMarkupContent(24,
                    "\r\n                <circle cx=\"190.15351\" cy=\"24.95465\" r=\"12.66462\" fill=\"#fff\"></circle>\r\n                "
                    + "<path d=\"M878.81836,716.08691h-338a8.50981,8.50981,0,0,1-8.5-8.5v-405a8.50951,8.50951,0,0,1,8.5-8.5h338a8.50982,8.50982,0,0,1,8.5,8.5v405A8.51013,8.51013,0,0,1,878.81836,716.08691Z\" transform=\"translate(-276.18187 -133.91309)\" fill=\"#e6e6e6\"></path>\r\n                "
                    + "<path d=\"M723.31813,274.08691h-210.5a17.02411,17.02411,0,0,0-17,17v407.8l2-.61v-407.19a15.01828,15.01828,0,0,1,15-15H723.93825Zm183.5,0h-394a17.02411,17.02411,0,0,0-17,17v458a17.0241,17.0241,0,0,0,17,17h394a17.0241,17.0241,0,0,0,17-17v-458A17.02411,17.02411,0,0,0,906.81813,274.08691Zm15,475a15.01828,15.01828,0,0,1-15,15h-394a15.01828,15.01828,0,0,1-15-15v-458a15.01828,15.01828,0,0,1,15-15h394a15.01828,15.01828,0,0,1,15,15Z\" transform=\"translate(-276.18187 -133.91309)\" fill=\"#3f3d56\"></path>\r\n                ");

                builder.OpenElement(25, "path");
                builder.AddAttribute(26, "d", "M801.81836,318.08691h-184a9.01015,9.01015,0,0,1-9-9v-44a9.01016,9.01016,0,0,1,9-9h184a9.01016,9.01016,0,0,1,9,9v44A9.01015,9.01015,0,0,1,801.81836,318.08691Z");
                builder.AddAttribute(27, "transform", "translate(-276.18187 -133.91309)");
                builder.AddAttribute(28, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();

                builder.AddMarkupContent(29, "\r\n                ");

                builder.OpenElement(30, "circle");
                builder.AddAttribute(31, "cx", "433.63626");
                builder.AddAttribute(32, "cy", "105.17383");
                builder.AddAttribute(33, "r", "20");
                builder.AddAttribute(34, "fill", ApplicationTheme.GetHexColorFromName("secondary"));
                builder.CloseElement();

                builder.AddMarkupContent(35, "\r\n                <circle cx=\"433.63626\" cy=\"105.17383\" r=\"12.18187\" fill=\"#fff\"></circle>");

                builder.CloseElement(); // svg
                builder.CloseElement(); // div
                builder.CloseElement(); // outer div
            }
        }
    }
}
