/*
 * Shows a dialog that lets the user edit one dashboard filter per investigation and then hands
 * back the investigations whose filters changed. After the first render, each investigation's main
 * notebook is searched for a dashboard filter block, and one is added if none exists. Each block
 * holding a FilterAnd is stored in SuperFilters and rendered as a SuperFilter editor. Each edit
 * writes the new filter list into that block's FilterAnd and records the block's investigation in
 * InvestigationsWithChanges, which Submit passes to OnSubmit. Close and Submit only raise
 * callbacks; the parent decides when to dismiss the dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.BlockViews.CommonViews.Filter;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.FilterAndCalculator.Filter.Logical;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Components.Dashboard;

public partial class DashboardFilterDialog : ComponentBase
{
    [Parameter]
    public List<ValdetorInvestigation> Investigations { get; set; } = new();
    /// <summary>
    /// Maps each dashboard filter block to its FilterAnd. It is filled once after the first render
    /// and read by RenderBody, so the editor order follows the enumeration order of this
    /// dictionary.
    /// </summary>
    public Dictionary<FilterBlock, FilterAnd> SuperFilters { get; set; } = new();
    /// <summary>
    /// Each investigation appears at most once here, in the order its filter was first edited.
    /// </summary>
    private List<ValdetorInvestigation> InvestigationsWithChanges { get; set; } = new();
    [Inject]
    public required MessageService MessageService { get; set; }
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }
    /// <summary>
    /// Stays false when Investigations is empty, so the body keeps showing the loading indicator in
    /// that case.
    /// </summary>
    public bool Ready { get; private set; } = false;

    [Parameter]
    public EventCallback OnClose { get; set; }
    [Parameter]
    public EventCallback<List<ValdetorInvestigation>> OnSubmit { get; set; }

    /// <summary>
    /// Does the setup on the first render only, because it may add blocks to notebooks and must not
    /// run again on later renders.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (this.Investigations.Count == 0)
            {
                return;
            }

            // Add throws if the same FilterBlock object is found for two investigations, and only
            // blocks whose Filter is a FilterAnd are kept.
            SuperFilters = new Dictionary<FilterBlock, FilterAnd>();
            foreach (var investigation in Investigations)
            {
                var filterBlock = GetInvestigationDashboardFilterBlock(investigation);
                // The create path runs only when the lookup returns null, either because there is
                // no matching block or because the matching block is not a FilterBlock.
                filterBlock ??= CreateInvestigationDashboardFilterBlock(investigation);
                if (filterBlock != null)
                {
                    if (filterBlock.Filter is FilterAnd filterAndFilter)
                    {
                        SuperFilters.Add(filterBlock, filterAndFilter);
                    }
                }
            }
            Ready = true;
            // Yields briefly before the re-render request so that the body can switch from the
            // loading indicator to the editors.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Looks up the notebook block by the dashboard filter title and returns it without adding
    /// anything. A matching block that is not a FilterBlock gives null. Any error is shown to the
    /// user and then rethrown.
    /// </summary>
    private FilterBlock? GetInvestigationDashboardFilterBlock(ValdetorInvestigation investigation)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(investigation.MainNotebook);
            var blocks = investigation.MainNotebook.Blocks.Where(x => x.Title == CyraNexConstants.DashboardFiltersBlockName);
            // More than one block with the title is treated as an error instead of choosing one of
            // them.
            if (blocks.Count() > 1)
            {
                throw new InvalidOperationException("Multiple Dashboard blocks found.");
            }
            return blocks.FirstOrDefault() as FilterBlock;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
            throw;
        }
    }

    /// <summary>
    /// Returns an existing dashboard FilterBlock and gives it an empty FilterAnd if its filter is
    /// null. It returns null when a block with the title exists but is not a FilterBlock. Otherwise
    /// it adds a new block to the notebook.
    /// </summary>
    private FilterBlock? CreateInvestigationDashboardFilterBlock(ValdetorInvestigation investigation)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(investigation.MainNotebook);
            var blocks = investigation.MainNotebook.Blocks.Where(x => x.Title == CyraNexConstants.DashboardFiltersBlockName);
            if (blocks.Count() > 1)
            {
                throw new InvalidOperationException("Multiple Dashboard blocks found.");
            }
            if (blocks.FirstOrDefault() is FilterBlock filterBlock)
            {
                if (filterBlock.Filter == null)
                {
                    filterBlock.Filter = new FilterAnd();
                }
                else if (filterBlock.Filter is not FilterAnd)
                {
                    throw new InvalidOperationException("Dashboard block filter is not of type FilterAnd.");
                }
                return filterBlock;
            }
            // Does not replace a block with the title that has another type. The caller then
            // leaves that investigation out of the dialog.
            if (blocks.Any())
            {
                return null;
            }
            // The new block is marked so that it is not saved to the database, and it starts with
            // an empty FilterAnd.
            FilterBlock newFilterBlock = new FilterBlock(CyraNexConstants.DashboardFiltersBlockName, new FilterAnd())
            {
                DontSaveToDatabase = true
            };
            // With execute set to false, the block is added to the notebook without being run.
            investigation.MainNotebook.AddBlock(newFilterBlock, execute: false);
            return newFilterBlock;
        }
        catch (Exception ex)
        {
            MessageService.ShowError(ex);
            throw;
        }
    }

    private async Task CloseDialog()
    {
        await OnClose.InvokeAsync();
    }

    private async Task Submit()
    {
        await OnSubmit.InvokeAsync(InvestigationsWithChanges);
    }

    /// <summary>
    /// Called by a SuperFilter editor on each change. It also copies the list's serialized settings
    /// back into the same FilterAnd through LoadSettingsFromText when they are not blank.
    /// </summary>
    private void UpdateFilterList(FilterBlock filterBlock, SuperFilterList newfilterList)
    {
        if (filterBlock.Filter is FilterAnd andFilter)
        {
            andFilter.FilterList = newfilterList;
            var settingData = newfilterList.SaveSettingsToString();
            if (string.IsNullOrWhiteSpace(settingData))
            {
                andFilter = new FilterAnd();
            }
            else
            {
                andFilter.LoadSettingsFromText(settingData);
            }
            // Blocks with no Investigation are still updated but are not reported on submit, and
            // Contains stops duplicate entries.
            if (filterBlock.Investigation != null)
            {
                if (!InvestigationsWithChanges.Contains(filterBlock.Investigation))
                {
                    InvestigationsWithChanges.Add(filterBlock.Investigation);
                }
            }
        }
    }

    /// <summary>
    /// Sequence numbers are fixed constants shared across the header (7–9), body (11–31) and footer
    /// (33–45) fragments, so new elements need numbers that are not already used.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "IsDialogShown", true);
        builder.AddComponentParameter(2, "Width", "55%");
        builder.AddComponentParameter(3, "Height", "60%");
        builder.AddComponentParameter(4, "HideCloseButton", true);
        builder.AddComponentParameter(5, "OnCloseDialog", EventCallback.Factory.Create(this, CloseDialog));
        builder.AddAttribute(6, "Header", (RenderFragment)RenderHeader);
        // The fragments are passed as method groups and run when SuperDialog renders them, so they
        // read Ready and SuperFilters at that time.
        builder.AddAttribute(10, "Body", (RenderFragment)RenderBody);
        builder.AddAttribute(32, "Footer", (RenderFragment)RenderFooter);
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
        builder.AddContent(9, L["Dashboard.Filter.DashboardFilters"].Value);
        builder.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // Until setup finishes, only the loading indicator is built, using its own sequence range
        // from 28 to 31.
        if (!Ready)
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-h-full tw-w-full tw-flex tw-items-center tw-justify-center");
            builder.OpenComponent<SuperLoadingComponent>(30);
            builder.AddComponentParameter(31, "Text", L["Common.Loading"].Value);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "tw-h-full tw-w-full tw-flex tw-flex-col");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "tw-flex-1 tw-grow tw-w-full tw-h-full tw-flex tw-overflow-y-auto");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-space-y-3");
        if (SuperFilters != null)
        {
            foreach (var entry in SuperFilters)
            {
                var filterBlock = entry.Key;
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tw-w-full tw-flex-col tw-space-y-2");
                // Each editor gets an investigation name heading only when the dialog covers more
                // than one investigation.
                if (Investigations?.Count > 1)
                {
                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "tw-text-headertext tw-font-semibold");
                    builder.AddContent(21, L["Dashboard.Filter.Investigation"].Value);
                    builder.AddContent(22, ":");
                    builder.AddContent(23, " " + filterBlock.Investigation?.Name);
                    builder.CloseElement();
                }
                builder.OpenComponent<SuperFilter>(24);
                builder.AddComponentParameter(25, "CaseView", filterBlock.ParentBlock?.OutputCaseView);
                builder.AddComponentParameter(26, "Filters", entry.Value.FilterList);
                // The lambda captures the block for this loop pass, so each editor's changes go
                // back to its own block.
                builder.AddComponentParameter(27, "OnFiltersChanged",
                    EventCallback.Factory.Create<SuperFilterList>(this, newfilterList => UpdateFilterList(filterBlock, newfilterList)));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The footer holds Close and Submit buttons, and neither one resets the edited filters.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");

        builder.OpenComponent<SuperButton>(35);
        builder.AddComponentParameter(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
        builder.AddComponentParameter(37, "ButtonStyle", ButtonStyle.Outline);
        builder.AddComponentParameter(38, "ButtonClassColor", "danger");
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(content => content.AddContent(40, L["Common.Close"].Value)));
        builder.CloseComponent();

        builder.AddMarkupContent(41, " ");

        builder.OpenComponent<SuperButton>(42);
        // Submits every investigation edited so far, even if an edit put a filter back to its
        // starting state.
        builder.AddComponentParameter(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, L["Common.Submit"].Value)));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
