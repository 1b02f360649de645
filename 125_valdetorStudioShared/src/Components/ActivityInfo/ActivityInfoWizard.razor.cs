/*
 * Shows a dialog for editing metadata on each activity of a case view's log: display name, color,
 * estimated cost and time, conformance severity and description. On initialization it snapshots
 * the log's activity info list and builds one row per activity, ordered by event frequency, each
 * with a stored or palette color. It also loads the dataset's enrichment. The change handlers
 * write straight onto the SuperActivityInfo held by the selected row, and cancel or dialog close
 * clears the log's list and refills it from the snapshot. Save merges the rows into the list,
 * writes them as entries of an activity-information block in the "Engine Controlled" notebook,
 * saves that notebook and refreshes the dataset cache, running the full pipeline when the fast
 * metadata update reports failure.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Blazor.Configuration;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment.Operators.Activity;
using valdetor.Engine.Llm;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using valdetor.Engine.Types;
using valdetor.Shared.Services;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.TenantCache;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.SolutionIO.Helpers;

namespace valdetor.Studio.Shared.Components.ActivityInfo;

public class ActivityInfoWizard : ComponentBase
{
    /// <summary>
    /// Wraps one activity's info for the left-hand list. Id is a new Guid for each instance;
    /// IsSelectedActivity compares it and the row's id and data-id attributes use it. Count carries
    /// the activity's event frequency, which is shown under its name.
    /// </summary>
    public class DraggableItem<T>
    {
        public Guid Id { get; set; }
        public T ActivityInfo { get; set; }
        public int Count { get; set; }

        public DraggableItem(T itemObject, int count = 0)
        {
            Id = Guid.NewGuid();
            ActivityInfo = itemObject;
            Count = count;
        }
    }

    /// <summary>
    /// Tailwind class string shared by the display name, estimated cost, severity and description
    /// inputs of the details panel.
    /// </summary>
    private const string InputClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

    #region injected services

    /// <summary>
    /// Used on save to persist the notebook and, in the pipeline fallback, to supply the current
    /// user id and role name.
    /// </summary>
    [CascadingParameter] public required ValdetorApplicationState ApplicationState { get; set; }

    #endregion injected services

    #region parameters

    /// <summary>
    /// Source of the log, its activity info list, the activity frequencies and the dataset id;
    /// OnInitialized does no setup when it is null.
    /// </summary>
    [Parameter] public required SuperCaseView CaseView { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Receives true when submit added or updated at least one activity, false otherwise; it is
    /// invoked just before OnClose.
    /// </summary>
    [Parameter] public EventCallback<bool> OnSave { get; set; }

    #endregion parameters
    [Inject] public required MessageService MessageService { get; set; }
    [Inject] public required ILogger<ActivityInfoWizard> Logger { get; set; }
    [Inject] public required ISessionBus SessionBus { get; set; }
    [Inject] public required DragReorderService ReorderService { get; set; }
    [Inject] public required ValdetorDbService DbService { get; set; }
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }
    /// <summary>
    /// Sets list of valid severity enums
    /// </summary>
    private List<SeverityEnum> ValidSeverities { get; set; }

    /// <summary>
    /// Row whose details are shown on the right. It stays null when SetActivityInfos finds no
    /// activities, and BuildBody renders the details panel only when it is set.
    /// </summary>
    private DraggableItem<SuperActivityInfo> SelectedItem { get; set; }
    /// <summary>
    /// One row per activity found in the frequency table, most frequent first; the list is
    /// allocated before the CaseView check so BuildBody can always iterate it.
    /// </summary>
    private List<DraggableItem<SuperActivityInfo>> DraggableItemList { get; set; }
    /// <summary>
    /// Maps each activity name to the color it had when the dialog opened, either stored or from
    /// the palette. HandleOnColorChanged and IsValidActivityInfo use it as the baseline for
    /// deciding whether the user changed the color. It is filled in the same loop that creates the
    /// rows, so every row's name is a key.
    /// </summary>
    private Dictionary<string, Color> ActivityDictionary { get; set; }
    /// <summary>
    /// True while a save runs; it disables both footer buttons and puts the Save button into its
    /// loading state.
    /// </summary>
    private bool Creating { get; set; } = false;

    /// <summary>
    /// The case view's log, passed to the fast metadata cache update after saving.
    /// </summary>
    private SuperLog Log { get; set; }

    /// <summary>
    /// The log's own activity info list, not a copy. Save adds to and updates it, and cancel clears
    /// and refills it from OriginalActivityInfoList.
    /// </summary>
    public SuperActivityInfoList ActivityInfoList { get; private set; }

    // make a copy of the list in case of cancel so we can rollback if necessary 
    private List<SuperActivityInfo> OriginalActivityInfoList { get; set; }

    /// <summary>
    /// Estimated time of the selected row expressed in SelectedDurationType units. It is a single
    /// value for the whole component, so SetSelectedDurationType recomputes it each time a row is
    /// selected.
    /// </summary>
    public double? CurrentEstimatedTime { get; private set; }

    /// <summary>
    /// Units offered in the estimated time select, in this order; SetSelectedDurationType only ever
    /// picks one of these four.
    /// </summary>
    public List<TimeSpanDurationTypeEnum> ValidDurationTypes { get; private set; }
    public TimeSpanDurationTypeEnum SelectedDurationType { get; private set; }

    /// <summary>
    /// The loaded enrichment for modifying Activity Information blocks
    /// </summary>
    private ValdetorEnrichment? Enrichment { get; set; }

    /// <summary>
    /// The "Engine Controlled" notebook for storing activity information blocks
    /// </summary>
    private ValdetorEnrichmentNotebook? EngineSettingsNotebook { get; set; }

    /// <summary>
    /// DatasetId for reloading the cache after update
    /// </summary>
    private Guid DatasetId { get; set; }


    /// <summary>
    /// The order of calls matters: ActivityInfoList must be assigned before SetActivityInfos looks
    /// up stored infos, and LoadEnrichment sets the DatasetId and Enrichment that saving depends
    /// on.
    /// </summary>
    protected override void OnInitialized()
    {
        DraggableItemList = new List<DraggableItem<SuperActivityInfo>>();
        if (CaseView != null)
        {
            Log = CaseView.Log;
            ActivityInfoList = CaseView.Log.ActivityInfoList;

            // save at the start for the cancel button. Need to copy the class instance elements to get value copy
            OriginalActivityInfoList = new List<SuperActivityInfo>();
            // Each element is copied into a new SuperActivityInfo, so edits made later to the
            // stored objects do not change the snapshot that HandleOnClose restores.
            foreach (var element in ActivityInfoList.GetList())
            {
                OriginalActivityInfoList.Add(new SuperActivityInfo
                                    {
                                            ActivityName = element.ActivityName,
                                            Color = element.Color,
                                            ConformanceIssueSeverity = element.ConformanceIssueSeverity,
                                            ConformanceNotes = element.ConformanceNotes,
                                            ConformanceSource = element.ConformanceSource,
                                            Description = element.Description,
                                            DisplayName = element.DisplayName,
                                            EstimatedCost = element.EstimatedCost,
                                            EstimatedTime = element.EstimatedTime,
                                            ExpectedOrder = element.ExpectedOrder,
                                            IsDerived = element.IsDerived
                                    });
            }
            // Must run before the first render, because BuildBody iterates ValidSeverities to
            // build the severity options.
            SetValidSeverities();

            SetValidDurationTypes();
            // Also selects the first row and initializes CurrentEstimatedTime and
            // SelectedDurationType from it.
            SetActivityInfos();
            LoadEnrichment();
        }
    }

    /// <summary>
    /// Gets the enrichment. Uses the CaseView's Log to get the dataset
    /// </summary>
    private void LoadEnrichment()
    {
        // Get the Log and CaseView to find the current dataset
        var currentDatasetid = CaseView?.Log?.DatasetId;

        // Covers a missing CaseView or Log as well as an empty id. When it returns, DatasetId
        // stays Guid.Empty and Enrichment stays null, so SaveToEnrichmentBlockAsync and
        // FastUpdateMetadataAsync return early. The in-memory list is still updated by submit.
        if (currentDatasetid == null || CaseView.Log.DatasetId == Guid.Empty)
        {
            Logger.LogWarning("ActivityInfoWizard: DatasetId is empty, cannot load enrichment");
            return;
        }

        // Kept for the later cache update, pipeline lookup and cache reload, all of which skip
        // when it is Guid.Empty.
        DatasetId = CaseView.Log.DatasetId;

        // Load the enrichment
        var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);
        var pipeline = pipelineIO.GetDatasetPipeline(DatasetId);

        if (pipeline?.Enrichment != null)
        {
            Enrichment = pipeline.Enrichment;
            // May be null; SaveToEnrichmentBlockAsync searches again at save time and creates the
            // notebook if it is still missing.
            EngineSettingsNotebook = Enrichment.FindNotebook("Engine Controlled");
            Logger.LogDebug("ActivityInfoWizard: Loaded enrichment {EnrichmentId} for dataset {DatasetId}",
                Enrichment.EnrichmentId, DatasetId);
        }
        else
        {
            Logger.LogWarning("ActivityInfoWizard: No pipeline/enrichment found for dataset {DatasetId}", DatasetId);
        }
    }

    /// <summary>
    /// Gets a list of activity information from the super log and arranges it so it can be dragged over to list.
    /// </summary>
    private void SetActivityInfos()
    {
        if (CaseView == null)
        {
            return;
        }

        // Only checked for null; a null result leaves the list empty and nothing selected. The
        // rows themselves come from the frequency table below.
        var activities = CaseView.GetAllActivities()?.ToList();
        if (activities == null)
        {
            return;
        }

        // Sorted by descending count, so the most frequent activity gets the first palette color
        // and becomes the initial selection.
        var frequencies = CaseView.GetFrequencies(CaseView.Log.EventTable.ActivityColumnName)
            .List
            .OrderByDescending(a => a.Count)
            .ToList();

        ActivityDictionary = new Dictionary<string, Color>();
        var colorCount = ColorHelper.VisuallyDistinctColors.Length;

        for (int i = 0; i < frequencies.Count; i++)
        {
            var activity = frequencies[i];
            // The palette index wraps. For example, if the palette held 10 entries, the 11th most
            // frequent activity (i = 10) would reuse the first color.
            var colorNum = i % colorCount;
            var defaultColor = ColorTranslator.FromHtml(ColorHelper.VisuallyDistinctColors[colorNum]);

            var activityInfo = ActivityInfoList.FindInfo((activity.Value as string));

            // Store the color in ActivityDictionary
            Color activityColor = activityInfo?.Color != null ? ColorTranslator.FromHtml(activityInfo.Color) : defaultColor;
            ActivityDictionary[(activity.Value as string)] = activityColor;

            // Use the stored activity information, or a new one with the assigned color
            activityInfo = CaseView.Log.ActivityInfoList.FindInfo((activity.Value as string));
            // An activity with no stored info gets a new object that is not yet in the list.
            // HandleOnSubmit adds it only if IsValidActivityInfo finds something set on it.
            if (activityInfo == null)
            {
                activityInfo = new SuperActivityInfo
                               {
                                       ActivityName = (activity.Value as string),
                                       Color = ColorTranslator.ToHtml(activityColor)
                               };
            }

            // Create the DraggableItem entry
            var draggableItem = new DraggableItem<SuperActivityInfo>(activityInfo, activity.Count);
            DraggableItemList.Add(draggableItem);
        }

        // Set the first item as the selected item
        if (DraggableItemList?.Any() ?? false)
        {
            SelectedItem = DraggableItemList.First();
            SetSelectedDurationType();
        }
    }

    /// <summary>
    /// Generate the valid severity options.
    /// </summary>
    private void SetValidSeverities()
    {
        // Holds every member of SeverityEnum, ordered by underlying value as Enum.GetValues
        // returns them. These become the options of the severity select.
        ValidSeverities = Enum.GetValues(typeof(SeverityEnum))
            .Cast<SeverityEnum>().ToList();
    }

    /// <summary>
    /// Gets the severity
    /// </summary>
    /// <param name="severity"></param>
    /// <returns></returns>
    private string GetSeverityValue(SeverityEnum? severity)
    {
        // Returns the enum name for a severity that is in ValidSeverities. Null yields the empty
        // string, which matches the blank first option of the severity select.
        if (severity.HasValue && ValidSeverities.Contains(severity.Value))
        {
            return $"{severity.Value}";
        }
        return string.Empty;
    }

    /// <summary>
    /// Generate the valid duration options.
    /// </summary>
    private void SetValidDurationTypes()
    {
        ValidDurationTypes = new List<TimeSpanDurationTypeEnum>
                             {
                                     TimeSpanDurationTypeEnum.Second,
                                     TimeSpanDurationTypeEnum.Minute,
                                     TimeSpanDurationTypeEnum.Hour,
                                     TimeSpanDurationTypeEnum.Day
                             };
    }

    /// <summary>
    /// sets the timespan and durations
    /// </summary>
    private void SetSelectedDurationType()
    {
        // Resets first so a previous row's number does not carry over. A row with no stored time
        // shows an empty input with Minute preselected.
        CurrentEstimatedTime = default;
        SelectedDurationType = TimeSpanDurationTypeEnum.Minute;
        if (SelectedItem.ActivityInfo.EstimatedTime.HasValue)
        {
            var timeSpan = SelectedItem.ActivityInfo.EstimatedTime.Value;
            // Second is the fallback unit for spans under one minute.
            SelectedDurationType = TimeSpanDurationTypeEnum.Second;
            // The largest unit in which the span is at least 1 is chosen and rounded to two
            // places. For example, 36 hours gives 1.5 Day, 90 minutes gives 1.5 Hour, and 45
            // seconds falls through to 45 Second.
            if (timeSpan.TotalDays >= 1)
            {
                CurrentEstimatedTime = Math.Round(timeSpan.TotalDays, 2);
                SelectedDurationType = TimeSpanDurationTypeEnum.Day;
            }
            else if (timeSpan.TotalHours >= 1)
            {
                CurrentEstimatedTime = Math.Round(timeSpan.TotalHours, 2);
                SelectedDurationType = TimeSpanDurationTypeEnum.Hour;
            }
            else if (timeSpan.TotalMinutes >= 1)
            {
                CurrentEstimatedTime = Math.Round(timeSpan.TotalMinutes, 2);
                SelectedDurationType = TimeSpanDurationTypeEnum.Minute;
            }
            else
            {
                // The seconds value is not rounded, unlike the other three units.
                CurrentEstimatedTime = timeSpan.TotalSeconds;
            }
        }
    }

    /// <summary>
    /// gets the timespan from the selected duration type
    /// </summary>
    /// <returns></returns>
    private TimeSpan? GetTimeSpanValue()
    {
        // Converts the number in CurrentEstimatedTime using the selected unit. With 1.5 and Hour
        // this yields 90 minutes. A null number yields null, which clears EstimatedTime.
        if (CurrentEstimatedTime.HasValue)
        {
            TimeSpan timeSpan;
            switch (SelectedDurationType)
            {
                case TimeSpanDurationTypeEnum.Day:
                    timeSpan = TimeSpan.FromDays(CurrentEstimatedTime.Value);
                    break;

                case TimeSpanDurationTypeEnum.Hour:
                    timeSpan = TimeSpan.FromHours(CurrentEstimatedTime.Value);
                    break;

                case TimeSpanDurationTypeEnum.Minute:
                    timeSpan = TimeSpan.FromMinutes(CurrentEstimatedTime.Value);
                    break;

                case TimeSpanDurationTypeEnum.Second:
                    timeSpan = TimeSpan.FromSeconds(CurrentEstimatedTime.Value);
                    break;
                // Unknown units are treated as minutes, the same unit SetSelectedDurationType
                // preselects.
                default:
                    timeSpan = TimeSpan.FromMinutes(CurrentEstimatedTime.Value);
                    break;
            }
            return timeSpan;
        }
        return default;
    }

    /// <summary>
    /// Adds or updates each row in the log's list, persists the changed ones to the enrichment
    /// block and cache, then reports to the parent and closes.
    /// </summary>
    private async Task HandleOnSubmit()
    {
        // Setting Creating, yielding briefly and re-rendering puts the buttons into their
        // disabled/loading state before the save work starts.
        Creating = true;
        // wait some time to trigger UI to display work being done to user
        await Task.Delay(1);
        await InvokeAsync(StateHasChanged);
        try
        {
            var changedActivities = new List<SuperActivityInfo>();
            foreach (var item in DraggableItemList ?? Enumerable.Empty<DraggableItem<SuperActivityInfo>>())
            {
                var activityName = item.ActivityInfo.ActivityName;
                // Looks the row up by activity name in the log's list to decide between adding a
                // new info and updating a stored one.
                var existingInfo = ActivityInfoList?.FindInfo(activityName);
                if (existingInfo == null)
                {
                    // New infos are only added when the user set something that counts; a row the
                    // user never touched is not written into the list.
                    if (IsValidActivityInfo(item.ActivityInfo))
                    {
                        ActivityInfoList?.AddInfo(item.ActivityInfo);
                        changedActivities.Add(item.ActivityInfo);
                    }
                }
                else
                {
                    // Copies the editable fields from the row onto the stored info. Every row
                    // already in the list is counted as changed, whether or not it was edited.
                    existingInfo.Color = item.ActivityInfo.Color;
                    existingInfo.DisplayName = item.ActivityInfo.DisplayName;
                    existingInfo.ConformanceIssueSeverity = item.ActivityInfo.ConformanceIssueSeverity;
                    existingInfo.Description = item.ActivityInfo.Description;
                    existingInfo.ConformanceNotes = item.ActivityInfo.ConformanceNotes;
                    existingInfo.ConformanceSource = item.ActivityInfo.ConformanceSource;
                    existingInfo.EstimatedCost = item.ActivityInfo.EstimatedCost;
                    existingInfo.EstimatedTime = item.ActivityInfo.EstimatedTime;
                    existingInfo.ExpectedOrder = item.ActivityInfo.ExpectedOrder;
                    changedActivities.Add(existingInfo);
                }
            }

            // Save changed activities to Activity Information enrichment block
            if (changedActivities.Count > 0)
            {
                // Only reached with at least one changed activity. An exception here skips OnSave
                // and OnClose, so the dialog stays open and shows the error.
                await SaveToEnrichmentBlockAsync(changedActivities);
            }

            // Tells the parent whether anything was added or updated.
            var activateSave = changedActivities.Count > 0;
            await OnSave.InvokeAsync(activateSave);
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error saving activity info in wizard");
            MessageService.ShowError("Error saving: " + ex.Message);
        }
        finally
        {
            // Always clears the busy state and re-renders, whether the save succeeded or failed.
            Creating = false;
            // wait some time to trigger UI to display work being done to user
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Saves activity info changes to the Activity Information enrichment block,
    /// then updates the dataset metadata cache.
    /// </summary>
    /// <param name="activities">The activities that were modified</param>
    private async Task SaveToEnrichmentBlockAsync(List<SuperActivityInfo> activities)
    {
        // Without a loaded enrichment nothing is persisted. The in-memory list has already been
        // updated, and submit still reports and closes.
        if (Enrichment == null || activities.Count == 0)
        {
            Logger.LogWarning("ActivityInfoWizard: No enrichment available or no activities to save");
            return;
        }

        try
        {
            // Build the activity info entries from the activities
            var entries = activities.Select(info => new ActivityInfoEntry
                                                  {
                                                          ActivityName = info.ActivityName,
                                                          Color = info.Color,
                                                          DisplayName = info.DisplayName,
                                                          Description = info.Description,
                                                          EstimatedCost = info.EstimatedCost,
                                                          EstimatedTimeTicks = info.EstimatedTime?.Ticks,
                                                          IsDerived = info.IsDerived,
                                                          ExpectedOrder = info.ExpectedOrder,
                                                          ConformanceIssueSeverity = info.ConformanceIssueSeverity.HasValue
                                                            ? (int)info.ConformanceIssueSeverity.Value
                                                            : null,
                                                          ConformanceSource = info.ConformanceSource.HasValue
                                                            ? (int)info.ConformanceSource.Value
                                                            : null
                                                  }).ToList();

            // Find or create the "Engine Controlled" notebook
            if (EngineSettingsNotebook == null)
            {
                EngineSettingsNotebook = Enrichment.FindNotebook("Engine Controlled");
                if (EngineSettingsNotebook == null)
                {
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

            // Find existing Activity Information block
            var existingBlock = EngineSettingsNotebook.Blocks?.FirstOrDefault(b =>
                b.Operator is OperatorSetActivityInformation);

            // Create or update the operator
            var operatorInstance = existingBlock?.Operator as OperatorSetActivityInformation;

            // Update existing block or create new one
            if (operatorInstance != null)
            {
                // Update existing block - merge entries
                foreach (var entry in entries)
                {
                    var existing = operatorInstance.Entries.FirstOrDefault(e => e.ActivityName == entry.ActivityName);
                    if (existing != null)
                    {
                        operatorInstance.Entries.Remove(existing);
                    }
                    operatorInstance.Entries.Add(entry);
                }
            }
            else
            {
                // Create new block
                operatorInstance = new OperatorSetActivityInformation
                                   {
                                           Entries = entries
                                   };

                var block = new EnrichmentBlock(operatorInstance)
                            {
                                    Title = "Activity Information",
                                    DateCreated = DateTime.UtcNow
                            };
                EngineSettingsNotebook.AddLast(block);
            }

            // Save the notebook
            ApplicationState.SaveDatasetNotebook(EngineSettingsNotebook);

            // Use fast metadata update path: update cache only, no pipeline re-execution
            Logger.LogInformation("ActivityInfoWizard: Using fast metadata update for {Count} activities", entries.Count);
            // Refreshes the cache from the in-memory log; the pipeline runs only if this update
            // reports failure.
            await FastUpdateMetadataAsync();

            Logger.LogInformation("ActivityInfoWizard: Saved {Count} activity infos to enrichment block", entries.Count);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ActivityInfoWizard: Error saving activity info to enrichment block");
            // Rethrown so HandleOnSubmit shows the error and keeps the dialog open.
            throw;
        }
    }

    /// <summary>
    /// Updates the metadata cache directly without re-running the full pipeline.
    /// More resource-efficient when only metadata (colors, names, descriptions) changes.
    /// </summary>
    private async Task FastUpdateMetadataAsync()
    {
        // DatasetId is Guid.Empty when LoadEnrichment could not read it, and Log is null without a
        // CaseView; in either case there is nothing to update.
        if (DatasetId == Guid.Empty || Log == null)
        {
            Logger.LogWarning("ActivityInfoWizard: DatasetId or Log is empty, cannot update metadata");
            return;
        }

        // Passes the in-memory log, whose activity info list submit has just updated, as the new
        // metadata for the dataset.
        var success = await ValdetorCache.UpdateDatasetMetadataAsync(DatasetId, Log);

        if (success)
        {
            Logger.LogInformation("ActivityInfoWizard: Fast metadata update succeeded for dataset {DatasetId}", DatasetId);
        }
        else
        {
            Logger.LogWarning("ActivityInfoWizard: Fast metadata update failed, falling back to full pipeline");
            // Fall back to full pipeline execution if fast update fails
            await ExecuteEnrichmentAsync();
        }
    }

    /// <summary>
    /// Executes the enrichment pipeline and reloads the cache.
    /// This is the fallback method when fast metadata update is not possible.
    /// </summary>
    private async Task ExecuteEnrichmentAsync()
    {
        // Needs both the enrichment, to find its pipeline, and the dataset id, to reload the
        // cache.
        if (Enrichment == null || DatasetId == Guid.Empty)
        {
            return;
        }

        // Get the pipeline that contains this enrichment
        var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(Enrichment.EnrichmentId);
        if (pipeline == null)
        {
            Logger.LogWarning("ActivityInfoWizard: No pipeline found for enrichment {EnrichmentId}",
                Enrichment.EnrichmentId);
            return;
        }

        // Queue the pipeline for execution
        var queuedPipeline = DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(
            pipeline.DatasetPipelineId,
            ApplicationState.GetCurrentUserId(),
            Environment.MachineName);

        // Run the pipeline
        var result = await DatasetPipelineHelper.RunPipeLine(
            DbService.Database,
            pipeline.DatasetPipelineId,
            queuedPipeline.ExecutionId,
            llmService: null,
            preSaveAction: null,
            onBlocksLoaded: null,
            onBlockProgress: null);

        // A failed run is only logged; the cache reload below still happens.
        if (!result.Success)
        {
            Logger.LogWarning("ActivityInfoWizard: Pipeline execution completed with error: {Error}",
                result.ErrorMessage);
        }

        // Reload the dataset in cache
        var userId = ApplicationState.GetCurrentUserId();
        var roleName = ApplicationState.GetCurrentRoleName();
        // Reloads the dataset for the current user and role so subsequent views read the updated
        // data.
        await ValdetorCache.ReloadDataset(userId, roleName, DatasetId);

        Logger.LogDebug("ActivityInfoWizard: Reloaded dataset {DatasetId} in cache", DatasetId);
    }

    /// <summary>
    /// Decides whether a row with no stored info is worth adding. A color different from its
    /// starting palette color, a description, display name, severity, notes or source all count.
    /// Cost, time and expected order alone do not.
    /// </summary>
    private bool IsValidActivityInfo(SuperActivityInfo activityInfo)
    {
        if (activityInfo != null)
        {
            // The key always exists, because every row's activity name was added to
            // ActivityDictionary in SetActivityInfos.
            if (activityInfo.Color != ColorTranslator.ToHtml(ActivityDictionary[activityInfo.ActivityName]))
            {
                return true;
            }

            if (!string.IsNullOrEmpty(activityInfo.Description) ||
                 !string.IsNullOrEmpty(activityInfo.DisplayName) ||
                 activityInfo.ConformanceIssueSeverity != null)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(activityInfo.ConformanceNotes) ||
                 activityInfo.ConformanceSource != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Switches the details panel to the clicked row. SetSelectedDurationType rewrites the shared
    /// time number and unit from that row's stored span before the re-render.
    /// </summary>
    private async Task HandleOnItemSelected(DraggableItem<SuperActivityInfo> item)
    {
        try
        {
            SelectedItem = item;
            SetSelectedDurationType();
            // wait some time to trigger UI to display work being done to user
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnItemSelected));
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// A null value is ignored, but an emptied field sets DisplayName to an empty string, which
    /// IsValidActivityInfo does not count as set.
    /// </summary>
    private void HandleOnDisplayNameChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    activityObject.DisplayName = $"{args.Value}";
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnDisplayNameChanged));
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Same pattern as the display name: an emptied textarea stores an empty description.
    /// </summary>
    private void HandleOnDescriptionChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    activityObject.Description = $"{args.Value}";
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnDescriptionChanged));
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// A parsed severity marks the source as User, which shows the user icon. The blank option, or
    /// any text that does not parse, clears both severity and source.
    /// </summary>
    private void HandleOnSeverityChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    if (Enum.TryParse($"{args.Value}", out SeverityEnum value))
                    {
                        activityObject.ConformanceIssueSeverity = value;
                        activityObject.ConformanceSource = ConformanceIssueSourceEnum.User;
                        return;
                    }
                }
            }
            activityObject.ConformanceIssueSeverity = default;
            activityObject.ConformanceSource = default;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnSeverityChanged));
            MessageService.ShowError(ex.Message);
        }
    }

    private void HandleOnCostChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    // Parsing uses the invariant culture and allows thousands separators, so
                    // "1,234.5" becomes 1234.5 whatever the browser locale.
                    if (double.TryParse($"{args.Value}", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var cost))
                    {
                        activityObject.EstimatedCost = cost;
                        return;
                    }
                }
            }
            // Empty or unparsable input resets the cost rather than keeping the old value.
            activityObject.EstimatedCost = default;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnCostChanged));
            MessageService.ShowError(ex.Message);
        }
    }

    private void HandleOnEstimatedTimeChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    // Unlike cost, empty or unparsable input leaves both CurrentEstimatedTime and
                    // EstimatedTime unchanged.
                    if (double.TryParse($"{args.Value}", NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var currentEstimatedTime))
                    {
                        CurrentEstimatedTime = currentEstimatedTime;
                        activityObject.EstimatedTime = GetTimeSpanValue();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnEstimatedTimeChanged));
            MessageService?.ShowError(ex);
        }
    }

    private void HandleOnDurationTypeChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    // Changing the unit reinterprets the same number instead of converting it. For
                    // example, 90 with Minute is 90 minutes; switching to Hour stores 90 hours. If
                    // no number is set, EstimatedTime becomes null.
                    if (Enum.TryParse($"{args.Value}", out TimeSpanDurationTypeEnum value))
                    {
                        SelectedDurationType = value;
                        activityObject.EstimatedTime = GetTimeSpanValue();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnDurationTypeChanged));
            MessageService?.ShowError(ex);
        }
    }

    private void HandleOnColorChanged(SuperActivityInfo activityObject, ChangeEventArgs args)
    {
        try
        {
            if (args is not null)
            {
                if (args.Value != null)
                {
                    // Upper-cased so it compares equal to the upper-case hex that
                    // ColorTranslator.ToHtml produces for the baseline color.
                    var hexColor = $"{args.Value}".ToUpper();
                    var originalColor = ColorTranslator.ToHtml(ActivityDictionary[activityObject.ActivityName]);
                    // Color is only written when the pick differs from the starting color, so
                    // picking the starting color leaves Color as it was.
                    if (originalColor != hexColor)
                    {
                        activityObject.Color = hexColor;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error in {Class}::{Method}", nameof(ActivityInfoWizard), nameof(HandleOnColorChanged));
            MessageService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// The severity select is disabled when the severity came from a rule. It is only called while
    /// SelectedItem is set.
    /// </summary>
    private bool DisabledForSourceRule()
    {
        if (SelectedItem.ActivityInfo.ConformanceSource is ConformanceIssueSourceEnum.Rule)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Rows are matched by their Guid Id rather than by reference or activity name.
    /// </summary>
    private bool IsSelectedActivity(DraggableItem<SuperActivityInfo> item)
    {
        return SelectedItem != null && item != null && SelectedItem.Id == item.Id;
    }

    /// <summary>
    /// Used by both the Cancel button and the dialog's own close. It restores the snapshot taken in
    /// OnInitialized, discarding every in-place edit since the dialog opened, and then notifies the
    /// parent.
    /// </summary>
    private async Task HandleOnClose()
    {
        ActivityInfoList.Clear();
        foreach (var element in OriginalActivityInfoList)
        {
            ActivityInfoList.AddInfo(element);
        }
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// The dialog is always shown while this component is rendered. The header, body and footer are
    /// passed as render fragments whose sequence numbers do not overlap, and these numbers must
    /// stay fixed per source position for Blazor's diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "50%");
        builder.AddComponentParameter(2, "Height", "90%");
        builder.AddComponentParameter(3, "IsDialogShown", true);
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleOnClose));
        builder.AddAttribute(5, "Header", (RenderFragment)BuildHeader);
        builder.AddAttribute(9, "Body", (RenderFragment)BuildBody);
        builder.AddAttribute(140, "Footer", (RenderFragment)BuildFooter);
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "tw-pt-4 tw-font-Poppins tw-font-semibold tw-text-xl");
        builder.AddContent(8, L["ActivityInfo.ActivityInformation"].Value);
        builder.CloseElement();
    }

    private void BuildBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "tw-flex tw-w-full tw-space-x-4 tw-h-full");

        // activity list
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "tw-h-full tw-flex tw-flex-col tw-w-1/2 tw-space-y-1");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tw-flex tw-items-end tw-justify-start");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "tw-text-lg");
        builder.AddContent(18, L["ActivityInfo.Activities"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "tw-w-full tw-flex-1 tw-overflow-y-auto tw-divide-y");
        // One row per activity showing its name, event count and a swatch; the selected row gets a
        // darker background.
        foreach (var item in DraggableItemList)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class",
                "tw-px-2 tw-py-4 tw-flex tw-items-center tw-justify-between hover:tw-bg-containerwrapper hover:tw-bg-opacity-50 " +
                (IsSelectedActivity(item) ? "tw-bg-containerwrapper tw-bg-opacity-30" : ""));
            // Clicking anywhere on the row selects it through HandleOnItemSelected.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleOnItemSelected(item)));
            builder.AddAttribute(25, "id", $"row-{item.Id}");
            builder.AddAttribute(26, "data-id", (object)item.Id);

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-flex-1 tw-flex tw-flex-col tw-items-start tw-space-x-2 tw-cursor-pointer tw-text-secondary");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "tw-w-76");
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "tw-truncate tw-text-secondary tw-font-medium tw-text-base");
            builder.AddContent(33, item.ActivityInfo.ActivityName);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-text-sm");
            builder.OpenElement(37, "p");
            builder.AddContent(38, (object)item.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "input");
            builder.AddAttribute(41, "type", "color");
            // The swatch is display-only; color is edited in the details panel.
            builder.AddAttribute(42, "disabled");
            builder.AddAttribute(43, "value", item.ActivityInfo.Color);
            builder.AddAttribute(44, "class", "tw-w-6 tw-h-6");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // details of the selected activity
        if (SelectedItem != null)
        {
            // The details panel is rendered only when a row is selected.
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-flex tw-flex-col tw-flex-1 tw-h-full tw-pt-8 tw-space-y-4");

            // display name
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "tw-space-y-1");
            builder.OpenElement(49, "label");
            builder.AddAttribute(50, "for", "displayName");
            builder.AddContent(51, L["Label.DisplayName"].Value);
            builder.CloseElement();
            builder.OpenElement(53, "input");
            builder.AddAttribute(54, "type", "text");
            builder.AddAttribute(55, "class", InputClass);
            builder.AddAttribute(56, "value", SelectedItem.ActivityInfo.DisplayName);
            // The handlers read SelectedItem when the event fires, so edits go to the row that is
            // selected at that moment.
            builder.AddAttribute(57, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnDisplayNameChanged(SelectedItem.ActivityInfo, x)));
            builder.AddAttribute(58, "id", "displayName");
            builder.CloseElement();
            builder.CloseElement();

            // color
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "tw-space-y-1");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "for", "color");
            builder.AddContent(64, L["ActivityInfo.Color"].Value);
            builder.CloseElement();
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "color");
            builder.AddAttribute(68, "class", "tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-h-10 tw-cursor-pointer tw-border-0 tw-appearance-none tw-bg-transparent");
            builder.AddAttribute(69, "value", SelectedItem.ActivityInfo.Color);
            builder.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnColorChanged(SelectedItem.ActivityInfo, x)));
            builder.AddAttribute(71, "id", "color");
            builder.CloseElement();
            builder.CloseElement();

            // estimated cost
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "tw-space-y-1");
            builder.OpenElement(75, "label");
            builder.AddAttribute(76, "for", "estimatedCost");
            builder.AddContent(77, L["ActivityInfo.EstimatedCost"].Value);
            builder.CloseElement();
            builder.OpenElement(79, "input");
            builder.AddAttribute(80, "type", "number");
            builder.AddAttribute(81, "class", InputClass);
            builder.AddAttribute(82, "value", (object?)SelectedItem.ActivityInfo.EstimatedCost);
            builder.AddAttribute(83, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnCostChanged(SelectedItem.ActivityInfo, x)));
            builder.AddAttribute(84, "id", "estimatedCost");
            builder.CloseElement();
            builder.CloseElement();

            // estimated time
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "tw-space-y-1");
            builder.OpenElement(88, "label");
            builder.AddAttribute(89, "for", "estimatedTime");
            builder.AddContent(90, L["ActivityInfo.EstimatedTime"].Value);
            builder.CloseElement();
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "tw-flex tw-space-x-2");
            builder.OpenElement(94, "input");
            builder.AddAttribute(95, "class", "tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-p-2 tw-w-2/3");
            builder.AddAttribute(96, "type", "number");
            builder.AddAttribute(97, "placeholder", "");
            // Shows the shared number computed for the selected row, not a stored per-row value.
            builder.AddAttribute(98, "value", (object?)CurrentEstimatedTime);
            builder.AddAttribute(99, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnEstimatedTimeChanged(SelectedItem.ActivityInfo, x)));
            builder.CloseElement();
            builder.OpenElement(101, "select");
            builder.AddAttribute(102, "class", "tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-p-2 tw-w-1/3");
            builder.AddAttribute(103, "value", (object)SelectedDurationType);
            builder.AddAttribute(104, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnDurationTypeChanged(SelectedItem.ActivityInfo, x)));
            // Option values are enum names, which HandleOnDurationTypeChanged parses back with
            // Enum.TryParse.
            foreach (var durationType in ValidDurationTypes)
            {
                builder.OpenElement(105, "option");
                builder.AddAttribute(106, "value", (object)durationType);
                builder.AddContent(107, (object)durationType);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // conformance severity
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "tw-space-y-1");
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "tw-flex tw-space-y-1 tw-space-x-2");
            builder.OpenElement(113, "label");
            builder.AddAttribute(114, "for", "severity");
            builder.AddContent(115, L["ActivityInfo.ConformanceIssueSeverity"].Value);
            builder.CloseElement();
            // Shows a rule or user icon next to the label depending on where the current severity
            // came from; no icon is shown when there is no source.
            switch (SelectedItem.ActivityInfo.ConformanceSource)
            {
                case ConformanceIssueSourceEnum.Rule:
                    builder.AddMarkupContent(116, "<i class=\"fas fa-exclamation-triangle tw-text-secondary\" title=\"Rule\"></i>");
                    break;
                case ConformanceIssueSourceEnum.User:
                    builder.AddMarkupContent(117, "<i class=\"fas fa-user tw-text-secondary\" title=\"User\"></i>");
                    break;
            }
            builder.CloseElement();
            builder.OpenElement(119, "select");
            builder.AddAttribute(120, "class", InputClass);
            builder.AddAttribute(121, "value", GetSeverityValue(SelectedItem.ActivityInfo.ConformanceIssueSeverity));
            builder.AddAttribute(122, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnSeverityChanged(SelectedItem.ActivityInfo, x)));
            // Locks the select for rule-sourced severities, so the user cannot overwrite them
            // here.
            builder.AddAttribute(123, "disabled", DisabledForSourceRule());
            // Blank first option: choosing it fails to parse and clears the severity.
            builder.OpenElement(124, "option");
            builder.CloseElement();
            // The options carry no value attribute, so the browser submits their text, which is
            // the enum name that HandleOnSeverityChanged parses.
            foreach (var severity in ValidSeverities)
            {
                builder.OpenElement(125, "option");
                builder.AddContent(126, (object)severity);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // description
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "tw-space-y-1");
            builder.OpenElement(130, "label");
            builder.AddAttribute(131, "for", "description");
            builder.AddContent(132, L["Label.Description"].Value);
            builder.CloseElement();
            builder.OpenElement(134, "textarea");
            builder.AddAttribute(135, "id", "description");
            builder.AddAttribute(136, "class", InputClass);
            builder.AddAttribute(137, "rows", "3");
            builder.AddAttribute(138, "value", SelectedItem.ActivityInfo.Description);
            builder.AddAttribute(139, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, x => HandleOnDescriptionChanged(SelectedItem.ActivityInfo, x)));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

        builder.OpenComponent<SuperButton>(143);
        // Cancel is disabled during a save, so the snapshot cannot be restored while the save is
        // running.
        builder.AddComponentParameter(144, "Disabled", Creating);
        builder.AddComponentParameter(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnClose));
        builder.AddComponentParameter(146, "ButtonStyle", ButtonStyle.Outline);
        builder.AddComponentParameter(147, "ButtonClassColor", "danger");
        builder.AddAttribute(148, "ChildContent", (RenderFragment)(content => content.AddContent(149, L["Action.Cancel"].Value)));
        builder.CloseComponent();

        builder.OpenComponent<SuperButton>(151);
        builder.AddComponentParameter(152, "ButtonType", ButtonType.Submit);
        builder.AddComponentParameter(153, "Loading", Creating);
        builder.AddComponentParameter(154, "Disabled", Creating);
        // Submits every row through HandleOnSubmit; Creating shows the loading state and blocks
        // repeated clicks.
        builder.AddComponentParameter(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOnSubmit));
        builder.AddAttribute(156, "ChildContent", (RenderFragment)(content => content.AddContent(157, L["Action.Save"].Value)));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
