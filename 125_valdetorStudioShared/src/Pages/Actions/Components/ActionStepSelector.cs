/*
 * Shows a modal dialog that lists action step views, narrowed by a category tab or by search text,
 * and reports which one the user picks. On initialization it takes the factory's mapper list and
 * drops hidden steps. It also drops pre-release steps unless pre-release is enabled, and the "AI
 * Automatic Report" step when the tenant's copilot level is Level_0. It then builds a sorted list
 * of distinct category tabs headed by "All". Tab clicks and searches each rebuild
 * FilteredActionStepViews from the full ActionStepViews list, so the two filters never combine.
 * Clicking a row raises OnViewSelected and then OnClose, while Cancel and the dialog's own close
 * raise only OnClose.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.ActionViews.Steps;
using valdetor.Shared.Components.SearchBar;
using valdetor.Studio.CoPilot;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    public class ActionStepSelector : ComponentBase
    {
        /// <summary>
        /// Shared CSS class string for every step row drawn by BuildActionStepItem.
        /// </summary>
        private const string ActionStepItemClass = "tw-p-4 tw-flex tw-space-x-4  tw-border hover:tw-bg-primary hover:tw-bg-opacity-20 tw-cursor-pointer tw-h-20";

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public ValdetorActionStepViewFactory ViewFactory { get; private set; }

        /// <summary>
        /// The visibility-filtered source list that both tab and search filtering start from; it
        /// can be null, and the handlers and rendering check for that.
        /// </summary>
        public List<ValdetorActionStepViewMapper> ActionStepViews { get; private set; }

        /// <summary>
        /// What the body actually renders: either the same list instance as ActionStepViews or a
        /// new filtered copy.
        /// </summary>
        public List<ValdetorActionStepViewMapper> FilteredActionStepViews { get; private set; }

        public string Title { get; private set; } = "Actions";

        [Parameter] public EventCallback OnClose { get; set; }

        [Parameter] public EventCallback<ValdetorActionStepViewMapper> OnViewSelected { get; set; }

        public string SearchString { get; private set; }
        public List<string> Tabs { get; set; }
        public string CurrentTab { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            // A missing application state counts as pre-release being off.
            var preReleaseEnabled = ApplicationState?.IsPreReleaseEnabled() ?? false;
            // A step survives only if it is not hidden and, when it requires pre-release,
            // pre-release is enabled.
            var views = ViewFactory?.ViewMapperList.Where(x => !x.Hidden && (!x.RequiresPreRelease || preReleaseEnabled)).ToList();
            var tenantLevel = await ApplicationState.GetTenantCopilotLevel();
            if (tenantLevel == CoPilotSettingsEnum.Level_0)
            {
                // The step is matched by exact, case-sensitive display name.
                views = views?.Where(x => x.DisplayName != "AI Automatic Report").ToList();
            }
            ActionStepViews = views;
            FilteredActionStepViews = ActionStepViews;
            // Null categories become the "" tab; for example, categories "Data", null, "Email",
            // "Data" give ["", "Data", "Email"], and then ["All", "", "Data", "Email"] after the
            // insert below.
            Tabs = ActionStepViews?.Select(x => x.Category ?? "").Distinct().OrderBy(x => x).ToList();
            if (Tabs == null)
            {
                Tabs = new List<string>();
            }
            Tabs.Insert(0, "All");
            // Starts with every view shown and the "All" tab highlighted.
            await HandleTabSelection("All");
        }

        private async Task HandleViewSelection(ValdetorActionStepViewMapper viewMapper)
        {
            // The selection callback runs before the close callback, so the parent has the chosen
            // mapper before the dialog is dismissed.
            await OnViewSelected.InvokeAsync(viewMapper);
            await OnClose.InvokeAsync();
        }

        private async Task HandleTabSelection(string tabName)
        {
            // Clearing SearchString also empties the search bar on the next render, because the
            // bar's SearchText parameter is bound to it.
            SearchString = null;
            CurrentTab = tabName;
            // "All" is compared case-insensitively here and in IsCurrentTab, so any casing shows
            // the unfiltered list.
            if (string.Equals(tabName, "all", System.StringComparison.OrdinalIgnoreCase))
            {
                FilteredActionStepViews = ActionStepViews;
            }
            else
            {
                // Steps with a null category are listed under the "" tab.
                FilteredActionStepViews = ActionStepViews?.Where(x => (x.Category ?? "") == tabName)?.ToList();
            }
            // Yields once, then requests a re-render through the component's dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private bool IsCurrentTab(string tabName)
        {
            return string.Equals(CurrentTab, tabName, System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Search always starts from the full list and ignores CurrentTab, so the highlighted tab
        /// can differ from what is shown. A blank or whitespace query restores the full list and
        /// returns early. The EventCallback wiring still re-renders the component after that
        /// return.
        /// </summary>
        public async Task HandleSearch(string args)
        {
            SearchString = args;
            if (ActionStepViews == null)
            {
                // With no views loaded there is nothing to filter, but the query text is still
                // kept.
                return;
            }
            if (string.IsNullOrWhiteSpace(SearchString))
            {
                FilteredActionStepViews = ActionStepViews;
                return;
            }
            // This is a case-insensitive substring match on display name, description or category;
            // for example, "mail" matches a step named "Send Email" or one in category "Email".
            var filteredSteps = ActionStepViews.Where(b => b.DisplayName.Contains(args ?? string.Empty, System.StringComparison.OrdinalIgnoreCase)
               || b.Description.Contains(args ?? string.Empty, System.StringComparison.OrdinalIgnoreCase)
               || (b.Category ?? string.Empty).Contains(args ?? string.Empty, System.StringComparison.OrdinalIgnoreCase)).ToList();
            FilteredActionStepViews = filteredSteps;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed per call site so Blazor's diff can pair up the same
            // elements across renders.
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "80%");
            builder.AddComponentParameter(2, "Height", "85%");
            // The dialog is always open while this component is rendered; dismissal is left to
            // whoever handles OnClose.
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, () => OnClose.InvokeAsync()));
            // Body and Footer are passed as render fragments built from the methods below, so they
            // are rebuilt whenever the dialog renders them.
            builder.AddAttribute(5, "Body", (RenderFragment)BuildBody);
            builder.AddAttribute(6, "Footer", (RenderFragment)BuildFooter);
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-w-full tw-h-full tw-space-y-2");
            builder.AddAttribute(2, "style", "height: calc(100% - 40px);");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-w-full tw-items-center");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-flex-1");
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "tw-font-semibold tw-text-primary tw-text-2xl");
            builder.AddContent(9, Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "tw-w-1/3 tw-min-w-64 tw-h-10");
            builder.OpenComponent<ValdetorSearchBar>(12);
            // Title is "Actions" by default and has a private setter that nothing here changes, so
            // the placeholder reads "Search Actions".
            builder.AddComponentParameter(13, "Placeholder", "Search " + Title);
            builder.AddComponentParameter(14, "OnSearch", EventCallback.Factory.Create<string>(this, HandleSearch));
            builder.AddComponentParameter(15, "ShowSearchButton", true);
            builder.AddComponentParameter(16, "SearchText", SearchString);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-flex tw-flex-col tw-h-full");
            if (Tabs != null)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "tw-flex tw-overflow-auto");
                foreach (var tabName in Tabs)
                {
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "tw-px-6 tw-py-4 tw-font-semibold tw-text-lg tw-text-primary tw-cursor-pointer " + (IsCurrentTab(tabName) ? "tw-border-b-2 tw-border-primary" : ""));
                    // foreach gives each iteration a fresh tabName, so every tab's handler passes
                    // its own name.
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleTabSelection(tabName)));
                    builder.AddContent(24, tabName);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // A null or empty filtered list falls through to the localized "not found" message,
            // which gets Title as its format argument.
            if (FilteredActionStepViews?.Any() ?? false)
            {
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "tw-flex-1 tw-overflow-auto");
                foreach (var item in FilteredActionStepViews)
                {
                    // DevOnly steps are wrapped in an AuthorizeView with the "IsDevelopmentPolicy"
                    // policy. No NotAuthorized fragment is set, so users who fail the policy see
                    // nothing for that step.
                    if (item.DevOnly)
                    {
                        builder.OpenComponent<AuthorizeView>(27);
                        builder.AddComponentParameter(28, "Policy", "IsDevelopmentPolicy");
                        // The authentication context is ignored; the fragment just draws the same
                        // row as a non-DevOnly step.
                        builder.AddAttribute(29, "Authorized", (RenderFragment<AuthenticationState>)(context => itemBuilder => BuildActionStepItem(itemBuilder, item)));
                        builder.CloseComponent();
                    }
                    else
                    {
                        BuildActionStepItem(builder, item);
                    }
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "tw-flex-1 tw-flex tw-justify-center");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "tw-flex tw-justify-center tw-items-center");
                builder.OpenElement(34, "p");
                builder.AddAttribute(35, "class", "tw-font-Poppins tw-text-primary tw-text-2xl");
                builder.AddContent(36, (string)L["Actions.NoItemFound", Title]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws one clickable row with three columns: display name (3/12 width), description
        /// (7/12) and category badge (2/12).
        /// </summary>
        private void BuildActionStepItem(RenderTreeBuilder builder, ValdetorActionStepViewMapper item)
        {
            // The region gives this row its own sequence-number scope, so its 0–19 numbers don't
            // clash with the caller's. This matters whether the row is drawn directly in the body
            // loop or inside the AuthorizeView fragment.
            builder.OpenRegion(100);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", ActionStepItemClass);
            // The lambda captures this row's mapper, so a click hands exactly that mapper to
            // HandleViewSelection.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleViewSelection(item)));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-w-3/12");
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "tw-font-semibold tw-text-lg");
            builder.AddContent(7, item.DisplayName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "tw-flex tw-w-7/12 tw-overflow-hidden");
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "tw-text-bodytext tw-text-justify tw-text-sm");
            builder.AddContent(12, item.Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex tw-w-2/12 tw-justify-end tw-items-center");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-h-8 tw-flex tw-justify-center tw-items-center tw-bg-primary tw-bg-opacity-10 tw-p-2 tw-rounded");
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "tw-text-primary tw-text-sm tw-font-Roboto tw-font-medium");
            // The category is shown as stored, so a null category gives an empty badge even though
            // it is listed under the "" tab.
            builder.AddContent(19, item.Category);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-self-end tw-self");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "tw-bg-background tw-text-primary tw-w-24 tw-h-12 tw-rounded-lg tw-text-sm tw-flex tw-justify-center tw-items-center tw-border tw-border-primary");
            // Cancel closes without raising OnViewSelected, so the parent receives no selection.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
            builder.AddContent(5, (string)L["Action.Cancel"]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
