using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.SimpleComponents.Dropdown.Enum;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.Shared.Services;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.ActivityInfo
{
    /// <summary>
    /// Dialog for editing individual activity information with additional enrichment-specific properties.
    /// Extends the standard activity info editor with enrichment support and recalculation tracking.
    /// </summary>
    public class ActivityInfoEditor : ComponentBase
    {
        /// <summary>
        /// Application state providing access to valdetor services and user context.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        /// <summary>
        /// Service for displaying success and error notifications.
        /// </summary>
        [Inject]
        public required MessageService MessageService { get; set; }

        /// <summary>
        /// Supports logging with level based suppression for debugging.
        /// </summary>
        [Inject]
        public required ILogger<ActivityInfoEditor> Logger { get; set; }

        /// <summary>
        /// The Super Log containing the activity information to edit.
        /// </summary>
        [Parameter]
        public required SuperLog Log { get; set; }

        /// <summary>
        /// Name of the activity to edit the information for.
        /// </summary>
        [Parameter]
        public required string ActivityName { get; set; }

        /// <summary>
        /// Dataset ID for enrichment block lookup. Must match the dataset containing the activity.
        /// </summary>
        [Parameter]
        public Guid DatasetId { get; set; }

        /// <summary>
        /// Callback invoked when the dialog should be closed without saving changes.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        /// <summary>
        /// Callback invoked when activity information is saved with enrichment block persistence.
        /// Returns the updated activity info and whether recalculation is needed.
        /// </summary>
        [Parameter]
        public EventCallback<(SuperActivityInfo info, bool recalculationNeeded)> OnSave { get; set; }

        /// <summary>
        /// Current activity information being edited with all modifiable properties.
        /// </summary>
        public SuperActivityInfo? CurrentActivityInfo { get; private set; }

        /// <summary>
        /// Original estimated cost value before editing for comparison purposes.
        /// </summary>
        public double? ExistingEstimatedCost { get; private set; }

        /// <summary>
        /// Original estimated time value before editing for comparison purposes.
        /// </summary>
        public TimeSpan? ExistingEstimatedTime { get; private set; }

        /// <summary>
        /// Database service for accessing pipeline and enrichment data.
        /// </summary>
        [Inject]
        public required ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Localizer for accessing translated strings from shared resources.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Current enrichment containing engine settings notebook.
        /// </summary>
        private ValdetorEnrichment? Enrichment { get; set; }

        /// <summary>
        /// Engine settings notebook containing activity information blocks.
        /// </summary>
        private ValdetorEnrichmentNotebook? EngineSettingsNotebook { get; set; }

        /// <summary>
        /// Existing enrichment block containing activity information.
        /// </summary>
        private EnrichmentBlock? ExistingBlock { get; set; }

        /// <summary>
        /// Indicates whether a save operation is in progress.
        /// Used to disable the save button and show a spinner during persistence.
        /// </summary>
        private bool IsSaving { get; set; }

        /// <summary>
        /// List of valid time span duration types for selection in the duration dropdown.
        /// </summary>
        private List<TimeSpanDurationTypeEnum>? ValidDurationTypes { get; set; }

        /// <summary>
        /// Currently selected time span duration type for estimated time display.
        /// </summary>
        public TimeSpanDurationTypeEnum SelectedDurationType { get; private set; }

        /// <summary>
        /// Current estimated time value in the units specified by SelectedDurationType.
        /// </summary>
        public double? CurrentEstimatedTime { get; private set; }

        /// <summary>
        /// Flag indicating whether dataset recalculation is needed due to activity info changes.
        /// </summary>
        public bool RecalculationNeeded { get; private set; } = false;

        /// <summary>
        /// Reference to the existing activity info for favor existing values when creating edit copies.
        /// </summary>
        public SuperActivityInfo? ExistingActivityInfo { get; private set; } = null;

        /// <summary>
        /// Initialize the activity info editor and load existing enrichment block.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Log != null)
            {
                SetValidDurationTypes();
                SelectedDurationType = TimeSpanDurationTypeEnum.Minutes;

                if (Log.ActivityInfoList != null && !string.IsNullOrEmpty(ActivityName))
                {
                    // check if an activity info object already exists
                    ExistingActivityInfo = Log.ActivityInfoList.FindInfo(ActivityName);

                    if (ExistingActivityInfo == null)
                    {
                        // create a new one
                        CurrentActivityInfo = new SuperActivityInfo(){ ActivityName = ActivityName};
                        // The new info is added to the log right away, before any save, so Save
                        // can find it with FindInfo and the log keeps the entry even if the dialog
                        // is cancelled.
                        Log.ActivityInfoList.AddInfo(CurrentActivityInfo);
                    }
                    else
                    {
                        // Copy field by field so edits stay off the shared list entry until Save
                        // writes them back; cancelling leaves the log untouched. ExpectedOrder is
                        // copied as well so the enrichment entry later receives the stored order.
                        CurrentActivityInfo = new SuperActivityInfo {
                            ActivityName = ExistingActivityInfo.ActivityName,
                            Color = ExistingActivityInfo.Color,
                            ConformanceIssueSeverity = ExistingActivityInfo.ConformanceIssueSeverity,
                            Description = ExistingActivityInfo.Description,
                            DisplayName = ExistingActivityInfo.DisplayName,
                            IsDerived = ExistingActivityInfo.IsDerived,
                            ConformanceSource = ExistingActivityInfo.ConformanceSource,
                            EstimatedCost = ExistingActivityInfo.EstimatedCost,
                            EstimatedTime = ExistingActivityInfo.EstimatedTime,
                            ExpectedOrder = ExistingActivityInfo.ExpectedOrder
                        };
                        // Keep the values from before editing so they can be compared later; both
                        // stay null when the activity had no info yet.
                        ExistingEstimatedCost = ExistingActivityInfo.EstimatedCost;
                        ExistingEstimatedTime = ExistingActivityInfo.EstimatedTime;
                    }

                    // Runs only after CurrentActivityInfo is set; it throws on null, which is why
                    // it sits inside the ActivityName check.
                    SetSelectedDurationType();
                }

                // Load existing enrichment block
                LoadEnrichment();
            }
        }

        /// <summary>
        /// Load existing enrichment block for activity information.
        /// </summary>
        private void LoadEnrichment()
        {
            // With no dataset there is nothing to look up, so Enrichment stays null and Save takes
            // the metadata-only path.
            if (DatasetId == Guid.Empty)
            {
                Logger.LogWarning("ActivityInfoEditor: DatasetId is empty, cannot load enrichment");
                return;
            }

            var datasetPipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);
            var pipeline = datasetPipelineIO.GetDatasetPipeline(DatasetId);

            if (pipeline?.Enrichment != null)
            {
                Enrichment = pipeline.Enrichment;
                // The notebook is matched by this exact name; the same name is used when
                // SaveToEnrichmentBlockAsync creates it, so both must change together.
                EngineSettingsNotebook = Enrichment.FindNotebook("Engine Controlled");

                if (EngineSettingsNotebook?.Blocks != null)
                {
                    // Only the first OperatorSetActivityInformation block is used; entries for all
                    // activities share it, one entry per activity name.
                    ExistingBlock = EngineSettingsNotebook.Blocks.FirstOrDefault(b =>
                        b.Operator is OperatorSetActivityInformation);
                }

                Logger.LogDebug("ActivityInfoEditor: Loaded enrichment {EnrichmentId} for dataset {DatasetId}",
                    Enrichment.EnrichmentId, DatasetId);
            }
            else
            {
                Logger.LogWarning("ActivityInfoEditor: No pipeline/enrichment found for dataset {DatasetId}", DatasetId);
            }
        }

        /// <summary>
        /// Initialize the list of valid time span duration types for user selection.
        /// </summary>
        private void SetValidDurationTypes()
        {
            ValidDurationTypes = new List<TimeSpanDurationTypeEnum>
           {
               TimeSpanDurationTypeEnum.Seconds,
               TimeSpanDurationTypeEnum.Minutes,
               TimeSpanDurationTypeEnum.Hours,
               TimeSpanDurationTypeEnum.Days
           };
        }

        /// <summary>
        /// Parse existing time span values and set appropriate display units and duration type.
        /// </summary>
        private void SetSelectedDurationType()
        {
            ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));

            if (CurrentActivityInfo.EstimatedTime.HasValue)
            {
                var time = CurrentActivityInfo.EstimatedTime.Value;
                // Picks the largest unit in which the value is at least 1, rounded to 2 decimals.
                // For example 90 minutes shows as 1.5 Hours, and 36 hours shows as 1.5 Days.
                // Values under a minute stay in seconds without rounding.
                SelectedDurationType = TimeSpanDurationTypeEnum.Seconds;

                // convert the value to the correct type
                if (time.TotalDays >= 1)
                {
                    // Rounding to 2 decimals means the displayed value can differ slightly from
                    // the stored TimeSpan, for example 1 h 20 min shows as 1.33 hours. The stored
                    // value only changes once the user edits the time or the unit.
                    CurrentEstimatedTime = Math.Round(time.TotalDays, 2);
                    SelectedDurationType = TimeSpanDurationTypeEnum.Days;
                    return;
                }

                if (time.TotalHours >= 1)
                {
                    CurrentEstimatedTime = Math.Round(time.TotalHours, 2);
                    SelectedDurationType = TimeSpanDurationTypeEnum.Hours;
                    return;
                }

                if (time.TotalMinutes >= 1)
                {
                    CurrentEstimatedTime = Math.Round(time.TotalMinutes, 2);
                    SelectedDurationType = TimeSpanDurationTypeEnum.Minutes;
                    return;
                }

                CurrentEstimatedTime = time.TotalSeconds;
                return;
            }

            // With no time set, the field is empty and the unit falls back to Minutes, matching
            // the default set in OnInitialized.
            CurrentEstimatedTime = null;
            SelectedDurationType = TimeSpanDurationTypeEnum.Minutes;
        }

        /// <summary>
        /// Convert the current estimated time value and duration type to a TimeSpan.
        /// </summary>
        /// <returns>TimeSpan representation of the estimated time, or null if no time is set.</returns>
        private TimeSpan? GetTimeSpanValue()
        {
            if (CurrentEstimatedTime.HasValue)
            {
                // The number is read in the chosen unit, so switching from Hours to Minutes with 2
                // entered changes the time from 2 h to 2 min rather than converting the figure.
                switch (SelectedDurationType)
                {
                    case TimeSpanDurationTypeEnum.Days:
                        return TimeSpan.FromDays(CurrentEstimatedTime.Value);

                    case TimeSpanDurationTypeEnum.Hours:
                        return TimeSpan.FromHours(CurrentEstimatedTime.Value);

                    case TimeSpanDurationTypeEnum.Minutes:
                        return TimeSpan.FromMinutes(CurrentEstimatedTime.Value);

                    case TimeSpanDurationTypeEnum.Seconds:
                        return TimeSpan.FromSeconds(CurrentEstimatedTime.Value);
                }

                // Any unit outside the four listed is treated as minutes.
                return TimeSpan.FromMinutes(CurrentEstimatedTime.Value);
            }

            return null;
        }

        /// <summary>
        /// Handle changes to the estimated time input field with robust error handling.
        /// </summary>
        /// <param name="args">Change event arguments containing the new time value.</param>
        private void HandleOnEstimatedTimeChanged(ChangeEventArgs args)
        {
            try
            {
                if (args != null && args.Value != null)
                {
                    double value;
                    // The parse uses InvariantCulture, like the cost field, matching what an HTML
                    // number input sends. Text that does not parse, including an empty field, leaves
                    // the previous time unchanged, so the field cannot clear a time once it has
                    // been set.
                    if (double.TryParse($"{args.Value}", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        CurrentEstimatedTime = value;

                        ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));
                        // The TimeSpan factory methods throw on values too large for a TimeSpan;
                        // the catch below reports that as an error and leaves the time as it was.
                        CurrentActivityInfo.EstimatedTime = GetTimeSpanValue();
                    }
                }
            }
            catch (Exception error)
            {
                Logger?.LogError(error, "Error in {Class}::{Method}", nameof(ActivityInfoEditor), nameof(HandleOnEstimatedTimeChanged));
                MessageService?.ShowError(error);
            }
        }

        /// <summary>
        /// Handle changes to the duration type selection.
        /// </summary>
        /// <param name="result">Selected time span duration type.</param>
        private void HandleOnDurationTypeChanged(TimeSpanDurationTypeEnum result)
        {
            try
            {
                SelectedDurationType = result;

                // Reapplies the current number in the new unit; see GetTimeSpanValue.
                ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));
                CurrentActivityInfo.EstimatedTime = GetTimeSpanValue();
            }
            catch (Exception error)
            {
                Logger?.LogError(error, "Error in {Class}::{Method}", nameof(ActivityInfoEditor), nameof(HandleOnDurationTypeChanged));
                MessageService?.ShowError(error);
            }
        }

        /// <summary>
        /// Handle changes to the conformance issue severity selection.
        /// </summary>
        /// <param name="args">Change event arguments containing the severity selection.</param>
        private async Task HandleOnConformanceIssueSeverityChanged(ChangeEventArgs args)
        {
            try
            {
                SeverityEnum severity;

                // Choosing the placeholder option sends an empty value that does not parse, which
                // clears both the severity and its source. A parsed value marks the severity as
                // set by the user.
                if (args != null && args.Value != null && Enum.TryParse($"{args.Value}", out severity))
                {
                    ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));
                    CurrentActivityInfo.ConformanceIssueSeverity = severity;
                    CurrentActivityInfo.ConformanceSource = ConformanceIssueSourceEnum.User;
                }
                else
                {
                    ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));
                    CurrentActivityInfo.ConformanceIssueSeverity = null;
                    CurrentActivityInfo.ConformanceSource = null;
                }

                // Gives the event loop one turn before the re-render.
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception error)
            {
                Logger?.LogError(error, "Error in {Class}::{Method}", nameof(ActivityInfoEditor), nameof(HandleOnConformanceIssueSeverityChanged));
                MessageService?.ShowError(error);
            }
        }

        /// <summary>
        /// Save changes to activity information and persist to enrichment block.
        /// Updates both the in-memory Super Log and the dataset's enrichment block.
        /// </summary>
        private async Task Save()
        {
            // Without info being edited Save throws before the spinner is shown; this is not
            // caught here.
            ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));

            // Show loading spinner and disable save button
            IsSaving = true;
            await InvokeAsync(StateHasChanged);

            try
            {
                // Process in-memory data first
                var info = Log.ActivityInfoList.FindInfo(CurrentActivityInfo.ActivityName);

                if (info != null)
                {
                    info.ActivityName = CurrentActivityInfo.ActivityName;
                    info.Color = CurrentActivityInfo.Color;
                    info.ConformanceIssueSeverity = CurrentActivityInfo.ConformanceIssueSeverity;
                    info.ConformanceSource = CurrentActivityInfo.ConformanceSource;
                    info.Description = CurrentActivityInfo.Description;
                    info.DisplayName = CurrentActivityInfo.DisplayName;
                    info.IsDerived = CurrentActivityInfo.IsDerived;
                    info.EstimatedCost = CurrentActivityInfo.EstimatedCost;
                    info.EstimatedTime = CurrentActivityInfo.EstimatedTime;
                }

                // Persist to enrichment block
                await SaveToEnrichmentBlockAsync();

                // OnSave is raised only when persisting did not throw. RecalculationNeeded is
                // never set to true in this component, so it is always false here.
                await OnSave.InvokeAsync((CurrentActivityInfo, RecalculationNeeded));
            }
            catch (Exception error)
            {
                Logger.LogError(error, "Error saving activity info for {ActivityName}", ActivityName);
                // Errors are shown and the dialog stays open with its edits, so the user can
                // retry.
                MessageService.ShowError("Error saving: " + error.Message);
            }
            finally
            {
                IsSaving = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Save activity info to the dataset's enrichment block.
        /// Creates a new OperatorSetActivityInformation block or updates the existing one.
        /// The block execution handles recalculating costs/times for cases using this activity.
        /// </summary>
        private async Task SaveToEnrichmentBlockAsync()
        {
            ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));

            // Without an enrichment nothing is written to the notebook; only the cached data is
            // updated from the in-memory log.
            if (Enrichment == null)
            {
                Logger.LogWarning("ActivityInfoEditor: No enrichment available, attempting fast metadata update");
                // Try fast metadata update instead of full pipeline execution
                await FastUpdateMetadataAsync();
                return;
            }

            // Create or update the activity info entry for this activity
            var activityEntry = new ActivityInfoEntry
            {
                ActivityName = CurrentActivityInfo.ActivityName,
                Color = CurrentActivityInfo.Color,
                DisplayName = CurrentActivityInfo.DisplayName,
                Description = CurrentActivityInfo.Description,
                EstimatedCost = CurrentActivityInfo.EstimatedCost,
                EstimatedTimeTicks = CurrentActivityInfo.EstimatedTime?.Ticks,
                IsDerived = CurrentActivityInfo.IsDerived,
                ExpectedOrder = CurrentActivityInfo.ExpectedOrder
            };

            // Severity and source are stored as ints only when set; otherwise the entry keeps its
            // own default.
            if (CurrentActivityInfo.ConformanceIssueSeverity.HasValue)
            {
                activityEntry.ConformanceIssueSeverity = (int)CurrentActivityInfo.ConformanceIssueSeverity.Value;
            }

            if (CurrentActivityInfo.ConformanceSource.HasValue)
            {
                activityEntry.ConformanceSource = (int)CurrentActivityInfo.ConformanceSource.Value;
            }

            // Ensure engine settings notebook exists
            if (EngineSettingsNotebook == null)
            {
                EngineSettingsNotebook = Enrichment.FindNotebook("Engine Controlled");
                if (EngineSettingsNotebook == null)
                {
                    // A missing notebook is created under the same name that LoadEnrichment
                    // searches for, so the next load finds it.
                    EngineSettingsNotebook = new ValdetorEnrichmentNotebook
                    {
                        EnrichmentNotebookId = Guid.NewGuid(),
                        Name = "Engine Controlled",
                        NotebookType = 1,
                        NotebookOrder = 50,
                        Enrichment = Enrichment,
                        EngineGenerated = false,
                        DateCreated = DateTime.UtcNow
                    };
                    Enrichment.AddNotebook(EngineSettingsNotebook);
                }
            }

            // Find or create the OperatorSetActivityInformation block
            OperatorSetActivityInformation operatorBlock;

            if (ExistingBlock?.Operator is OperatorSetActivityInformation existingOperator)
            {
                operatorBlock = existingOperator;

                // Look for existing entry for this activity and update it
                var existingEntry = operatorBlock.Entries.FirstOrDefault(e => e.ActivityName == activityEntry.ActivityName);
                if (existingEntry != null)
                {
                    operatorBlock.Entries.Remove(existingEntry);
                }
                operatorBlock.Entries.Add(activityEntry);
            }
            else
            {
                // Create new operator with this activity entry
                operatorBlock = new OperatorSetActivityInformation
                {
                    Entries = new List<ActivityInfoEntry> { activityEntry }
                };

                var block = new EnrichmentBlock(operatorBlock)
                {
                    Title = "Activity Information",
                    DateCreated = DateTime.UtcNow
                };
                EngineSettingsNotebook.AddLast(block);
                // Remember the new block so a second save from this dialog updates it instead of
                // adding another block.
                ExistingBlock = block;
            }

            // Save enrichment block to database (fast - just updates the block)
            ApplicationState.SaveDatasetNotebook(EngineSettingsNotebook);

            // Fast update: call the metadata API which directly updates cached Enrichment + Log
            // without re-executing the pipeline from scratch
            Logger.LogInformation("ActivityInfoEditor: Using fast metadata update for {ActivityName}",
                CurrentActivityInfo.ActivityName);

            await FastUpdateMetadataAsync();

            Logger.LogInformation("ActivityInfoEditor: Saved activity info for {ActivityName} to enrichment block",
                CurrentActivityInfo.ActivityName);
        }

        /// <summary>
        /// Fast update of cached Enrichment + Log without pipeline execution.
        /// Calls the metadata API which directly merges activity info into cached data.
        /// Falls back to full pipeline execution if fast update fails.
        /// </summary>
        private async Task FastUpdateMetadataAsync()
        {
            if (DatasetId == Guid.Empty)
            {
                Logger.LogWarning("ActivityInfoEditor: DatasetId is empty, cannot update metadata");
                return;
            }

            // The cache is updated from the in-memory log, which already holds the new values from
            // Save.
            var success = await Studio.TenantCache.ValdetorCache.UpdateDatasetMetadataAsync(DatasetId, Log);

            if (success)
            {
                Logger.LogInformation("ActivityInfoEditor: Fast metadata update succeeded for dataset {DatasetId}", DatasetId);
            }
            else
            {
                // Fall back to full execution
                Logger.LogWarning("ActivityInfoEditor: Fast metadata update failed, falling back to full pipeline");
                // The fallback reruns the pipeline, which needs Enrichment; on the no-enrichment
                // path it returns without doing anything.
                await ExecuteEnrichmentAsync();
            }
        }

        /// <summary>
        /// Execute the dataset pipeline to process the updated enrichment block.
        /// Provides immediate feedback by recalculating costs/times and refreshing the cached dataset.
        /// </summary>
        private async Task ExecuteEnrichmentAsync()
        {
            if (Enrichment == null || DatasetId == Guid.Empty)
            {
                return;
            }

            // Find the pipeline that uses this enrichment
            var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(Enrichment.EnrichmentId);

            if (pipeline == null)
            {
                Logger.LogWarning("ActivityInfoEditor: No pipeline found for enrichment {EnrichmentId}",
                    Enrichment.EnrichmentId);
                return;
            }

            // Add to execution queue and run the pipeline
            var queueItem = DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(
                pipeline.DatasetPipelineId,
                ApplicationState.GetCurrentUserId(),
                Environment.MachineName);

            var result = await SolutionIO.Helpers.DatasetPipelineHelper.RunPipeLine(
                DbService.Database,
                pipeline.DatasetPipelineId,
                queueItem.ExecutionId);

            // A failed run is only logged. The cache is reloaded anyway, so the UI shows whatever
            // state the dataset now has.
            if (!result.Success)
            {
                Logger.LogWarning("ActivityInfoEditor: Pipeline execution completed with error: {Error}",
                    result.ErrorMessage);
            }

            // Reload dataset in cache for immediate UI update
            var userId = ApplicationState.GetCurrentUserId();
            var roleName = ApplicationState.GetCurrentRoleName();
            await ValdetorCache.ReloadDataset(userId, roleName, DatasetId);

            Logger.LogDebug("ActivityInfoEditor: Reloaded dataset {DatasetId} in cache", DatasetId);
        }

        /// <summary>
        /// Check if editing should be disabled based on the conformance issue source.
        /// </summary>
        /// <returns>True if user editing is not allowed due to a rule source, false otherwise.</returns>
        private bool DisabledForSourceRule()
        {
            ArgumentNullException.ThrowIfNull(CurrentActivityInfo, nameof(CurrentActivityInfo));

            // Only severities from a Rule lock the dropdown. User-set or unset severities stay
            // editable.
            switch (CurrentActivityInfo.ConformanceSource)
            {
                case ConformanceIssueSourceEnum.Rule:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Render the dialog with its header, editing fields and action buttons.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "45%");
            builder.AddComponentParameter(2, "IsDialogShown", true);
            // Closing through the dialog chrome passes true, the same as the Cancel button.
            builder.AddComponentParameter(3, "OnCloseDialog", EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync(true)));

            builder.AddAttribute(4, "Header", (RenderFragment)(header =>
            {
                header.OpenElement(5, "div");
                header.AddAttribute(6, "class", "tw-font-Poppins tw-font-medium tw-text-xl");
                header.AddContent(7, L["ActivityInfo.EditActivity", CurrentActivityInfo?.ActivityName ?? ""].Value);
                header.CloseElement();
            }));

            builder.AddAttribute(8, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(9, "div");
                body.AddAttribute(10, "class", "tw-relative");

                // Saving overlay
                if (IsSaving)
                {
                    body.OpenElement(11, "div");
                    body.AddAttribute(12, "class", "tw-absolute tw-inset-0 tw-bg-background/80 tw-z-50 tw-flex tw-items-center tw-justify-center");
                    body.OpenElement(13, "div");
                    body.AddAttribute(14, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-3");
                    body.AddMarkupContent(15, "<div class=\"tw-animate-spin tw-rounded-full tw-h-8 tw-w-8 tw-border-b-2 tw-border-primary\"></div>");
                    body.OpenElement(16, "span");
                    body.AddAttribute(17, "class", "tw-text-bodytext");
                    body.AddContent(18, L["ActivityInfo.Saving"].Value);
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }

                body.OpenElement(19, "div");
                body.AddAttribute(20, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

                // Display name
                body.OpenComponent<ValdetorSimpleInputText>(21);
                body.AddComponentParameter(22, "LabelText", L["Label.DisplayName"].Value);
                body.AddComponentParameter(23, "PlaceHolderText", L["ActivityInfo.EnterDisplayName"].Value);
                body.AddComponentParameter(24, "Value", CurrentActivityInfo.DisplayName);
                body.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentActivityInfo.DisplayName = value));
                body.CloseComponent();

                // Description
                body.OpenComponent<ValdetorSimpleInputTextArea>(27);
                body.AddComponentParameter(28, "LabelText", L["Label.Description"].Value);
                body.AddComponentParameter(29, "Rows", (int?)4);
                body.AddComponentParameter(30, "PlaceHolderText", L["ActivityInfo.EnterDescription"].Value);
                body.AddComponentParameter(31, "Value", CurrentActivityInfo.Description);
                body.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentActivityInfo.Description = value));
                body.CloseComponent();

                // Color
                body.OpenElement(34, "div");
                body.AddAttribute(35, "class", "tw-w-full tw-space-y-1");
                body.OpenComponent<ValdetorLabel>(36);
                body.AddComponentParameter(37, "LabelText", L["ActivityInfo.Color"].Value);
                body.CloseComponent();
                body.OpenElement(39, "input");
                body.AddAttribute(40, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 tw-h-10");
                body.AddAttribute(41, "type", "color");
                // The value is bound in both directions, with SetUpdatesAttributeName so the
                // renderer keeps the DOM value in step with the field.
                body.AddAttribute(42, "value", BindConverter.FormatValue(CurrentActivityInfo.Color));
                body.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => CurrentActivityInfo.Color = value, CurrentActivityInfo.Color));
                body.SetUpdatesAttributeName("value");
                body.CloseElement();
                body.CloseElement();

                // Estimated cost
                body.OpenElement(45, "div");
                body.AddAttribute(46, "class", "tw-w-full tw-space-y-1");
                body.OpenComponent<ValdetorLabel>(47);
                body.AddComponentParameter(48, "LabelText", L["ActivityInfo.EstimatedCost"].Value);
                body.CloseComponent();
                body.OpenElement(50, "input");
                body.AddAttribute(51, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                body.AddAttribute(52, "type", "number");
                body.AddAttribute(53, "placeholder", "");
                // Invariant culture matches what an HTML number input sends, so a decimal point is
                // parsed the same under every UI culture.
                body.AddAttribute(54, "value", BindConverter.FormatValue(CurrentActivityInfo.EstimatedCost, CultureInfo.InvariantCulture));
                body.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, (double? value) => CurrentActivityInfo.EstimatedCost = value, CurrentActivityInfo.EstimatedCost, CultureInfo.InvariantCulture));
                body.SetUpdatesAttributeName("value");
                body.CloseElement();
                body.CloseElement();

                // Estimated time with duration unit
                body.OpenElement(57, "div");
                body.AddAttribute(58, "class", "tw-w-full tw-space-y-1");
                body.OpenComponent<ValdetorLabel>(59);
                body.AddComponentParameter(60, "LabelText", L["ActivityInfo.EstimatedTime"].Value);
                body.CloseComponent();
                body.OpenElement(62, "div");
                body.AddAttribute(63, "class", "tw-w-full tw-flex tw-space-x-2");
                body.OpenElement(64, "div");
                body.AddAttribute(65, "class", "tw-grow");
                body.OpenElement(66, "input");
                body.AddAttribute(67, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                body.AddAttribute(68, "type", "number");
                body.AddAttribute(69, "placeholder", "");
                // The time input is one-way: CurrentEstimatedTime is only updated through
                // HandleOnEstimatedTimeChanged, which also rebuilds the TimeSpan.
                body.AddAttribute(70, "value", CurrentEstimatedTime);
                body.AddAttribute(71, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnEstimatedTimeChanged));
                body.CloseElement();
                body.CloseElement();
                body.OpenElement(73, "div");
                body.AddAttribute(74, "class", "tw-w-1/3");
                body.OpenComponent<ValdetorDropdownEnumSingle<TimeSpanDurationTypeEnum>>(75);
                body.AddComponentParameter(76, "Items", ValidDurationTypes);
                body.AddComponentParameter(77, "OnSelectedItemChanged", EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, HandleOnDurationTypeChanged));
                body.AddComponentParameter(78, "SelectedItem", SelectedDurationType);
                // Both callbacks set SelectedDurationType, but only OnSelectedItemChanged also
                // recomputes the stored time.
                body.AddComponentParameter(79, "SelectedItemChanged", EventCallback.Factory.Create<TimeSpanDurationTypeEnum>(this, value => SelectedDurationType = value));
                body.CloseComponent();
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();

                // Conformance issue severity
                body.OpenElement(81, "div");
                body.AddAttribute(82, "class", "form-group tw-w-full");
                body.OpenElement(83, "div");
                body.AddAttribute(84, "class", "tw-flex tw-space-x-2");
                body.OpenComponent<ValdetorLabel>(85);
                body.AddComponentParameter(86, "LabelText", L["ActivityInfo.Severity"].Value);
                body.CloseComponent();

                switch (CurrentActivityInfo.ConformanceSource)
                {
                    case ConformanceIssueSourceEnum.Rule:
                        body.AddMarkupContent(87, "<i class=\"fas fa-exclamation-triangle tw-text-secondary\" title=\"Rule\"></i>");
                        break;

                    case ConformanceIssueSourceEnum.User:
                        body.AddMarkupContent(88, "<i class=\"fas fa-user tw-text-secondary\" title=\"User\"></i>");
                        break;
                }

                body.CloseElement();

                body.OpenElement(90, "select");
                body.AddAttribute(91, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                // The int-backed severity renders as the enum name in value, matching the option
                // values below, which is the text that Enum.TryParse reads back.
                body.AddAttribute(92, "value", CurrentActivityInfo.ConformanceIssueSeverity);
                body.AddAttribute(93, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnConformanceIssueSeverityChanged));
                body.AddAttribute(94, "disabled", DisabledForSourceRule());
                body.OpenElement(95, "option");
                // The placeholder carries an empty value, so picking it clears the severity.
                body.AddAttribute(96, "selected");
                body.AddAttribute(97, "value");
                body.AddContent(98, L["ActivityInfo.SelectSeverity"].Value);
                body.CloseElement();

                foreach (var severity in Enum.GetValues<SeverityEnum>())
                {
                    body.OpenElement(99, "option");
                    body.AddAttribute(100, "value", severity);
                    body.AddContent(101, severity);
                    body.CloseElement();
                }

                body.CloseElement();
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();
            }));

            builder.AddAttribute(102, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(103, "div");
                footer.AddAttribute(104, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

                footer.OpenComponent<SuperButton>(105);
                footer.AddComponentParameter(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync(true)));
                footer.AddComponentParameter(107, "ButtonStyle", ButtonStyle.Outline);
                footer.AddComponentParameter(108, "ButtonClassColor", "danger");
                footer.AddComponentParameter(109, "disabled", IsSaving);
                footer.AddAttribute(110, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(111, L["Action.Cancel"].Value);
                }));
                footer.CloseComponent();

                footer.OpenComponent<SuperButton>(113);
                footer.AddComponentParameter(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
                // Both buttons are disabled while saving, so a second save cannot start while one
                // is running.
                footer.AddComponentParameter(115, "disabled", IsSaving);
                footer.AddAttribute(116, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(117, L["Action.Update"].Value);
                }));
                footer.CloseComponent();

                footer.CloseElement();
            }));

            builder.CloseComponent();
        }
    }
}
