/*
 * A Blazor dialog that adds one entity, given by EntityId and EntityType, to one or more of the
 * current tenant's apps, either at top level or under chosen categories. On the first render it
 * loads the tenant's apps, sets Ready and asks for a rerender; until then the body shows a loading
 * indicator. BuildRenderTree builds the tree by hand: a SuperDialog with header, body and footer
 * fragments. The body holds the title and description inputs, a top-level checkbox and a
 * virtualized list of apps with their nested categories and items. Checkbox callbacks fill two
 * pending dictionaries, and the Add button runs AddItems, which inserts one app item for each
 * pending entry through the database service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Repositories = valdetor.DatabaseRepository.Implementation.Repositories;

namespace valdetor.Studio.Shared.Pages.ValdetorApps.Components
{
    public class AddEntityToValdetorAppDialog : ComponentBase
    {
        /// <summary>
        /// RowClass and RowStyle are shared by app, category and item rows, so all three kinds line
        /// up in the same three grid columns: name, description and a narrow count column.
        /// </summary>
        private const string RowClass = "tw-grid tw-gap-3 tw-px-6 tw-py-3 tw-text-sm tw-text-headertext tw-items-center";
        private const string RowStyle = "grid-template-columns: minmax(0,1.5fr) minmax(0,2fr) minmax(0,0.25fr);";
        private const string NameClass = "tw-font-semibold tw-cursor-pointer hover:tw-underline";

        /// <summary>
        /// These icon strings are inserted verbatim as markup through AddMarkupContent in the app
        /// and item rows.
        /// </summary>
        private const string AppIcon = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m21 4c0-.478-.379-1-1-1h-16c-.62 0-1 .519-1 1v16c0 .621.52 1 1 1h16c.478 0 1-.379 1-1zm-16.5.5h15v15h-15zm6.75 9.25v3.25c0 .53-.47 1-1 1h-3.25c-.53 0-1-.47-1-1v-3.25c0-.53.47-1 1-1h3.25c.53 0 1 .47 1 1zm0-6.75v3.25c0 .53-.47 1-1 1h-3.25c-.53 0-1-.47-1-1v-3.25c0-.53.47-1 1-1h3.25c.53 0 1 .47 1 1zm6.75 0v3.25c0 .53-.47 1-1 1h-3.25c-.53 0-1-.47-1-1v-3.25c0-.53.47-1 1-1h3.25c.53 0 1 .47 1 1z\" fill-rule=\"nonzero\"></path></svg>";
        private const string AiDashboardIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\" class=\"tw-w-4 tw-h-4 tw-text-primary\" title=\"AI Dashboard (*)\"><path d=\"M12 2l1.6 4.6L18 8l-4.4 1.4L12 14l-1.6-4.6L6 8l4.4-1.4L12 2zm6 10l1 2.4L21 15l-2 .6-1 2.4-1-2.4L15 15l2-.6L18 12zM5 14l.8 2L8 16.6l-2.2.6L5 19l-.8-1.8L2 16.6l2.2-.6L5 14z\"></path></svg>";
        private const string DashboardIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M15.75 15.75V18m-7.5-6.75h.008v.008H8.25v-.008Zm0 2.25h.008v.008H8.25V13.5Zm0 2.25h.008v.008H8.25v-.008Zm0 2.25h.008v.008H8.25V18Zm2.498-6.75h.007v.008h-.007v-.008Zm0 2.25h.007v.008h-.007V13.5Zm0 2.25h.007v.008h-.007v-.008Zm0 2.25h.007v.008h-.007V18Zm2.504-6.75h.008v.008h-.008v-.008Zm0 2.25h.008v.008h-.008V13.5Zm0 2.25h.008v.008h-.008v-.008Zm0 2.25h.008v.008h-.008V18Zm2.498-6.75h.008v.008h-.008v-.008Zm0 2.25h.008v.008h-.008V13.5ZM8.25 6h7.5v2.25h-7.5V6ZM12 2.25c-1.892 0-3.758.11-5.593.322C5.307 2.7 4.5 3.65 4.5 4.757V19.5a2.25 2.25 0 0 0 2.25 2.25h10.5a2.25 2.25 0 0 0 2.25-2.25V4.757c0-1.108-.806-2.057-1.907-2.185A48.507 48.507 0 0 0 12 2.25Z\"></path></svg>";
        private const string PageIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" fill=\"none\" viewBox=\"0 0 24 24\" stroke-width=\"1.5\" stroke=\"currentColor\" class=\"tw-w-4 tw-h-4\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" d=\"M3.75 3v11.25A2.25 2.25 0 0 0 6 16.5h2.25M3.75 3h-1.5m1.5 0h16.5m0 0h1.5m-1.5 0v11.25A2.25 2.25 0 0 1 18 16.5h-2.25m-7.5 0h7.5m-7.5 0-1 3m8.5-3 1 3m0 0 .5 1.5m-.5-1.5h-9.5m0 0-.5 1.5M9 11.25v1.5M12 9v3.75m3-6v6\"></path></svg>";
        /// <summary>
        /// Placeholder of icon size, used for items whose type is neither dashboard nor page, so
        /// their names stay aligned with items that have an icon.
        /// </summary>
        private const string EmptyIcon = "<div class=\"tw-w-5 tw-h-5\">&nbsp;</div>";

        /// <summary>
        /// Supplies the tenant id used to load apps and the in-memory project that IsAiDashboard
        /// checks first.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }
        [Parameter]
        public EventCallback OnSubmit { get; set; }

        /// <summary>
        /// The entity being added. Its id and type are copied into every pending TblAppItem and
        /// passed again to AddAppItemAsync.
        /// </summary>
        [Parameter]
        public Guid EntityId { get; set; }

        /// <summary>
        /// Raw byte form of the type. GetEntityType maps it to the repository enum when item icons
        /// are drawn.
        /// </summary>
        [Parameter]
        public byte EntityType { get; set; }
        [Parameter]
        public required string EntityTitle { get; set; }
        [Parameter]
        public required string EntityDescription { get; set; }


        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ValdetorDbService DbService { get; set; }
        /// <summary>
        /// Stays false until GetApps has finished on the first render. While it is false,
        /// RenderBody draws only the loading component.
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Copied only once. Later changes to EntityTitle or EntityDescription from the parent
        /// don't reach Title and Description, and the values held here, including any user edits,
        /// are what AddItems saves.
        /// </summary>
        protected override void OnInitialized()
        {
            Title = EntityTitle;
            Description = EntityDescription;
        }

        /// <summary>
        /// Loading after the first render lets the dialog shell and its loading indicator appear
        /// before the query runs. OnAfterRenderAsync does not rerender by itself, so without the
        /// StateHasChanged call the body would stay on the loading indicator; the one-millisecond
        /// delay yields once before that call.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if( firstRender)
            {
                await GetApps();
                Ready = true;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        public string Title { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public List<TblApp> Apps { get; private set; } = new List<TblApp>();

        /// <summary>
        /// Loads the current tenant's apps and sorts them by name, with the newest first among
        /// equal names. Apps is replaced by a new list instead of being changed in place.
        /// </summary>
        private async Task GetApps()
        {
            var tblApps = await DbService.Database.MindizeApps.GetMyTenantAppsAsync(ApplicationState.GetCurrentTenantId(), true);

            var apps = new List<TblApp>();
            apps.AddRange(tblApps.OrderBy(x => x.Name).ThenByDescending(x => x.DateCreated).AsEnumerable());
            Apps = apps;
        }

        /// <summary>
        /// Returns the literal "None" when the app has no categories, otherwise for example "3
        /// Categories" for three. The text is not localized.
        /// </summary>
        private string GetCategoryCount(TblApp app)
        {
            var categoryCount = app.TblAppItemCategories.Count;
            if ( categoryCount == 0 )
            {
                return "None";
            }
            return $"{categoryCount} Categories";
        }

        /// <summary>
        /// Counts the app's items whose category id matches. With none it returns "None", with 4 it
        /// returns "4 Items".
        /// </summary>
        private string GetCategoryItemCount(TblApp app, TblAppItemCategory category)
        {
            var count = app.TblAppItems.Count(x => x.AppItemCategoryId == category.AppItemCategoryId);
            if ( count == 0 )
            {
                return "None";
            }
            return $"{count} Items";
        }

        /// <summary>
        /// Filters the app's categories by AppId as well, then sorts them by CategoryOrder so
        /// category rows appear in their stored order.
        /// </summary>
        private IEnumerable<TblAppItemCategory> GetAppCategories(TblApp app)
        {
            return app.TblAppItemCategories.Where(x => x.AppId == app.AppId).OrderBy(x => x.CategoryOrder).AsEnumerable();
        }

        /// <summary>
        /// Items of one category, in ItemOrder, for the read-only item rows under each category.
        /// </summary>
        private IEnumerable<TblAppItem> GetCategoryItems(TblApp app, TblAppItemCategory category)
        {
            return app.TblAppItems.Where(x => x.AppItemCategoryId == category.AppItemCategoryId).OrderBy(x => x.ItemOrder).AsEnumerable();
        }

        /// <summary>
        /// Casts the byte and keeps only Dashboard and Page. Any other value gives null, and
        /// RenderAppRow then draws EmptyIcon.
        /// </summary>
        private Repositories.EntityType? GetEntityType(byte entityType)
        {
            return (Repositories.EntityType)entityType switch
            {
                Repositories.EntityType.Dashboard => Repositories.EntityType.Dashboard,
                Repositories.EntityType.Page => Repositories.EntityType.Page,
                _ => null,
            };
        }

        /// <summary>
        /// Keyed by AppItemId, not by dashboard id. It is never cleared, so each item is resolved
        /// at most once while this component exists, even when Virtualize redraws rows during
        /// scrolling.
        /// </summary>
        private readonly Dictionary<Guid, bool> _aiDashboardCache = new();

        /// <summary>
        /// Returns true if the given AppItem represents an AI Dashboard. Looks up the dashboard's
        /// DashboardType in the current project in memory and falls back to the database for items
        /// that haven't been loaded yet. Results are cached per AppItem.
        /// </summary>
        public bool IsAiDashboard(TblAppItem appItem)
        {
            if (appItem.EntityType != (byte)Repositories.EntityType.Dashboard)
            {
                return false;
            }
            if (!appItem.EntityId.HasValue)
            {
                return false;
            }
            if (_aiDashboardCache.TryGetValue(appItem.AppItemId, out var cached))
            {
                return cached;
            }

            // Only dashboard items that have an entity id reach this point. Both true and false
            // results are cached, so a dashboard that no lookup finds is stored as false and is
            // not queried again.
            var result = ResolveIsAiDashboard(appItem.EntityId.Value);
            _aiDashboardCache[appItem.AppItemId] = result;
            return result;
        }

        private bool ResolveIsAiDashboard(Guid dashboardId)
        {
            if (ApplicationState.HasProject())
            {
                // The loaded project is tried first. Only when there is no project, or it has no
                // dashboard with this id, does the code fall through to the database.
                var dashboard = ApplicationState.GetCurrentProject().FindDashboardById(dashboardId);
                if (dashboard != null)
                {
                    return dashboard.DashboardType == (int)valdetor.Engine.Blocks.DashboardType.AIBuilder;
                }
            }

            // Fallback for dashboards that aren't in the loaded project. Single primary-key lookup.
            var dbDashboard = DbService.Database.Dashboards.Find(dashboardId);
            // When Find returns null, the null-conditional gives a null type, and comparing null
            // with the AIBuilder value is false.
            return dbDashboard?.DashboardType == (int)valdetor.Engine.Blocks.DashboardType.AIBuilder;
        }

        /// <summary>
        /// Pending selections. ItemsToAdd is keyed by category id and TopLevelItemsToAdd by app id,
        /// so each key holds at most one pending item: selecting again overwrites it and clearing
        /// removes it. AddItems reads only the one that matches TopLevel.
        /// </summary>
        public Dictionary<Guid, TblAppItem> ItemsToAdd { get; private set; } = new Dictionary<Guid, TblAppItem>();
        public Dictionary<Guid, TblAppItem> TopLevelItemsToAdd { get; private set; } = new Dictionary<Guid, TblAppItem>();
        public bool TopLevel { get; set; }

        /// <summary>
        /// Runs when the top-level checkbox changes, and throws away both selections, because
        /// switching modes replaces the row checkboxes that made them. TopLevel itself is set by
        /// the checkbox's ValueChanged callback, not here.
        /// </summary>
        private async Task HandleTopLevelChange(bool selected)
        {
            ItemsToAdd = new Dictionary<Guid, TblAppItem>();
            TopLevelItemsToAdd = new Dictionary<Guid, TblAppItem>();
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// In top-level mode one pending item per app, with a null category id, so it is inserted
        /// outside every category.
        /// </summary>
        private void HandleTopLevelSelected(TblApp app, bool selected)
        {
            if (selected)
            {
                TopLevelItemsToAdd[app.AppId] = new TblAppItem()
                {
                    App = app,
                    AppId = app.AppId,
                    AppItemCategoryId = null,
                    EntityId = EntityId,
                    EntityType = EntityType
                };
            }
            else
            {
                TopLevelItemsToAdd.Remove(app.AppId);
            }
        }

        /// <summary>
        /// One pending item per selected category. Items from different apps can be pending
        /// together, because category ids are the keys.
        /// </summary>
        private void HandleCategorySelected(TblApp app, TblAppItemCategory category, bool selected)
        {
            if (selected)
            {
                ItemsToAdd[category.AppItemCategoryId] = new TblAppItem()
                {
                    App = app,
                    AppId = app.AppId,
                    AppItemCategoryId = category.AppItemCategoryId,
                    EntityId = EntityId,
                    EntityType = EntityType
                };
            }
            else
            {
                ItemsToAdd.Remove(category.AppItemCategoryId);
            }
        }

        /// <summary>
        /// Inserts the pending items for the current mode. Apps is not reloaded here, so the order
        /// values are worked out from the data loaded when the dialog opened.
        /// </summary>
        private async Task AddItems()
        {
            try
            {
                // Next top-level order: the highest ItemOrder among uncategorized items across all
                // loaded apps, plus one, or 1 when there are none. For example, uncategorized
                // items with orders 2 and 5 make the first insert 6 and the next 7.
                decimal order = Apps.SelectMany(app => app.TblAppItems).Where(item => !item.AppItemCategoryId.HasValue).Any() ? Apps.SelectMany(app => app.TblAppItems).Where(item => !item.AppItemCategoryId.HasValue).Max(i => i.ItemOrder) + 1 : decimal.One;
                var itemsToAdd = TopLevel ? TopLevelItemsToAdd : ItemsToAdd; // Switch to the correct items to add based on the TopLevel flag
                foreach (var itemToAdd in itemsToAdd)
                {
                    // In top-level mode the key is an app id, which matches no category, so
                    // category is null and the top-level branch runs. In category mode the key is
                    // the category id and is found in that app's categories.
                    var category = itemToAdd.Value.App.TblAppItemCategories.FirstOrDefault(cat => cat.AppItemCategoryId == itemToAdd.Key);
                    if (category == null) // No category, so use the running top-level order
                    {
                        // Stores the dialog's Title and Description together with the entity id
                        // and type, then moves the running order on for the next top-level insert.
                        await DbService.Database.MindizeApps.AddAppItemAsync(itemToAdd.Value.AppId, itemToAdd.Value.AppItemCategoryId, Title, Description, EntityId, EntityType, order);
                        order += 1;
                    }
                    else
                    {
                        // Find # of items in the category - add after the max item order
                        var appItems = itemToAdd.Value.App.TblAppItems.Where(i => i.AppItemCategoryId == category.AppItemCategoryId).ToList();
                        // Goes after the category's highest ItemOrder: orders 0, 1 and 3 give 4.
                        // An empty category starts at 0, while the top-level order starts at 1.
                        var categoryOrder = appItems.Any() ? appItems.Max(i => i.ItemOrder) + 1 : 0;
                        await DbService.Database.MindizeApps.AddAppItemAsync(itemToAdd.Value.AppId, itemToAdd.Value.AppItemCategoryId, Title, Description, EntityId, EntityType, categoryOrder);
                    }

                    // Invoked once for each inserted item, inside the loop, so the parent callback
                    // runs after every insert, not once at the end.
                    await OnSubmit.InvokeAsync();
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop. Items inserted before the failure stay, and the
                // error goes to MessageService instead of being rethrown.
                MessageService.ShowError("Unable to add items", e);

            }
        }

        /// <summary>
        /// The dialog is always rendered as shown. Closing it only forwards to OnClose, so the
        /// parent decides when to remove the component. Each fragment method starts its sequence
        /// numbers at 0 because every RenderFragment has its own frame sequence.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "IsDialogShown", true);
            builder.AddComponentParameter(2, "Width", "85%");
            builder.AddComponentParameter(3, "Height", "95%");
            builder.AddComponentParameter(4, "MinHeight", "600px");
            builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync()));
            builder.AddAttribute(6, "Header", new RenderFragment(RenderHeader));
            builder.AddAttribute(7, "Body", new RenderFragment(RenderBody));
            builder.AddAttribute(8, "Footer", new RenderFragment(RenderFooter));
            builder.CloseComponent();
        }

        /// <summary>
        /// Header title from the shared localized resources.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            builder.AddContent(2, L["App.AddToApp"].Value);
            builder.CloseElement();
        }

        /// <summary>
        /// Until Ready is set, only the loading indicator is drawn and the method returns before
        /// the form is built.
        /// </summary>
        private void RenderBody(RenderTreeBuilder builder)
        {
            if (!Ready)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-w-full tw-h-full tw-flex tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(2);
                builder.AddComponentParameter(3, "Text", L["Status.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-y-auto");

            // The title input is disabled, but its ValueChanged callback still writes back into
            // Title.
            builder.OpenComponent<ValdetorSimpleInputText>(6);
            builder.AddComponentParameter(7, "disabled", true);
            builder.AddComponentParameter(8, "LabelText", L["Label.Title"].Value);
            builder.AddComponentParameter(9, "Value", Title);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Title = value; }));
            builder.CloseComponent();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-h-32");
            // Editable description. Whatever is typed here is the description AddItems saves.
            builder.OpenComponent<ValdetorSimpleInputTextArea>(13);
            builder.AddComponentParameter(14, "FullHeight", true);
            builder.AddComponentParameter(15, "LabelText", L["Label.Description"].Value);
            builder.AddComponentParameter(16, "Value", Description);
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Description = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "tw-flex tw-items-start tw-justify-between tw-space-x-8");
            builder.OpenElement(20, "div");
            builder.AddContent(21, L["App.SelectAnApp"].Value);
            builder.CloseElement();
            // This checkbox drives two callbacks: ValueChanged sets TopLevel, and OnValueChanged
            // clears both pending selections through HandleTopLevelChange.
            builder.OpenComponent<ValdetorSimpleInputCheckbox>(22);
            builder.AddComponentParameter(23, "LabelText", L["App.TopLevel"].Value);
            builder.AddComponentParameter(24, "OnValueChanged", EventCallback.Factory.Create<bool>(this, HandleTopLevelChange));
            builder.AddComponentParameter(25, "Value", TopLevel);
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { TopLevel = value; }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex-1 tw-flex tw-overflow-hidden");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-w-full tw-h-full tw-overflow-hidden");
            if (Apps != null)
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-rounded-lg tw-divide-y tw-border tw-overflow-hidden tw-shadow-inner");
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "tw-w-full tw-flex tw-flex-col tw-divide-y tw-font-Poppins tw-rounded-lg tw-bg-background tw-overflow-y-auto");
                // Virtualize renders only the apps in view. Each app's row, with its nested
                // category and item rows, forms one virtualized entry, so entries differ in
                // height.
                builder.OpenComponent<Virtualize<TblApp>>(35);
                builder.AddComponentParameter(36, "Items", Apps);
                builder.AddAttribute(37, "ChildContent", new RenderFragment<TblApp>(app => appBuilder => RenderAppRow(appBuilder, app)));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "tw-h-full tw-w-full tw-space-x-2 tw-flex tw-items-center tw-shadow-inner tw-justify-center tw-text-primary tw-bg-background tw-rounded-xl tw-border tw-font-Poppins tw-font-semibold");
                builder.AddContent(40, L["Label.DataNA"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// In top-level mode each app row gets a checkbox and the method returns before drawing
        /// categories. Otherwise the app row has no checkbox, and each category row gets one,
        /// followed by its items listed read-only with a type icon.
        /// </summary>
        private void RenderAppRow(RenderTreeBuilder builder, TblApp app)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", RowClass);
            builder.AddAttribute(2, "style", RowStyle);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-space-x-4");
            if (TopLevel)
            {
                builder.OpenComponent<ValdetorSimpleInputCheckbox>(5);
                // The lambda captures this app, so each row's checkbox updates its own entry in
                // TopLevelItemsToAdd.
                builder.AddComponentParameter(6, "OnValueChanged", EventCallback.Factory.Create<bool>(this, selected => HandleTopLevelSelected(app, selected)));
                builder.CloseComponent();
            }
            builder.AddMarkupContent(7, AppIcon);
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", NameClass);
            builder.AddContent(10, app.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddContent(12, app.Description);
            builder.CloseElement();
            builder.OpenElement(13, "div");
            builder.AddContent(14, GetCategoryCount(app));
            builder.CloseElement();
            builder.CloseElement();

            if (TopLevel)
            {
                return;
            }

            foreach (var category in GetAppCategories(app))
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", RowClass);
                builder.AddAttribute(17, "style", RowStyle);
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-flex tw-items-center tw-space-x-4 tw-pl-8");
                builder.OpenComponent<ValdetorSimpleInputCheckbox>(20);
                // Captures both app and category, because the pending item needs the app, and the
                // category id is its key.
                builder.AddComponentParameter(21, "OnValueChanged", EventCallback.Factory.Create<bool>(this, selected => HandleCategorySelected(app, category, selected)));
                builder.CloseComponent();
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", NameClass);
                builder.AddContent(24, category.Title);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(25, "div");
                builder.AddContent(26, category.Description);
                builder.CloseElement();
                builder.OpenElement(27, "div");
                builder.AddContent(28, GetCategoryItemCount(app, category));
                builder.CloseElement();
                builder.CloseElement();

                foreach (var item in GetCategoryItems(app, category))
                {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", RowClass);
                    builder.AddAttribute(31, "style", RowStyle);
                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "tw-flex tw-items-center tw-space-x-4 tw-pl-16");
                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "tw-shrink-0");
                    // Dashboards are checked for the AI type, which can mean a database lookup the
                    // first time an item is drawn. Pages get the page icon, and anything else gets
                    // the empty placeholder.
                    var itemType = GetEntityType(item.EntityType);
                    if (itemType == Repositories.EntityType.Dashboard)
                    {
                        if (IsAiDashboard(item))
                        {
                            builder.AddMarkupContent(36, AiDashboardIcon);
                        }
                        else
                        {
                            builder.AddMarkupContent(37, DashboardIcon);
                        }
                    }
                    else if (itemType == Repositories.EntityType.Page)
                    {
                        builder.AddMarkupContent(38, PageIcon);
                    }
                    else
                    {
                        builder.AddMarkupContent(39, EmptyIcon);
                    }
                    builder.CloseElement();
                    builder.OpenElement(40, "div");
                    builder.AddAttribute(41, "class", NameClass);
                    builder.AddContent(42, item.Title);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(43, "div");
                    builder.AddContent(44, item.Description);
                    builder.CloseElement();
                    // Empty cell filling the third grid column, so item rows keep the same
                    // three-column layout as app and category rows.
                    builder.AddMarkupContent(45, "<div></div>");
                    builder.CloseElement();
                }
            }
        }

        /// <summary>
        /// Close forwards to OnClose, and Add runs AddItems. AddItems does not close the dialog
        /// itself; it only calls OnSubmit after each insert.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");

            builder.OpenComponent<SuperButton>(2);
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync()));
            builder.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
            builder.AddComponentParameter(5, "ButtonClassColor", "danger");
            builder.AddAttribute(6, "ChildContent", new RenderFragment(content => content.AddContent(0, L["Action.Close"].Value)));
            builder.CloseComponent();

            builder.OpenComponent<SuperButton>(7);
            builder.AddComponentParameter(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddItems));
            builder.AddAttribute(9, "ChildContent", new RenderFragment(content => content.AddContent(0, L["App.Add"].Value)));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
