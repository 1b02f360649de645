/*
 * Lets the user define the expected sequence of activities for a dataset and stores it as an
 * expected-order operator block inside an enrichment notebook. After the first render it loads the
 * dataset's event log. It takes the order either from an ExpectedOrder column in the source data,
 * shown read-only, or from an algorithmic calculation, and then overlays any order already saved
 * in an existing notebook block. The user can enable the step, reorder activities with up/down
 * buttons or reset them; the public SaveAsync writes the operator into a new or existing notebook
 * and persists it through the application state, while DisableFeature removes the block again. The
 * markup is built by hand in BuildRenderTree, switching between a loading view, a read-only view
 * and an editable view.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment;
using valdetor.Shared.Services;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;
using Microsoft.Extensions.Localization;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.SimpleWizard.Steps
{
    /// <summary>
    /// Exposes its status through IsEnabled, IsConfigured, HasValidData, HasChanges and
    /// HasExpectedOrderFromFile, and performs its write through SaveAsync.
    /// </summary>
    public class ExpectedOrderStep : ComponentBase, IWizardStep
    {
        #region Cascading Properties

        /// <summary>
        /// Used only to persist a changed notebook via SaveDatasetNotebook, both on save and on
        /// disable.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        #endregion

        #region Parameters

        /// <summary>
        /// Searched for an existing expected-order block when loading, and receives a newly created
        /// notebook on the first save if none named "Expected Order" exists.
        /// </summary>
        [Parameter]
        public required ValdetorEnrichment Enrichment { get; set; }

        /// <summary>
        /// Resolved through DatasetService to load the event log; if no dataset matches, no
        /// activities are loaded and the list stays empty.
        /// </summary>
        [Parameter]
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Defaults to null!, but rendering reads it only through null-conditional access, so a
        /// missing value renders no description and no reasons.
        /// </summary>
        [Parameter]
        public WizardStepInfo StepInfo { get; set; } = null!;

        /// <summary>
        /// Invoked after a successful save and after a disable, once the notebook has been
        /// persisted.
        /// </summary>
        [Parameter]
        public EventCallback OnSaved { get; set; }

        #endregion

        #region Services

        /// <summary>
        /// Used only to show the error message when SaveAsync fails.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ILogger<ExpectedOrderStep> Logger { get; set; }

        [Inject]
        public required DatasetService DatasetService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        #endregion

        #region State

        /// <summary>
        /// Starts true so the first render shows only the spinner; it is cleared after the
        /// first-render load, even when loading failed, because load errors are caught and logged.
        /// </summary>
        private bool Loading { get; set; } = true;
        /// <summary>
        /// Bound two-way to the enable checkbox. It decides whether the editable list is shown and
        /// whether SaveAsync writes anything; toggling it alone neither saves nor removes a block.
        /// </summary>
        public bool IsEnabled { get; set; } = false;
        /// <summary>
        /// Becomes true when the order comes from the file, when an existing block is found, or
        /// after a successful save; it controls whether the Disable button is rendered.
        /// </summary>
        public bool IsConfigured { get; private set; } = false;

        /// <summary>
        /// True when the log already has an ExpectedOrder column in source data.
        /// In this case the activity sequence is shown read-only and the step is auto-configured.
        /// </summary>
        public bool HasExpectedOrderFromFile { get; private set; } = false;

        /// <summary>
        /// Working order that is rendered and saved. MoveUp and MoveDown mutate it in place, while
        /// loading, merging and reset replace the whole list.
        /// </summary>
        private List<string> Activities { get; set; } = new();
        /// <summary>
        /// Snapshot taken before LoadExistingConfiguration merges in a saved order, so resetting
        /// returns to the file or calculated order rather than to the saved one.
        /// </summary>
        private List<string> OriginalOrder { get; set; } = new();
        /// <summary>
        /// Set when an existing block is found or a new one is created on save; DisableFeature uses
        /// them to remove the block from its notebook.
        /// </summary>
        private ValdetorEnrichmentNotebook? ExistingNotebook { get; set; }
        private EnrichmentBlock? ExistingBlock { get; set; }
        /// <summary>
        /// Chooses the SaveAsync path: true creates and inserts a new block, false replaces the
        /// operator of ExistingBlock.
        /// </summary>
        private bool IsNew { get; set; } = true;

        /// <summary>
        /// True as soon as there is at least one activity; the order itself is not checked.
        /// </summary>
        public bool HasValidData => Activities.Any();

        /// <summary>
        /// Set by every reorder or reset, even when the resulting order equals the previous one,
        /// and cleared only by DisableFeature.
        /// </summary>
        public bool HasChanges { get; private set; } = false;

        private bool ShowDisableDialog { get; set; } = false;

        /// <summary>
        /// Only opens the confirmation dialog; the actual removal happens in DisableFeature when
        /// the user confirms.
        /// </summary>
        private void ShowDisableConfirmation()
        {
            ShowDisableDialog = true;
        }

        /// <summary>
        /// Clears the flags first, so the step reads as off even if the removal below throws. The
        /// block is removed from its notebook and the notebook is persisted, but the notebook
        /// itself is kept, possibly now empty. IsNew is set back to true so a later save inserts a
        /// fresh block. Activities are left untouched, so re-enabling shows the same order.
        /// </summary>
        private async Task DisableFeature()
        {
            try
            {
                IsEnabled = false;
                IsConfigured = false;
                HasChanges = false;

                // Without both references there is nothing persisted to remove, so only the
                // in-memory flags change.
                if (ExistingBlock != null && ExistingNotebook != null)
                {
                    ExistingNotebook.Blocks?.Remove(ExistingBlock);
                    ApplicationState.SaveDatasetNotebook(ExistingNotebook);
                    ExistingBlock = null;
                    IsNew = true;
                }

                // Raised even when no block existed, so listeners can refresh after any disable.
                await OnSaved.InvokeAsync();
            }
            catch (Exception ex)
            {
                // Errors are only logged here; unlike SaveAsync, no message is shown to the user.
                Logger.LogError(ex, "Error disabling Expected Order feature");
            }
            finally
            {
                // Runs on success and on failure, so the dialog always closes after a confirm.
                ShowDisableDialog = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Loading happens after the first render so the spinner can appear at once. The order
        /// matters: LoadExistingConfiguration filters the saved order against Activities, so the
        /// log must be read first. The explicit StateHasChanged is needed because state changed in
        /// OnAfterRenderAsync does not trigger a re-render on its own.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await LoadActivitiesAsync();
                LoadExistingConfiguration();
                Loading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion

        #region Methods - Data Loading

        /// <summary>
        /// Leaves Activities empty when the dataset or its log is missing or has no CaseView.
        /// Exceptions are logged and swallowed, so the caller always proceeds to the merge and
        /// clears Loading.
        /// </summary>
        private async Task LoadActivitiesAsync()
        {
            try
            {
                var eventLog = await GetEventLogAsync();
                if (eventLog?.CaseView == null)
                    return;

                // Check if ExpectedOrder column exists in source data
                if (OperatorDefineExpectedOrder.HasExpectedOrderFromSourceData(eventLog))
                {
                    // Marks the step enabled and configured without any notebook block; rendering
                    // then shows the read-only view, and SaveAsync returns true without writing.
                    HasExpectedOrderFromFile = true;
                    IsEnabled = true;
                    IsConfigured = true;

                    Activities = ExtractActivityOrderFromSourceData(eventLog);
                    // Takes a separate copy so later in-place moves on Activities cannot alter the
                    // snapshot.
                    OriginalOrder = new List<string>(Activities);

                    Logger.LogInformation("Expected Order loaded from source data column with {Count} activities",
                        Activities.Count);
                }
                else
                {
                    // Fallback: compute expected order algorithmically
                    Activities = valdetor.Engine.Model.ProcessMining.ExpectedOrderCalculator.ComputeExpectedOrder(eventLog.CaseView).ToList();
                    // Takes a separate copy, as in the file branch, so reordering never changes
                    // the reset target.
                    OriginalOrder = new List<string>(Activities);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading activities");
            }
        }

        /// <summary>
        /// Builds one rank per activity from the first event that carries a readable ExpectedOrder
        /// value. An event whose value cannot be read does not claim the activity, so a later event
        /// of the same activity can still supply it, while activities with no readable value
        /// anywhere are left out. Example: events A=2, B="1", C=(none), A=5 give the map {A:2, B:1}
        /// and the result [B, A], with C omitted. Equal ranks are all kept; OrderBy is stable, so
        /// they follow the dictionary's enumeration order.
        /// </summary>
        private static List<string> ExtractActivityOrderFromSourceData(valdetor.Engine.Model.Super.SuperLog eventLog)
        {
            var activityOrderMap = new Dictionary<string, int>();

            foreach (var caseRow in eventLog.CaseView.Rows)
            {
                foreach (var eventRow in caseRow.Events)
                {
                    var activity = eventRow.Activity;
                    if (!activityOrderMap.ContainsKey(activity))
                    {
                        var orderValue = eventRow.GetValue("ExpectedOrder");
                        // Boxed ints are used directly; any other non-null value goes through its
                        // string form and int.TryParse, so "3" works while "2.5" or text is
                        // skipped.
                        if (orderValue is int intValue)
                        {
                            activityOrderMap.TryAdd(activity, intValue);
                        }
                        else if (orderValue != null)
                        {
                            string? str = orderValue.ToString();
                            if (str != null && int.TryParse(str, out var parsed))
                            {
                                activityOrderMap.TryAdd(activity, parsed);
                            }
                        }
                    }
                }
            }

            // Sorts ascending by rank, so smaller numbers come first; gaps in the numbering such
            // as 1, 5, 10 do not matter.
            return activityOrderMap
                .OrderBy(kvp => kvp.Value)
                .Select(kvp => kvp.Key)
                .ToList();
        }

        /// <summary>
        /// Returns null when the dataset id is unknown; otherwise the log comes from the tenant
        /// cache, which loads it on demand.
        /// </summary>
        private async Task<valdetor.Engine.Model.Super.SuperLog?> GetEventLogAsync()
        {
            var dataset = DatasetService.GetDataset(DatasetId);
            if (dataset == null)
                return null;

            return await valdetor.Studio.TenantCache.ValdetorCache.GetOrLoadLogAsync(dataset);
        }

        /// <summary>
        /// Takes the first notebook, in list order, that contains an expected-order block, and the
        /// first such block in it. The flags are set even when that operator's order is empty, in
        /// which case Activities keeps the loaded order. Merge example: saved [C, A, X] and loaded
        /// [A, B, C] become [C, A, X, B] after appending, then [C, A, B] after dropping X, which is
        /// no longer in the log. If the log failed to load, Activities is empty and the filter
        /// removes every saved activity.
        /// </summary>
        private void LoadExistingConfiguration()
        {
            // Find existing Expected Order notebook
            var notebooks = Enrichment.NotebookList;
            foreach (var notebook in notebooks ?? Enumerable.Empty<ValdetorEnrichmentNotebook>())
            {
                // The null-conditional access lets notebooks without a block list be skipped
                // instead of throwing.
                var block = notebook.Blocks?.FirstOrDefault(b => b.Operator is OperatorDefineExpectedOrder);
                if (block?.Operator is OperatorDefineExpectedOrder op)
                {
                    ExistingNotebook = notebook;
                    ExistingBlock = block;
                    IsNew = false;
                    IsEnabled = true;
                    IsConfigured = true;

                    // Merge with calculated order
                    if (op.ExpectedActivityOrder != null && op.ExpectedActivityOrder.Any())
                    {
                        var merged = new List<string>(op.ExpectedActivityOrder);
                        foreach (var activity in Activities)
                        {
                            if (!merged.Contains(activity))
                                merged.Add(activity);
                        }
                        merged = merged.Where(a => Activities.Contains(a)).ToList();
                        Activities = merged;
                    }
                    // Stops at the first match, so any further expected-order blocks in other
                    // notebooks are ignored.
                    break;
                }
            }
        }

        #endregion

        #region Methods - Actions

        /// <summary>
        /// Swaps the activity with its predecessor. Example: [A, B, C] with index 2 becomes [A, B]
        /// after the removal and [A, C, B] after the insert at 1. Index 0 does nothing; rendering
        /// only creates the button for valid indexes above 0.
        /// </summary>
        private void MoveUp(int index)
        {
            if (index > 0)
            {
                var activity = Activities[index];
                Activities.RemoveAt(index);
                Activities.Insert(index - 1, activity);
                HasChanges = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Swaps the activity with its successor. Example: [A, B, C] with index 0 becomes [B, C]
        /// after the removal and [B, A, C] after the insert at 1. The last index does nothing.
        /// </summary>
        private void MoveDown(int index)
        {
            if (index < Activities.Count - 1)
            {
                var activity = Activities[index];
                Activities.RemoveAt(index);
                Activities.Insert(index + 1, activity);
                HasChanges = true;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Copies the snapshot rather than sharing it, so later moves cannot change OriginalOrder.
        /// This also discards any order merged in from a saved block.
        /// </summary>
        private void ResetToOriginal()
        {
            Activities = new List<string>(OriginalOrder);
            HasChanges = true;
            StateHasChanged();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns true without writing when the order comes from the file, and false when the step
        /// is disabled or has no activities; in that case nothing already saved is removed.
        /// Otherwise it builds an operator from an array snapshot of Activities. A first save
        /// reuses or creates the "Expected Order" notebook and inserts a new block; later saves
        /// replace the operator on the existing block. The notebook is then persisted and OnSaved
        /// is raised. On any exception it logs, shows the message and returns false, and changes
        /// made before the failure, such as an inserted block, stay in memory.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            try
            {
                if (HasExpectedOrderFromFile)
                    return true;

                if (!IsEnabled || !Activities.Any())
                    return false;

                // Create the operator with custom order
                var op = new OperatorDefineExpectedOrder
                {
                    ExpectedActivityOrder = Activities.ToArray()
                };

                ValdetorEnrichmentNotebook? notebook;
                // Finding a notebook by name means a first save reuses an "Expected Order"
                // notebook created elsewhere instead of adding a duplicate.
                if (IsNew)
                {
                    // Find or create notebook
                    notebook = Enrichment.FindNotebook("Expected Order");
                    if (notebook == null)
                    {
                        // Created with a fresh id and marked as not engine-generated, then
                        // attached to Enrichment before the block is added.
                        notebook = new ValdetorEnrichmentNotebook
                        {
                            EnrichmentNotebookId = Guid.NewGuid(),
                            Name = "Expected Order",
                            Enrichment = Enrichment,
                            EngineGenerated = false,
                            DateCreated = DateTime.UtcNow
                        };
                        Enrichment.AddNotebook(notebook);
                    }

                    var block = new EnrichmentBlock(op)
                    {
                        Title = "Define Expected Order",
                        DateCreated = DateTime.UtcNow
                    };
                    // AddFirst places the block at the front of the notebook's blocks rather than
                    // appending it.
                    notebook.AddFirst(block);
                    // Recording these switches later saves to the update path and gives
                    // DisableFeature the block to remove.
                    ExistingNotebook = notebook;
                    ExistingBlock = block;
                    IsNew = false;
                }
                else
                {
                    notebook = ExistingNotebook;
                    if (ExistingBlock != null)
                    {
                        // Replacing the whole operator on the same block keeps the block's
                        // identity and its position in the notebook.
                        ExistingBlock.Operator = op;
                    }
                }

                // notebook is non-null here: the new path always assigns it, and IsNew is false
                // only after ExistingNotebook has been set.
                ApplicationState.SaveDatasetNotebook(notebook!);
                // Marked only after persistence succeeded, so the Disable button appears on the
                // next render.
                IsConfigured = true;
                await OnSaved.InvokeAsync();

                Logger.LogInformation("Expected Order saved with {Count} activities", Activities.Count);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving Expected Order");
                // Surfaces the exception text to the user, besides logging it.
                MessageService.ShowError($"Error saving: {ex.Message}");
                return false;
            }
        }

        #endregion

        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed constants tied to their position in the code, so the diff can
        /// match elements across renders; they must stay unique and unchanged, while repeating
        /// inside loops is expected. There are three branches: spinner, read-only file order, or
        /// the toggle with the editable list. The confirmation dialog is rendered after the outer
        /// div closes.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-space-y-6");

            if (Loading)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-center tw-py-12");
                builder.OpenComponent<SuperLoadingComponent>(4);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (HasExpectedOrderFromFile)
            {
                // Static notice for the file case; it contains no data values.
                builder.AddMarkupContent(5, "<div class=\"tw-bg-gradient-to-br tw-from-blue-50 tw-to-indigo-50 tw-border tw-border-blue-200 tw-rounded-xl tw-p-6\"><div class=\"tw-flex tw-items-start tw-space-x-4\"><div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-blue-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-blue-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 12l2 2 4-4m6 2a9 9 0 11-18 0 9 9 0 0118 0z\"></path></svg></div></div>\r\n                <div class=\"tw-flex-1\"><h3 class=\"tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2\">Expected Order Detected in Data File</h3>\r\n                    <p class=\"tw-text-gray-700 tw-mb-4\">\r\n                        Your data file already contains an <strong>ExpectedOrder</strong> column. The activity sequence below was loaded directly from your data. No additional configuration is needed.\r\n                    </p></div></div></div>");

                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "tw-bg-background tw-border tw-border-gray-200 tw-rounded-lg tw-p-6");
                builder.OpenElement(8, "h3");
                builder.AddAttribute(9, "class", "tw-text-lg tw-font-medium tw-text-gray-900 tw-mb-4");
                builder.AddContent(10, L["Wizard.ExpectedOrder.ActivitySequence"].Value);
                builder.CloseElement();

                // The list can be empty here when no event had a readable ExpectedOrder value, and
                // then nothing is listed.
                if (Activities.Any())
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "tw-space-y-2");
                    for (var i = 0; i < Activities.Count; i++)
                    {
                        var activity = Activities[i];
                        builder.OpenElement(13, "div");
                        builder.AddAttribute(14, "class", "tw-flex tw-items-center tw-py-3 tw-px-4 tw-bg-gray-50 tw-rounded-lg");
                        builder.OpenElement(15, "div");
                        builder.AddAttribute(16, "class", "tw-w-8 tw-h-8 tw-flex tw-items-center tw-justify-center tw-bg-blue-600 tw-text-white tw-rounded-full tw-text-sm tw-font-medium tw-mr-4");
                        // Shows one-based positions, so the first activity is labelled 1.
                        builder.AddContent(17, i + 1);
                        builder.CloseElement();
                        builder.AddMarkupContent(18, "\r\n                            ");
                        builder.OpenElement(19, "div");
                        builder.AddAttribute(20, "class", "tw-flex-1 tw-font-medium");
                        builder.AddContent(21, activity);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                // Explanation and enable toggle
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "tw-bg-gradient-to-br tw-from-emerald-50 tw-to-teal-50 tw-border tw-border-emerald-200 tw-rounded-xl tw-p-6");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "tw-flex tw-items-start tw-space-x-4");
                builder.AddMarkupContent(26, "<div class=\"tw-flex-shrink-0\"><div class=\"tw-w-12 tw-h-12 tw-bg-emerald-100 tw-rounded-xl tw-flex tw-items-center tw-justify-center\"><svg class=\"tw-w-6 tw-h-6 tw-text-emerald-600\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 5H7a2 2 0 00-2 2v12a2 2 0 002 2h10a2 2 0 002-2V7a2 2 0 00-2-2h-2M9 5a2 2 0 002 2h2a2 2 0 002-2M9 5a2 2 0 012-2h2a2 2 0 012 2m-3 7h3m-3 4h3m-6-4h.01M9 16h.01\"></path></svg></div></div>\r\n                ");
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "tw-flex-1");
                builder.OpenElement(29, "h3");
                builder.AddAttribute(30, "class", "tw-text-lg tw-font-semibold tw-text-gray-900 tw-mb-2");
                builder.AddContent(31, L["Wizard.ExpectedOrder.WhatIsTitle"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(32, "\r\n                    ");
                builder.OpenElement(33, "p");
                builder.AddAttribute(34, "class", "tw-text-gray-700 tw-mb-4");
                // A null StepInfo or WhatIsThis renders an empty paragraph.
                builder.AddContent(35, StepInfo?.WhatIsThis);
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n\r\n                    ");
                builder.OpenElement(37, "h4");
                builder.AddAttribute(38, "class", "tw-text-sm tw-font-semibold tw-text-gray-900 tw-mb-2");
                builder.AddContent(39, L["Wizard.WhyUseIt"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n                    ");
                builder.OpenElement(41, "ul");
                builder.AddAttribute(42, "class", "tw-space-y-1 tw-mb-6");
                if (StepInfo?.WhyUseIt != null)
                {
                    foreach (var reason in StepInfo.WhyUseIt)
                    {
                        builder.OpenElement(43, "li");
                        builder.AddAttribute(44, "class", "tw-flex tw-items-center tw-text-sm tw-text-gray-700");
                        builder.AddMarkupContent(45, "<svg class=\"tw-w-4 tw-h-4 tw-text-green-500 tw-mr-2 tw-flex-shrink-0\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M16.707 5.293a1 1 0 010 1.414l-8 8a1 1 0 01-1.414 0l-4-4a1 1 0 011.414-1.414L8 12.586l7.293-7.293a1 1 0 011.414 0z\" clip-rule=\"evenodd\"></path></svg>\r\n                                    ");
                        builder.AddContent(46, reason);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.AddMarkupContent(47, "\r\n\r\n                    \r\n                    ");
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "tw-flex tw-items-center tw-justify-between tw-p-4 tw-bg-white tw-rounded-lg tw-border tw-border-emerald-200");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "tw-flex tw-items-center");
                builder.OpenElement(52, "label");
                builder.AddAttribute(53, "class", "tw-relative tw-inline-flex tw-items-center tw-cursor-pointer");
                builder.OpenElement(54, "input");
                builder.AddAttribute(55, "type", "checkbox");
                builder.AddAttribute(56, "class", "tw-sr-only tw-peer");
                // The checked value and the onchange binder form the two-way binding to IsEnabled;
                // SetUpdatesAttributeName tells the renderer that the browser itself updates
                // "checked".
                builder.AddAttribute(57, "checked", BindConverter.FormatValue(IsEnabled));
                builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, value => IsEnabled = value, IsEnabled));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddMarkupContent(59, "\r\n                                <div class=\"tw-w-11 tw-h-6 tw-bg-gray-200 tw-rounded-full tw-peer peer-checked:tw-bg-primary peer-focus:tw-ring-4 peer-focus:tw-ring-primary/20 after:tw-content-[''] after:tw-absolute after:tw-top-[2px] after:tw-left-[2px] after:tw-bg-white after:tw-rounded-full after:tw-h-5 after:tw-w-5 after:tw-transition-all peer-checked:after:tw-translate-x-full\"></div>");
                builder.CloseElement();
                builder.AddMarkupContent(60, "\r\n                            ");
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "tw-ml-3 tw-text-sm tw-font-medium tw-text-gray-900");
                builder.AddContent(63, L["Wizard.ExpectedOrder.Enable"].Value);
                builder.CloseElement();
                builder.CloseElement();

                // Shown only once something is configured, since disabling is meant to undo a
                // saved or loaded configuration.
                if (IsConfigured)
                {
                    builder.OpenElement(64, "button");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDisableConfirmation));
                    builder.AddAttribute(66, "class", "tw-px-4 tw-py-2 tw-text-sm tw-font-medium tw-text-red-600 tw-border tw-border-red-300 tw-rounded-lg tw-bg-red-50 hover:tw-bg-red-100 hover:tw-border-red-400 tw-transition-colors");
                    builder.AddMarkupContent(67, "<svg class=\"tw-w-4 tw-h-4 tw-inline tw-mr-1 tw--mt-0.5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg>\r\n                                ");
                    builder.AddContent(68, L["Wizard.Common.Disable"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Hiding the list while disabled does not clear Activities, so re-enabling shows
                // the same order.
                if (IsEnabled)
                {
                    // Editable activity sequence
                    builder.OpenElement(69, "div");
                    builder.AddAttribute(70, "class", "tw-transition-all tw-duration-300 tw-ease-in-out");
                    builder.OpenElement(71, "div");
                    builder.AddAttribute(72, "class", "tw-bg-white tw-border tw-border-gray-200 tw-rounded-lg tw-p-6 tw-mb-6");
                    builder.OpenElement(73, "div");
                    builder.AddAttribute(74, "class", "tw-flex tw-items-center tw-justify-between tw-mb-4");
                    builder.OpenElement(75, "h3");
                    builder.AddAttribute(76, "class", "tw-text-lg tw-font-medium tw-text-gray-900");
                    builder.AddContent(77, L["Wizard.ExpectedOrder.ActivitySequence"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(78, "\r\n                        ");
                    builder.OpenElement(79, "button");
                    // Reset discards both manual moves and any saved order merged in at load time.
                    builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetToOriginal));
                    builder.AddAttribute(81, "class", "tw-text-sm tw-text-primary hover:tw-underline");
                    builder.AddContent(82, L["Wizard.ExpectedOrder.ResetToOriginal"].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    if (Activities.Any())
                    {
                        builder.OpenElement(83, "div");
                        builder.AddAttribute(84, "class", "tw-space-y-2");
                        for (var i = 0; i < Activities.Count; i++)
                        {
                            // The copy gives each click handler its own index; capturing the loop
                            // variable i would make every handler see the value i has after the
                            // loop ends.
                            var index = i;
                            var activity = Activities[i];
                            builder.OpenElement(85, "div");
                            builder.AddAttribute(86, "class", "tw-flex tw-items-center tw-py-3 tw-px-4 tw-bg-gray-50 tw-rounded-lg tw-group");
                            builder.OpenElement(87, "div");
                            builder.AddAttribute(88, "class", "tw-w-8 tw-h-8 tw-flex tw-items-center tw-justify-center tw-bg-primary tw-text-white tw-rounded-full tw-text-sm tw-font-medium tw-mr-4");
                            builder.AddContent(89, index + 1);
                            builder.CloseElement();
                            builder.AddMarkupContent(90, "\r\n\r\n                                    \r\n                                    ");
                            builder.OpenElement(91, "div");
                            builder.AddAttribute(92, "class", "tw-flex-1 tw-font-medium");
                            builder.AddContent(93, activity);
                            builder.CloseElement();
                            builder.AddMarkupContent(94, "\r\n\r\n                                    \r\n                                    ");
                            builder.OpenElement(95, "div");
                            builder.AddAttribute(96, "class", "tw-flex tw-items-center tw-space-x-1 tw-opacity-0 group-hover:tw-opacity-100 tw-transition-opacity");
                            // The first row gets no up button and the last row no down button,
                            // matching the guards in MoveUp and MoveDown.
                            if (index > 0)
                            {
                                builder.OpenElement(97, "button");
                                builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveUp(index)));
                                builder.AddAttribute(99, "class", "tw-p-1 tw-rounded hover:tw-bg-gray-200 tw-text-gray-500");
                                builder.AddMarkupContent(100, "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M5 15l7-7 7 7\"></path></svg>");
                                builder.CloseElement();
                            }
                            if (index < Activities.Count - 1)
                            {
                                builder.OpenElement(101, "button");
                                builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveDown(index)));
                                builder.AddAttribute(103, "class", "tw-p-1 tw-rounded hover:tw-bg-gray-200 tw-text-gray-500");
                                builder.AddMarkupContent(104, "<svg class=\"tw-w-5 tw-h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M19 9l-7 7-7-7\"></path></svg>");
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    else
                    {
                        // Reached when the log could not be loaded or has no activities; SaveAsync
                        // then returns false.
                        builder.OpenElement(105, "div");
                        builder.AddAttribute(106, "class", "tw-text-center tw-py-8 tw-text-gray-400");
                        builder.OpenElement(107, "p");
                        builder.AddContent(108, L["Wizard.ExpectedOrder.NoActivities"].Value);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // How it works
                    builder.AddMarkupContent(109, "\r\n\r\n                \r\n                ");
                    builder.OpenElement(110, "div");
                    builder.AddAttribute(111, "class", "tw-bg-gray-50 tw-border tw-border-gray-200 tw-rounded-lg tw-p-4");
                    builder.OpenElement(112, "div");
                    builder.AddAttribute(113, "class", "tw-flex tw-items-start");
                    builder.AddMarkupContent(114, "<svg class=\"tw-w-5 tw-h-5 tw-text-gray-400 tw-mt-0.5 tw-mr-3\" fill=\"currentColor\" viewBox=\"0 0 20 20\"><path fill-rule=\"evenodd\" d=\"M18 10a8 8 0 11-16 0 8 8 0 0116 0zm-7-4a1 1 0 11-2 0 1 1 0 012 0zM9 9a1 1 0 000 2v3a1 1 0 001 1h1a1 1 0 100-2v-3a1 1 0 00-1-1H9z\" clip-rule=\"evenodd\"></path></svg>\r\n                        ");
                    builder.OpenElement(115, "div");
                    builder.AddAttribute(116, "class", "tw-text-sm tw-text-gray-600");
                    builder.OpenElement(117, "p");
                    builder.AddAttribute(118, "class", "tw-font-medium tw-mb-1");
                    builder.AddContent(119, L["Wizard.ExpectedOrder.HowItWorks"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(120, "\r\n                            ");
                    builder.OpenElement(121, "p");
                    builder.AddContent(122, L["Wizard.ExpectedOrder.HowItWorksDescription"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(123, "\r\n                            ");
                    builder.OpenElement(124, "ul");
                    builder.AddAttribute(125, "class", "tw-list-disc tw-list-inside tw-mt-2 tw-space-y-1");
                    builder.OpenElement(126, "li");
                    builder.AddContent(127, L["Wizard.ExpectedOrder.HowItWorksBullet1"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(128, "\r\n                                ");
                    builder.OpenElement(129, "li");
                    builder.AddContent(130, L["Wizard.ExpectedOrder.HowItWorksBullet2"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(131, "\r\n                                ");
                    builder.OpenElement(132, "li");
                    builder.AddContent(133, L["Wizard.ExpectedOrder.HowItWorksBullet3"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();

            // Rendered only while the flag is set, so IsDialogShown is always true here. Confirm
            // runs DisableFeature, while close and cancel only clear the flag.
            if (ShowDisableDialog)
            {
                builder.OpenComponent<SuperConfirmationDialog>(134);
                builder.AddComponentParameter(135, "Title", L["Wizard.ExpectedOrder.DisableTitle"].Value);
                builder.AddComponentParameter(136, "Text", L["Wizard.ExpectedOrder.DisableConfirmation"].Value);
                builder.AddComponentParameter(137, "IsDialogShown", ShowDisableDialog);
                builder.AddComponentParameter(138, "Width", "30%");
                builder.AddComponentParameter(139, "YesText", L["Wizard.Common.Disable"].Value);
                builder.AddComponentParameter(140, "NoText", L["Action.Cancel"].Value);
                builder.AddComponentParameter(141, "OnConfirmClick", EventCallback.Factory.Create(this, DisableFeature));
                builder.AddComponentParameter(142, "OnCloseDialog", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
                builder.AddComponentParameter(143, "OnCancelClick", EventCallback.Factory.Create(this, () => { ShowDisableDialog = false; }));
                builder.CloseComponent();
            }
        }

        #endregion
    }
}
