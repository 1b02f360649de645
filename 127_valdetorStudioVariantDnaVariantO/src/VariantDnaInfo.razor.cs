using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using valdetor.ComponentBus;
using valdetor.Engine.Model.Super;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Calculators.Variants;
using valdetor.Engine.FilterAndCalculator.Filter.Variant;
using valdetor.Shared.Services;
using valdetor.Shared.Events;
using valdetor.Shared.Components.VariantList;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Super.Components;
using MessageService = valdetor.Shared.Services.MessageService;

namespace valdetor.Studio.VariantDna.VariantOverview
{
    /// <summary>
    /// Component to display the Variant DNA with a list of all variants using unified Variant List component
    /// </summary>
    public partial class VariantDnaInfo : ComponentBase, IDisposable
    {
        #region Private Properties

        [Inject]
        public ISessionBus? SessionBus { get; set; }

        [Inject]
        public MessageService? MessageService { get; set; }

        [Inject]
        private ILogger<VariantDnaInfo> Log { get; set; } = null!;

        [Inject]
        private IPerformanceTracker? PerfTracker { get; set; }

        private List<VariantInfo>? Variants { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// The SuperCaseView object containing our data
        /// </summary>
        [Parameter]
        public SuperCaseView? CaseView { get; set; }

        /// <summary>
        /// When true, disables all editing functionality (edit button, variant actions, activity click, etc.)
        /// Used for Variant Analysis Dashboard which has its own edit panel flow
        /// </summary>
        [Parameter]
        public bool DisableEdits { get; set; } = false;

        /// <summary>
        /// When true, hides the controls row (Remove stutter, Activity Names toggles)
        /// Used for Variant Analysis Dashboard Organization tab where controls are not needed
        /// </summary>
        [Parameter]
        public bool HideControls { get; set; } = false;

        [Inject]
        public required SharedComponentData ComponentData { get; set; }

        public List<SuperVariantInfo>? SuperVariants { get; set; }

        /// <summary>
        /// Indicates whether data is currently being loaded
        /// </summary>
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Controls whether to show activity names in the dot visualization
        /// </summary>
        public bool ShowActivityName { get; private set; }

        /// <summary>
        /// Controls whether to remove consecutive duplicate (stutter) activities
        /// </summary>
        public bool RemoveStutter { get; private set; } = false;

        /// <summary>
        /// List of subscription IDs for unsubscribing on disposal
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; }

        /// <summary>
        /// Cached ActivityInfoList for the current log
        /// </summary>
        private SuperActivityInfoList? ActivityInfoList { get; set; }

        /// <summary>
        /// List of activities that are present in the log
        /// </summary>
        public List<string> ActivityList { get; private set; } = new List<string>();

        /// <summary>
        /// Dictionary that maps activities to their assigned colors
        /// </summary>
        public Dictionary<string, Color> ActivityColors { get; private set; } = new Dictionary<string, Color>();

        /// <summary>
        /// Container ID for context menu functionality
        /// </summary>
        public string ContainerId { get; set; } = null!;

        #endregion

        #region Computed Properties

        /// <summary>
        /// Converts VariantInfo to unified VariantListItem format
        /// </summary>
        public List<VariantListItem> VariantListItems => ConvertToVariantListItems();

        #endregion


        #region Lifecycle Methods

        protected override void OnInitialized()
        {
            // A new Guid per instance keeps the element id unique when several of these components
            // are on one page.
            ContainerId = $"variant-dna-container-{Guid.NewGuid()}";

            IsLoading = true;

            // Initialize control settings
            ShowActivityName = true;
            RemoveStutter = false;

            // Start performance tracking
            PerfTracker?.StartTracking(this, "VariantDNA");

            if (SessionBus != null)
            {
                // Ids are only kept when a bus is injected. Otherwise SubscriptionIds stays null,
                // and Dispose checks for that.
                SubscriptionIds = new List<Guid>
                {
                    SessionBus.Subscribe<UpdateActivityInfoEvent>(async x => await HandleUpdateActivityInfoEvent(x)),
                    SessionBus.Subscribe<UpdateActivityInfoWizardEvent>(async x => await HandleUpdateActivityInfoEvent(x)),
                    SessionBus.Subscribe<UpdateVariantInfoEvent>(async x => await HandleVariantInfoUpdateEvent(x))
                };
            }
        }

        private async Task HandleVariantInfoUpdateEvent(UpdateVariantInfoEvent x)
        {
            IsLoading = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
            // Re-runs the first-render load path by hand, so variant data, names and colours are
            // all rebuilt from the current log. IsLoading is set first so the spinner shows while
            // this runs.
            await OnAfterRenderAsync(true);
        }

        /// <summary>
        /// Loading waits until after the first render so the spinner can appear first. Everything
        /// below only runs when firstRender is true, either from the framework or from the manual
        /// call on a variant update.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    if (CaseView != null && CaseView.Log != null)
                    {
                        // Load variants
                        var result = new CalculatorCaseFrequencyByVariant().Calculate(CaseView);
                        // Stays null when the calculator returns no variants, and the list then
                        // has no items.
                        Variants = result.Variants?.ToList();
                        SuperVariants = CaseView.Log.VariantInfoList.GetVariantInfoList().ToList();
                        ActivityInfoList = CaseView.Log.ActivityInfoList;
                    }
                    else
                    {
                        // Variants and ActivityInfoList keep their previous values here, and
                        // colours still come from palette positions only.
                        Log?.LogWarning("VariantDnaInfo: CaseView or CaseView.Log is null - cannot load variant data");
                    }

                    // Do heavy computation on background thread
                    await Task.Run(() =>
                    {
                        SetActivityColors();
                    });
                }
                catch (Exception e)
                {
                    Log?.LogError(e, "Error loading variant data in VariantDnaInfo");
                    MessageService?.ShowError("Failed to load variant data", e);
                }

                // Cleared even after an exception so the spinner never stays up. If loading
                // failed, Variants may still be null and the list gets a null item list.
                IsLoading = false;

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // Pairs with StartTracking in OnInitialized and runs on every pass through the
                // load path. With no tracker it awaits a completed task.
                await (PerfTracker?.EndTracking(this) ?? Task.CompletedTask);
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Converts VariantInfo list to unified VariantListItem list
        /// </summary>
        private List<VariantListItem>? ConvertToVariantListItems()
        {
            if (Variants == null)
            {
                return null;
            }

            var items = new List<VariantListItem>();
            // Row numbers start at 1 and follow the order the calculator returned.
            int rowNumber = 1;

            foreach (var variant in Variants)
            {
                var superVariantInfo = GetSuperVariantInfo(variant);

                var item = new VariantListItem
                {
                    RowNumber = rowNumber++,
                    VariantName = !string.IsNullOrEmpty(superVariantInfo?.VariantName)
                        ? superVariantInfo.VariantName
                        : variant.VariantName,
                    VariantId = variant.SampleCase?.VariantFullString,
                    CaseCount = variant.Count,
                    Percentage = variant.Percent * 100, // Convert from decimal to percentage
                    AverageDuration = variant.AverageDuration,
                    Severity = GetSeverity(variant),
                    SampleCase = variant.SampleCase,
                    SourceVariantInfo = variant,
                    ProcessedActivities = GetProcessedActivities(variant.SampleCase)
                };

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Gets the SuperVariantInfo for a given VariantInfo
        /// </summary>
        private SuperVariantInfo? GetSuperVariantInfo(VariantInfo? variant)
        {
            if (variant != null && CaseView != null)
            {
                // Stored variant info is keyed by the sample case's full variant string. With no
                // sample case the key passed is null.
                return CaseView.Log.VariantInfoList.GetVariantInfo(variant.SampleCase?.VariantFullString);
            }
            return null;
        }

        /// <summary>
        /// Gets the display name for an activity from the ActivityInfoList
        /// </summary>
        private string GetActivityDisplayName(string activityName)
        {
            if (CaseView != null)
            {
                // Falls back to the raw activity name when there is no info or its display name is
                // empty.
                var activityInfo = CaseView.Log!.ActivityInfoList.FindInfo(activityName);
                if (activityInfo != null && !string.IsNullOrEmpty(activityInfo.DisplayName))
                {
                    return activityInfo.DisplayName;
                }
            }
            return activityName;
        }

        /// <summary>
        /// Gets processed activities with equal colors from the SuperCaseRow
        /// </summary>
        private ActivityBadgeItem[] GetProcessedActivities(SuperCaseRow? caseRow)
        {
            if (caseRow?.Events == null)
            {
                // An empty array instead of null, so a variant without a sample case shows no
                // steps.
                return Array.Empty<ActivityBadgeItem>();
            }

            // Get activity names from events and process them
            return ActivityBadgeHelpers.ProcessEvents(caseRow.Events, RemoveStutter, ActivityInfoList);
        }

        /// <summary>
        /// Handles activity click to show activity edit dialog
        /// </summary>
        private async Task HandleActivityClick(string activityName)
        {
            if (CaseView?.Log != null && SessionBus != null)
            {
                SessionBus.Publish(new EditActivityInfoEvent
                {
                    Log = CaseView.Log,
                    ActivityName = activityName,
                    DatasetId = CaseView.Log.DatasetId
                });
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Handles edit button click to show variant edit dialog
        /// </summary>
        private async Task HandleEditClick(VariantListItem item)
        {
            try
            {
                if (CaseView != null && CaseView.Log != null && SessionBus != null)
                {
                    SessionBus.Publish(new OpenVariantEditorDialogEvent
                    {
                        VariantFullString = item.VariantId,
                        DatasetId = CaseView.Log.DatasetId,
                        Log = CaseView.Log
                    });
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Handles severity icon click to show conformance issues
        /// </summary>
        private async Task HandleSeverityClick(VariantListItem item)
        {
            var variant = item.SourceVariantInfo;
            if (variant != null)
            {
                var conformanceIssues = variant.SampleCase?.GetConformanceIssues();
                // Published even when there is no sample case, in which case ConformanceIssues is
                // null.
                SessionBus?.Publish(new ShowConformanceIssuesEvent
                {
                    ConformanceIssues = conformanceIssues
                });
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Handles variant name click to filter cases by this variant
        /// </summary>
        private async Task HandleVariantNameClick(VariantListItem item)
        {
            try
            {
                var variant = item.SourceVariantInfo;
                // The filter and the dialog event need the variant, the bus and the case view. Any
                // exception from filtering is shown to the user instead of being thrown to the
                // list.
                if (variant != null && SessionBus != null && CaseView != null)
                {
                    // Create a new filtered CaseView by applying the variant filter
                    var newCaseView = new FilterSelectedVariant { Variant = variant.Variant! }.Filter(CaseView);

                    // Publish event to open the filtered cases dialog
                    SessionBus.Publish(new ShowDataDialogEvent
                    {
                        CaseView = newCaseView
                    });
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }

            await Task.CompletedTask;
        }

        private async Task HandleRemoveStutterChanged(bool value)
        {
            // VariantListItems is rebuilt on every render, so the next render reprocesses all
            // steps with the new stutter setting.
            RemoveStutter = value;
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleShowActivityNamesChanged(bool value)
        {
            ShowActivityName = value;
            await InvokeAsync(StateHasChanged);
        }

        private string GetSeverity(VariantInfo? variantInfo)
        {
            if (variantInfo != null && variantInfo.SampleCase != null)
            {
                // Safely handle the PropertyValue conversion
                string? conformanceSeverity = null;
                // Only a string value counts. A missing or non-string value yields an empty
                // severity.
                if (variantInfo.SampleCase.GetValue("~calc~ConformanceIssueSeverity") is string severityValue)
                {
                    conformanceSeverity = severityValue;
                }

                if (!string.IsNullOrEmpty(conformanceSeverity))
                {
                    // Lowercased for the list, so "High" becomes "high".
                    return conformanceSeverity.ToLower();
                }
            }
            return string.Empty;
        }

        private void SetActivityColors()
        {
            if (CaseView == null)
            {
                return;
            }

            // Get the list of all unique activities
            ActivityList = CaseView.GetAllActivities(false).ToList();

            // Assign distinct colors to activities
            ActivityColors = new Dictionary<string, Color>();

            // Get the number of available distinct colors
            int numColors = ColorHelper.VisuallyDistinctColors.Length;

            // Assign colors to each activity sequentially
            for (int i = 0; i < ActivityList.Count; i++)
            {
                var activity = ActivityList[i];

                // Use modulo to cycle through available colors if there are more activities than colors
                int colorIndex = i % numColors;
                // The palette colour is picked by position and wraps around. With 3 palette
                // colours and 5 activities the indices are 0,1,2,0,1. The palette must not be
                // empty, because a zero modulus throws.
                Color selectedColor = ColorTranslator.FromHtml(ColorHelper.VisuallyDistinctColors[colorIndex]);

                // Look up the activity info in the ActivityInfoList
                SuperActivityInfo? activityInfo = ActivityInfoList?.FindInfo(activity);
                if (activityInfo != null && activityInfo.Color != null)
                {
                    // An activity's own colour always overrides the palette colour. FromHtml
                    // throws on a string it cannot parse, and the caller's catch then reports it.
                    selectedColor = ColorTranslator.FromHtml(activityInfo.Color);
                }

                ActivityColors[activity] = selectedColor;
            }
        }

        #endregion

        #region Event Handlers and Lifecycle

        private async Task HandleUpdateActivityInfoEvent(UpdateActivityInfoEvent e)
        {
            try
            {
                // Clears the colours and renders once without them before they are recomputed.
                // SetActivityColors then replaces the dictionary instead of filling this one.
                ActivityColors.Clear();
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                await Task.Run(() =>
                {
                    SetActivityColors();
                });

                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception exception)
            {
                MessageService?.ShowError(exception);
            }
        }

        private async Task HandleUpdateActivityInfoEvent(UpdateActivityInfoWizardEvent e)
        {
            // The wizard event carries nothing the refresh needs. A fresh empty event is passed
            // because the handler ignores its argument.
            await HandleUpdateActivityInfoEvent(new UpdateActivityInfoEvent());
        }

        public void Dispose()
        {
            // Unsubscribe from all SessionBus subscriptions
            if (SessionBus != null && SubscriptionIds != null)
            {
                // Stops the bus from calling handlers on a disposed component.
                SubscriptionIds.ForEach(id => SessionBus.Unsubscribe(id));
            }
        }

        public string GetContainerId() => ContainerId;

        #endregion
    }
}
