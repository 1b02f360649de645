/*
 * Drives a panel that lists the process variants of a case view, lets the user filter and select
 * them, and reports the selection to its parent through event callbacks. On initialization the
 * variants are computed from CaseView and the starting panel type is recorded; after the first
 * render the filter is applied and either the given variant strings or the top N variants by case
 * count are selected. Selection routes (clicks, select all, clear, explicit lists) pass through
 * SetFilteredItemsFromVariants, which raises OnSelected, falls back to the top N in default mode,
 * or skips the very first notification. A second "slider" mode only relays activity and edge
 * percentages, restoring their initial values on reset. Dialogs for variant data and the variant
 * editor are opened by publishing events on the session bus.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Logging;
using valdetor.ComponentBus;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.Shared.Events;
using valdetor.Shared.Extensions;
using valdetor.Shared.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.BlockViews.CommonViews.Process
{
    public partial class ValdetorProcessMapVariantSelectionPanel : ComponentBase
    {
        /// <summary>
        /// Read only through null-conditional access here: its settings decide the starting panel
        /// type, and a loaded-state of false blocks click selection.
        /// </summary>
        [CascadingParameter] public ValdetorProcessMap ProcessMap { get; set; }
        [Parameter] public SuperCaseView CaseView { get; set; }

        [Parameter] public RenderFragment FooterContent { get; set; }

        /// <summary>
        /// Receives the current selection together with DefaultMode, so the parent can tell an
        /// automatic top-N pick from a user choice.
        /// </summary>
        [Parameter] public EventCallback<(List<VariantInfo> selectedItems, bool defaultMode)> OnSelected { get; set; }

        [Parameter] public EventCallback<string> OnNoSavedVariantsFound { get; set; }

        [Parameter] public EventCallback SetNoData { get; set; }

        [Parameter] public EventCallback<string> OnUpdateVariantSelectionMessage { get; set; }

        [Parameter] public EventCallback<float> OnActivityPercentageChanged { get; set; }

        [Parameter] public EventCallback<float> OnEdgePercentageChanged { get; set; }

        [Parameter] public EventCallback<bool> OnVariantPanelToggled { get; set; }

        [Parameter] public EventCallback<bool> OnPanelTypeChanged { get; set; }

        [Parameter] public EventCallback<VariantFilterEnum> OnVariantFilterChanged { get; set; }

        [Parameter] public Guid InvestigationId { get; set; }

        [Inject] public ISessionBus SessionBus { get; set; }

        [Inject] public MessageService MessageService { get; set; }

        [Inject] public ILogger<ValdetorProcessMapVariantSelectionPanel> Log { get; set; }

        [Parameter] public bool ShowVariantPanel { get; set; } = false;
        [Parameter] public bool HideControls { get; set; } = false;
        [Parameter] public int TopVariantCount { get; set; }
        /// <summary>
        /// Variant strings matched by exact equality against VariantInfo.Variant; null means no
        /// explicit selection and puts the panel in default mode.
        /// </summary>
        [Parameter] public List<string> InitialSelectedVariants { get; set; } = null;

        /// <summary>
        /// Every variant computed from CaseView; stays null when CaseView is null.
        /// </summary>
        public List<VariantInfo> VariantItems { get; set; }

        /// <summary>
        /// The subset of VariantItems passing the current VariantFilter; shift-click indexes,
        /// select-all and top-N all work on this list, not on VariantItems.
        /// </summary>
        public List<VariantInfo> FilteredVariantItems { get; set; }

        /// <summary>
        /// True for a single render pass during a filter change and false otherwise.
        /// </summary>
        public bool RefreshVariantList { get; private set; } = false;

        public List<VariantInfo> SelectedItems { get; private set; }

        /// <summary>
        /// Holds every value of the enum, in declaration order.
        /// </summary>
        public List<VariantFilterEnum> ValidVariantFilters { get; private set; } = Enum.GetValues<VariantFilterEnum>().ToList();

        [Parameter] public VariantFilterEnum VariantFilter { get; set; }

        public bool ShowPanel { get; set; } = false;

        public bool ControlsHidden { get; set; }

        public string CurrentPanelType { get; set; }

        /// <summary>
        /// True when no initial selection was given; any click clears it and a variant-panel Reset
        /// sets it again.
        /// </summary>
        public bool DefaultMode { get; private set; }

        [Parameter]
        public float ActivityPercentage { get; set; }

        [Parameter]
        public float EdgePercentage { get; set; }

        /// <summary>
        /// Working slider values and, below, the defaults captured from the parameters at
        /// initialization; only Reset copies the defaults back.
        /// </summary>
        private float activityPercentage { get; set; }

        private float defaultActivityPercentage { get; set; }

        private float edgePercentage { get; set; }

        private float defaultEdgePercentage { get; set; }

        public Virtualize<VariantInfo> FilteredVariantItemsRef { get; set; }

        /// <summary>
        /// Set on the first render so the selection made there does not raise OnSelected;
        /// SetFilteredItemsFromVariants clears it.
        /// </summary>
        public bool FirstRender { get; private set; } = false;

        /// <summary>
        /// Only prepares state and the panel type; the actual selection waits until
        /// OnAfterRenderAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            activityPercentage = defaultActivityPercentage = ActivityPercentage;
            edgePercentage = defaultEdgePercentage = EdgePercentage;

            ControlsHidden = false;
            if (this.HideControls)
            {
                ControlsHidden = true;
            }

            if (SelectedItems == null)
            {
                SelectedItems = new List<VariantInfo>();
            }

            if (FilteredVariantItems == null)
            {
                FilteredVariantItems = new List<VariantInfo>();
            }

            // Without a case view there are no variants, so VariantItems and CurrentPanelType
            // remain null.
            if (CaseView == null)
            {
                return;
            }

            var variantResults = new CalculatorCaseFrequencyByVariant().Calculate(CaseView);

            VariantItems = variantResults.Variants.ToList();

            SetPanelMode();

            // triggerCallback is false, so only CurrentPanelType is stored and no callback or
            // selection runs yet.
            if (this.ProcessMap?.ProcessMapSettings?.UseSliders == true)
            {
                await this.SwitchPanels( "slider", false );
            }
            else
            {
                await SwitchPanels("variant", false);
            }

            // Always notifies the parent of the starting visibility, even when it is false.
            await this.ToggleVariantPanel(this.ShowVariantPanel);
        }

        private void SetPanelMode()
        {
            if (this.InitialSelectedVariants == null)
            {
                this.DefaultMode = true;
            }
            else
            {
                this.DefaultMode = false;
            }
        }

        /// <summary>
        /// Order matters: the filter must fill FilteredVariantItems before SelectVariants, because
        /// the top-N fallback picks from that list.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                this.FirstRender = true;
                await HandleVariantFilterChanged(this.VariantFilter);
                await this.SelectVariants(this.InitialSelectedVariants);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// A non-null list is resolved to VariantInfo objects; unknown strings are dropped. A null
        /// list selects the top N instead.
        /// </summary>
        private async Task SelectVariants(List<string> selectedVariants)
        {
            if (selectedVariants != null)
            {
                // Convert selected variants to their correct pairs for selection.
                var selectedItems = selectedVariants
                    .Select(variantString => new
                    {
                        item = VariantItems?.FirstOrDefault(x => x.Variant == variantString)
                    })
                    .Where(a => a.item != null)
                    .Select(a => a.item).ToList();


                // If an explicit selection matched nothing, Reset restores the default view for
                // the current panel type.
                if (!this.DefaultMode && !selectedItems.Any())
                {
                    await this.Reset();
                }
                else
                {
                    var message = $"{selectedItems?.Count} of {VariantItems?.Count} Variants";

                    await OnUpdateVariantSelectionMessage.InvokeAsync(message);
                }


                // Runs even after Reset, so the matched (possibly empty) list still goes through
                // Select.
                await Select(selectedItems?.ToList(), false);
                return;
            }

            // Select Top N when no selection has been provided
            await SelectDefaultTopNVariants();
        }

        /// <summary>
        /// Does nothing when CaseView is missing or has no rows; otherwise selects the top N, or an
        /// empty selection via SetNoData when no filtered items exist or TopVariantCount is not
        /// positive.
        /// </summary>
        private async Task SelectDefaultTopNVariants()
        {
            if (CaseView != null && CaseView.Rows.Count > 0)
            {
                if (FilteredVariantItems != null && FilteredVariantItems.Any())
                {
                    // Select Top N
                    if ((TopVariantCount > 0))
                    {
                        // Example: TopVariantCount 2 and counts 10, 50, 20 give the variants with
                        // 50 and 20.
                        var firstNVariants = FilteredVariantItems.OrderByDescending(x => x.Count).Take(TopVariantCount).ToList();

                        // The total is the unfiltered VariantItems count, so with a filter active
                        // it can exceed the number of listed variants.
                        var message = $"Top {TopVariantCount} of {VariantItems?.Count} Variants";

                        await OnUpdateVariantSelectionMessage.InvokeAsync(message);

                        await Select(firstNVariants.ToList(), false);
                        return;
                    }

                }
                // Nothing is valid, so clear everything.
                await Select(null, true);
            }
        }

        /// <summary>
        /// Mouse-driven selection: shift extends a range, ctrl toggles one item, a plain click
        /// leaves only the clicked item selected.
        /// </summary>
        public async Task Select(MouseEventArgs e, VariantInfo item)
        {
            // A null ProcessMap compares unequal to false, so selection proceeds when no map is
            // cascaded.
            if (ProcessMap?.MapLoaded == false)
            {
                return;
            }
            // Any click leaves default mode, so an empty result is reported rather than replaced
            // by the top N.
            this.DefaultMode = false;
            try
            {
                if (SelectedItems is null)
                {
                    SelectedItems = new List<VariantInfo>();
                }

                if (this.FilteredVariantItems == null)
                {
                    this.FilteredVariantItems = new List<VariantInfo>();
                }

                // With no variants at all the selection is emptied and still pushed to the parent.
                if (VariantItems == null)
                {
                    // Temporary for the Count
                    SelectedItems = new List<VariantInfo>();
                    await this.SetFilteredItemsFromVariants(SelectedItems);
                    return;
                }

                // With no prior selection a shift-click adds nothing, because the ctrl and plain
                // branches both require shift to be up.
                if (e.ShiftKey && item != null)
                {
                    // Indexes are positions in FilteredVariantItems, the list shown. Example: with
                    // indexes 2 and 4 selected, clicking 7 selects 2..7, clicking 0 selects 0..4,
                    // and clicking 3 selects 3..4.
                    var targetIndex = FilteredVariantItems.IndexOf(item);

                    if (SelectedItems.Any())
                    {
                        var minIndex = SelectedItems
                            .Select(x => FilteredVariantItems.IndexOf(x))
                            .Min();

                        var maxIndex = SelectedItems
                            .Select(x => FilteredVariantItems.IndexOf(x))
                            .Max();

                        // The range is rebuilt from scratch between the boundaries found above.
                        SelectedItems.Clear();

                        // Clicking item below the selected item = select everything from target item up to the nearest selected item
                        if (targetIndex > minIndex && targetIndex > maxIndex)
                        {
                            for (var i = minIndex; i < targetIndex + 1; i++)
                            {
                                SelectedItems.Add(FilteredVariantItems.ElementAt(i));
                            }
                        }

                        // Clicking item above the selected item = select everything up to the min index
                        if (targetIndex < minIndex && targetIndex < maxIndex)
                        {
                            for (var i = targetIndex; i < maxIndex + 1; i++)
                            {
                                SelectedItems.Add(FilteredVariantItems.ElementAt(i));
                            }
                        }

                        // Clicking item inbetween (but not on) existing selections => select node and up/down to the nearest boundaries
                        if (targetIndex > minIndex && targetIndex < maxIndex)
                        {
                            for (var i = targetIndex; i < maxIndex + 1; i++)
                            {
                                SelectedItems.Add(FilteredVariantItems.ElementAt(i));
                            }
                        }
                    }
                }

                // CTRL Multiselection
                if (e.CtrlKey && !e.ShiftKey)
                {
                    // Ctrl toggles membership, so ctrl-clicking a selected item removes it.
                    if (SelectedItems.Contains(item))
                    {
                        SelectedItems.Remove(item);
                    }
                    else
                    {
                        SelectedItems.Add(item);
                    }
                }

                // SIMPLE Selection, nothing pressed
                if (!e.CtrlKey && !e.ShiftKey)
                {
                    SelectedItems.Clear();

                    if (SelectedItems.Contains(item))
                    {
                        SelectedItems.Remove(item);
                    }
                    else
                    {
                        SelectedItems.Add(item);
                    }
                }

                // Reports the outcome of whichever branch ran.
                await this.SetFilteredItemsFromVariants(SelectedItems);


            }
            catch (Exception exception)
            {
                // Errors are shown to the user rather than rethrown.
                MessageService?.ShowError(exception.Message);
            }
        }

        /// <summary>
        /// Replaces SelectedItems with a new list holding the given items, so later changes to the
        /// caller's list do not affect it.
        /// </summary>
        public async Task Select(List<VariantInfo> items, bool disableCallback = false)
        {
            SelectedItems = new List<VariantInfo>();

            if (items != null && items.Any())
            {
                SelectedItems.AddRange(items);
            }

            // With disableCallback true, a non-empty selection is stored silently and only an
            // empty one raises SetNoData.
            if (disableCallback == false)
            {
                await this.SetFilteredItemsFromVariants(SelectedItems);
            }
            else
            {
                // An empty result tells the parent there is nothing to show.
                if (SelectedItems?.Any() != true)
                {
                        await SetNoData.InvokeAsync();
                }
            }
        }

        /// <summary>
        /// Selects only the variants visible under the current filter.
        /// </summary>
        public async Task SelectAll()
        {
            if (VariantItems is null)
            {
                this.SelectedItems = new List<VariantInfo>();
                await this.SetFilteredItemsFromVariants(SelectedItems);
                return;
            }

            // Copied with ToList so later edits to SelectedItems leave FilteredVariantItems
            // intact.
            this.SelectedItems = this.FilteredVariantItems.ToList();
            await this.SetFilteredItemsFromVariants(SelectedItems);
        }

        public async Task ClearAll( bool disableCallback = false)
        {
            SelectedItems?.Clear();
            // In default mode the empty list triggers the top-N fallback instead of an empty
            // OnSelected.
            await this.SetFilteredItemsFromVariants(SelectedItems);
        }

        /// <summary>
        /// Re-filters, tells the parent the new filter, then replaces the selection with the top N
        /// of the new list.
        /// </summary>
        private async Task HandleVariantSeverityFilterChanged(VariantFilterEnum args)
        {
            await HandleVariantFilterChanged(args);

            await OnVariantFilterChanged.InvokeAsync(args);

            await SelectDefaultTopNVariants();
        }

        /// <summary>
        /// Applies the filter and forces two renders, first with RefreshVariantList true, then
        /// false.
        /// </summary>
        private async Task HandleVariantFilterChanged(VariantFilterEnum args)
        {
            this.VariantFilter = args;

            FilteredVariantItems = ExecuteVariantFilter(VariantFilter, VariantItems);

            RefreshVariantList = true;

            // The short delays yield so each flag value gets its own render pass.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

            RefreshVariantList = false;

            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Variants without a sample case are excluded by every filter except the default.
        /// </summary>
        private static List<VariantInfo> ExecuteVariantFilter(VariantFilterEnum variantFilter, List<VariantInfo> variantList)
        {
            switch (variantFilter)
            {
                case VariantFilterEnum.ConformanceIssues:
                    return variantList.Where(v => v.SampleCase != null && v.SampleCase.ConformanceIssueCount > 0).ToList();
                case VariantFilterEnum.NoConformancesIssues:
                    return variantList.Where(v => v.SampleCase != null && v.SampleCase.GetConformanceIssues().Count() == 0).ToList();
                case VariantFilterEnum.SeverityHigh:
                    // Severity comes from a calculated column on the sample case, compared
                    // case-insensitively, so "HIGH" matches.
                    return variantList.Where(v => v.SampleCase != null && string.Equals(((SuperRow)v.SampleCase).GetValue("~calc~ConformanceIssueSeverity"), "High", StringComparison.OrdinalIgnoreCase)).ToList();
                case VariantFilterEnum.SeverityMedium:
                    return variantList.Where(v => v.SampleCase != null && string.Equals(((SuperRow)v.SampleCase).GetValue("~calc~ConformanceIssueSeverity"), "Medium", StringComparison.OrdinalIgnoreCase)).ToList();
                case VariantFilterEnum.SeverityLow:
                    return variantList.Where(v => v.SampleCase != null && string.Equals(((SuperRow)v.SampleCase).GetValue("~calc~ConformanceIssueSeverity"), "Low", StringComparison.OrdinalIgnoreCase)).ToList();
                default:
                    // Returns the input list itself, so FilteredVariantItems then shares the
                    // VariantItems list object.
                    return variantList;
            }
        }

        /// <summary>
        /// Despite the name, it sets no list; it only decides whether and how the selection is
        /// reported.
        /// </summary>
        public async Task SetFilteredItemsFromVariants(List<VariantInfo> selectedVariants)
        {
            if (DefaultMode == true)
            {
                // A null list makes this lifted comparison false, so only a non-null empty list
                // falls back to the top N.
                if (selectedVariants?.Count < 1)
                {
                    await SelectDefaultTopNVariants();
                    return;
                }
            }

            if (!FirstRender)
            {
                await OnSelected.InvokeAsync( (selectedVariants, DefaultMode) );
            }
            else
            {
                // The selection made during the first render is swallowed once here.
                FirstRender = false;
            }
        }

        public void ShowVariantData(VariantInfo variant)
        {
            try
            {
                var filterSelectedVariant = new FilterSelectedVariant()
                {
                    Variant = variant.Variant,
                };

                // Restricts the sample case's log case view to cases of this variant.
                var caseView = filterSelectedVariant.Filter(variant?.SampleCase?.GetLog()?.CaseView);

                // The dialog is opened through the session bus, tagged with this panel's
                // InvestigationId.
                SessionBus?.Publish(new ShowDataDialogEvent()
                {
                    CaseView = caseView,
                    InvestigationId = InvestigationId
                });

            }
            catch (Exception exception)
            {
                this.MessageService?.ShowError(exception);
            }
        }

        /// <summary>
        /// A value sets the visibility, null flips it; the parent is notified either way.
        /// </summary>
        public async Task ToggleVariantPanel(bool? initalState = null)
        {
            if (initalState != null)
            {
                ShowPanel = initalState.Value;
            }
            else
            {
                ShowPanel = !ShowPanel;
            }

            await OnVariantPanelToggled.InvokeAsync(ShowPanel);
        }

        /// <summary>
        /// Panel types are compared lowercased; values other than "slider" and "variant" are stored
        /// but trigger nothing.
        /// </summary>
        public async Task SwitchPanels(string panelType, bool triggerCallback = true)
        {
            CurrentPanelType = panelType.ToLower();

            switch (CurrentPanelType)
            {
                case "slider":
                    if (triggerCallback)
                    {
                        await OnPanelTypeChanged.InvokeAsync(true);
                    }
                    break;
                case "variant":
                    if (triggerCallback)
                    {
                        await OnPanelTypeChanged.InvokeAsync(false);
                        // Switching back to the variant list reapplies the initial selection, or
                        // the top N when none was given.
                        await SelectVariants(this.InitialSelectedVariants);
                    }                
                    break;
            }
        }

        /// <summary>
        /// Compares against the lowercased CurrentPanelType, so callers must pass lowercase names
        /// to get the active class.
        /// </summary>
        public string GetPanelClass(string panelType)
        {
            if (panelType == CurrentPanelType)
            {
                return "tw-bg-primary";
            }
            return "tw-bg-background tw-text-headertext";
        }

        /// <summary>
        /// Re-renders only when a variant with the same Variant string is currently listed.
        /// </summary>
        public async Task UpdatePanel(VariantInfo variant)
        {
            if (FilteredVariantItems?.FirstOrDefault(x => x.Variant == variant.Variant) != null)
            {
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Publishes the editor request with the sample case's full variant string, its log and
        /// that log's dataset id.
        /// </summary>
        public void ShowVariantEditor(VariantInfo variant)
        {
            try
            {
                var log = variant.SampleCase?.GetLog();

                SessionBus?.Publish(new OpenVariantEditorDialogEvent {
                    VariantFullString = variant.SampleCase?.VariantFullString,
                    Log = log,
                    DatasetId = log.DatasetId
                    });

            }
            catch (Exception exception)
            {
                this.MessageService?.ShowError(exception);
            }
        }

        /// <summary>
        /// Behaviour depends on the active panel: variant mode returns to the top N, slider mode to
        /// the initial percentages, any other type does nothing.
        /// </summary>
        public async Task Reset()
        {
            if (this.CurrentPanelType == "variant")
            {
                this.DefaultMode = true;
                await SelectDefaultTopNVariants();
            }
            else if (this.CurrentPanelType == "slider" )
            {
                ProcessMapLayoutWorker.GetDefaultSliderValues(this.CaseView);

                // Restores the values captured in OnInitializedAsync, then reports activity before
                // edge.
                activityPercentage = this.defaultActivityPercentage;
                edgePercentage = this.defaultEdgePercentage;

                await HandleActivityPercentageChanged();
                await HandleEdgePercentageChanged();
            }
        }

        private async Task HandleActivityPercentageChanged()
        {
            await this.OnActivityPercentageChanged.InvokeAsync(activityPercentage);
        }

        private async Task HandleEdgePercentageChanged()
        {
            await this.OnEdgePercentageChanged.InvokeAsync(edgePercentage);
        }

        /// <summary>
        /// The active panel gets the primary background; others only the header text color.
        /// </summary>
        private string GenerateActivePanelClass(string panelType)
        {
            if (this.CurrentPanelType != panelType)
            {
                return "tw-text-headertext";
            }
            return " tw-bg-primary ";
        }

    }

}
