/*
 * A Blazor dialog that edits one edge between two activities of a process log: its description,
 * conformance issue severity and the source of that severity. OnInitialized looks up the log's
 * edge entry for the two activity names and copies it, or starts a blank one, into
 * CurrentEdgeInfo. It then loads the dataset pipeline's enrichment, its "Engine Controlled"
 * notebook and the edge block in that notebook. The render tree binds the text area and severity
 * select to that copy, so the log does not change until Save. Save writes the copy back into the
 * log's edge list and upserts a matching entry in an OperatorSetEdgeInformation block, then saves
 * the notebook and refreshes the cached dataset metadata. When that quick refresh reports failure,
 * it falls back to a full pipeline run and cache reload, while IsSaving drives the overlay and
 * disables both buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Blazor.SimpleComponents.Inputs;
using valdetor.Blazor.SimpleComponents.Label;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Enrichment.Operators.Edge;
using valdetor.Engine.Model.Super;
using valdetor.Studio.ApplicationState;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.EdgeInfo;

/// <summary>
/// Component for editing edge information including description, conformance issue severity, and styling.
/// </summary>
public class EdgeInfoEditor : ComponentBase
{
    /// <summary>
    /// Gets or sets the current application state.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    /// <summary>
    /// Localization service for use across shared / authorization resources.
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// The message service
    /// </summary>
    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; }

    /// <summary>
    /// The page logger
    /// </summary>
    [Inject]
    private ILogger<EdgeInfoEditor> Logger { get; set; }

    /// <summary>
    /// Gets or sets the process log containing edge info data.
    /// </summary>
    [Parameter]
    public SuperLog Log { get; set; }

    /// <summary>
    /// Gets or sets the name of the first connected activity.
    /// </summary>
    [Parameter]
    public string FirstActivityName { get; set; }

    /// <summary>
    /// Gets or sets the name of the last connected activity.
    /// </summary>
    [Parameter]
    public string LastActivityName { get; set; }

    /// <summary>
    /// Gets or sets the dataset ID.
    /// </summary>
    [Parameter]
    public Guid DatasetId { get; set; }

    /// <summary>
    /// Called when the dialog is closed.
    /// </summary>
    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    /// <summary>
    /// Called when the edge info is saved.
    /// </summary>
    [Parameter]
    public EventCallback<SuperEdgeInfo> OnSave { get; set; }

    /// <summary>
    /// Gets the current edge info being edited.
    /// </summary>
    public SuperEdgeInfo CurrentEdgeInfo { get; private set; }

    /// <summary>
    /// Gets or sets the database service.
    /// </summary>
    [Inject]
    public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

    /// <summary>
    /// Gets or sets the enrichment containing this edge's data.
    /// </summary>
    private ValdetorEnrichment Enrichment { get; set; }

    /// <summary>
    /// Gets or sets the "Engine Controlled" notebook.
    /// </summary>
    private ValdetorEnrichmentNotebook EngineSettingsNotebook { get; set; }

    /// <summary>
    /// Gets or sets the existing SetEdgeInformation block.
    /// </summary>
    private EnrichmentBlock ExistingBlock { get; set; }

    /// <summary>
    /// Whether a save operation is in progress.
    /// </summary>
    private bool IsSaving { get; set; }

    /// <summary>
    /// Initializes the component and finds or creates edge info.
    /// </summary>
    protected override void OnInitialized()
    {
        // Without a Log nothing is set up: CurrentEdgeInfo stays null and the enrichment is not
        // loaded.
        if (Log != null)
        {
            // Both names must be non-empty and the edge list present; otherwise CurrentEdgeInfo
            // also stays null, although the enrichment is still loaded below.
            if (Log.EdgeInfoList != null && !string.IsNullOrEmpty(FirstActivityName) && !string.IsNullOrEmpty(LastActivityName))
            {
                // The same name pair is used again in Save, through the copy's ActivityName1 and
                // ActivityName2, to find the entry to overwrite.
                var existingInfo = Log.EdgeInfoList.FindEdgeInfo(FirstActivityName, LastActivityName);
                if (existingInfo == null)
                {
                    CurrentEdgeInfo = new SuperEdgeInfo
                    {
                        ActivityName1 = FirstActivityName,
                        ActivityName2 = LastActivityName
                    };
                    // The new object stays out of the log until Save adds it, so closing without
                    // saving leaves no entry behind.
                }
                else
                {
                    // The existing entry is copied field by field rather than referenced, so
                    // dialog edits touch only the copy and Cancel leaves the log's entry as it
                    // was. Save copies the same six fields back.
                    CurrentEdgeInfo = new SuperEdgeInfo
                    {
                        ActivityName1 = existingInfo.ActivityName1,
                        ActivityName2 = existingInfo.ActivityName2,
                        Color = existingInfo.Color,
                        ConformanceIssueSeverity = existingInfo.ConformanceIssueSeverity,
                        Description = existingInfo.Description,
                        ConformanceSource = existingInfo.ConformanceSource
                    };
                }
            }

            // Runs after the edge copy is set up, and still runs when the names or the edge list
            // are missing.
            LoadEnrichment();
        }
    }

    /// <summary>
    /// Loads the dataset's enrichment to save edge info as an entry.
    /// </summary>
    private void LoadEnrichment()
    {
        // An empty id means no pipeline can be looked up; Enrichment stays null and later saves go
        // through the fast metadata path alone.
        if (DatasetId == Guid.Empty)
        {
            Logger?.LogWarning("EdgeInfoEditor: DatasetId is empty, cannot load enrichment");
            return;
        }

        var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);
        // The pipeline is read once, at initialization; the enrichment object taken from it is the
        // one modified and saved later by SaveToEnrichmentBlockAsync.
        var pipeline = pipelineIO.GetDatasetPipeline(DatasetId);
        if (pipeline?.Enrichment != null)
        {
            Enrichment = pipeline.Enrichment;
            // The notebook may be absent here; SaveToEnrichmentBlockAsync looks it up again, or
            // creates it, when it is still null at save time.
            EngineSettingsNotebook = Enrichment.FindNotebook("Engine Controlled");

            if (EngineSettingsNotebook?.Blocks != null)
            {
                // Only the first block whose operator is OperatorSetEdgeInformation is kept; edges
                // are stored as entries of that one block, keyed by their name pair.
                ExistingBlock = EngineSettingsNotebook.Blocks
                    .FirstOrDefault(b => b.Operator is OperatorSetEdgeInformation);
            }

            Logger?.LogDebug("EdgeInfoEditor: Loaded enrichment {EnrichmentId} for dataset {DatasetId}",
                Enrichment.EnrichmentId, DatasetId);
        }
        else
        {
            Logger?.LogWarning("EdgeInfoEditor: No pipeline/enrichment found for dataset {DatasetId}", DatasetId);
        }
    }

    /// <summary>
    /// Handles the severity dropdown change event.
    /// </summary>
    /// <param name="args">The change event arguments.</param>
    private async Task HandleOnConformanceIssueSeverityChanged(ChangeEventArgs args)
    {
        try
        {
            // A null CurrentEdgeInfo throws here and is caught below, so it ends as a logged error
            // and an error message rather than an unhandled exception.
            ArgumentNullException.ThrowIfNull(CurrentEdgeInfo);
            if ((args != null) && (args.Value != null))
            {
                // The placeholder option has an empty value, so picking it makes the parse fail
                // and clears severity and source together, as a null value does. A parsed value
                // always marks the source as User, replacing any earlier source.
                if (Enum.TryParse($"{args.Value}", out valdetor.Engine.Types.SeverityEnum severityEnum))
                {
                    CurrentEdgeInfo.ConformanceIssueSeverity = severityEnum;
                    CurrentEdgeInfo.ConformanceSource = valdetor.Engine.Model.Super.ConformanceIssueSourceEnum.User;
                }
                else
                {
                    CurrentEdgeInfo.ConformanceIssueSeverity = null;
                    CurrentEdgeInfo.ConformanceSource = null;
                }
            }
            else
            {
                CurrentEdgeInfo.ConformanceIssueSeverity = null;
                CurrentEdgeInfo.ConformanceSource = null;
            }

            // Yields once, then requests a re-render on the component's dispatcher so the source
            // icon and the select's disabled state reflect the new values.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception exc)
        {
            Logger?.LogError(exc, "Error in {Class}::{Method}", nameof(EdgeInfoEditor), nameof(HandleOnConformanceIssueSeverityChanged));
            MessageService?.ShowError(exc);
        }
    }

    /// <summary>
    /// Saves edge info and persists to both in-memory and enrichment database.
    /// </summary>
    private async Task Save()
    {
        // This check sits outside the try block, so a null edge throws to the caller before
        // IsSaving is set and before the overlay is shown.
        ArgumentNullException.ThrowIfNull(CurrentEdgeInfo);
        IsSaving = true;
        // Renders the saving overlay and disabled buttons before the awaited work starts.
        await InvokeAsync(StateHasChanged);

        try
        {
            // Looked up again at save time; when found, its fields are overwritten in place, so
            // the object itself stays where it is in the list.
            var existingInfo = Log?.EdgeInfoList?.FindEdgeInfo(CurrentEdgeInfo.ActivityName1, CurrentEdgeInfo.ActivityName2);
            if (existingInfo != null)
            {
                existingInfo.ActivityName1 = CurrentEdgeInfo.ActivityName1;
                existingInfo.ActivityName2 = CurrentEdgeInfo.ActivityName2;
                existingInfo.Color = CurrentEdgeInfo.Color;
                existingInfo.ConformanceIssueSeverity = CurrentEdgeInfo.ConformanceIssueSeverity;
                existingInfo.Description = CurrentEdgeInfo.Description;
                existingInfo.ConformanceSource = CurrentEdgeInfo.ConformanceSource;
            }
            else if (Log?.EdgeInfoList != null)
            {
                // A new edge is added only when the list exists; with no Log or edge list, this
                // in-memory step is skipped but the enrichment save below still runs.
                Log.EdgeInfoList.AddEdgeInfo(CurrentEdgeInfo);
            }

            // The block save runs first and OnSave only after it, so the parent is notified only
            // when the notebook and cache steps finished without throwing. Any exception skips
            // OnSave and shows its message instead.
            await SaveToEnrichmentBlockAsync();
            await OnSave.InvokeAsync(CurrentEdgeInfo);
        }
        catch (Exception exc)
        {
            Logger?.LogError(exc, "Error saving edge info for {Edge}", $"{FirstActivityName} -> {LastActivityName}");
            MessageService.ShowError("Error saving: " + exc.Message);
        }
        finally
        {
            // The finally block clears the saving state on both success and error, so the overlay
            // disappears and the buttons become usable again.
            IsSaving = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Saves edge info to the enrichment's Engine Controlled notebook.
    /// </summary>
    private async Task SaveToEnrichmentBlockAsync()
    {
        ArgumentNullException.ThrowIfNull(CurrentEdgeInfo);

        // With no enrichment loaded there is no notebook to write to; only the cache metadata is
        // updated from the Log.
        if (Enrichment == null)
        {
            Logger?.LogWarning("EdgeInfoEditor: No enrichment available, attempting fast metadata update");
            await FastUpdateMetadataAsync();
            return;
        }

        // The entry stores severity and source as integers. Each is cast and assigned only when
        // set, so a cleared value is not written to the entry here.
        var entry = new EdgeInfoEntry
        {
            ActivityName1 = CurrentEdgeInfo.ActivityName1,
            ActivityName2 = CurrentEdgeInfo.ActivityName2,
            Color = CurrentEdgeInfo.Color,
            Description = CurrentEdgeInfo.Description
        };

        if (CurrentEdgeInfo.ConformanceIssueSeverity.HasValue)
        {
            entry.ConformanceIssueSeverity = (int)CurrentEdgeInfo.ConformanceIssueSeverity.Value;
        }

        if (CurrentEdgeInfo.ConformanceSource.HasValue)
        {
            entry.ConformanceSource = (int)CurrentEdgeInfo.ConformanceSource.Value;
        }

        // Finds or creates the notebook only when it was not loaded at initialization. A new one
        // gets order 50 and is added to the enrichment, so a later lookup by name finds it.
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
                    NotebookOrder = 50m,
                    Enrichment = Enrichment,
                    EngineGenerated = false,
                    DateCreated = DateTime.UtcNow
                };
                Enrichment.AddNotebook(EngineSettingsNotebook);
            }
        }

        // Upsert by name pair: the first entry with the same two names is removed and the new one
        // appended. For example, entries A->B and B->C, saved again for A->B, become B->C and
        // A->B.
        if (ExistingBlock?.Operator is OperatorSetEdgeInformation existingOp)
        {
            var existingEntry = existingOp.Entries
                .FirstOrDefault(e => e.ActivityName1 == entry.ActivityName1 &&
                                    e.ActivityName2 == entry.ActivityName2);

            if (existingEntry != null)
            {
                existingOp.Entries.Remove(existingEntry);
            }
            existingOp.Entries.Add(entry);
        }
        else
        {
            // With no existing block, a new one holding just this entry is appended to the
            // notebook. ExistingBlock is then set, so later saves from this dialog update that
            // block instead of adding another.
            var edgeInfoOp = new OperatorSetEdgeInformation
            {
                Entries = new List<EdgeInfoEntry> { entry }
            };

            var block = new EnrichmentBlock(edgeInfoOp)
            {
                Title = "Edge Information",
                DateCreated = DateTime.UtcNow
            };
            EngineSettingsNotebook.AddLast(block);
            ExistingBlock = block;
        }

        // The notebook is saved before the cache update, so a fallback pipeline run in
        // ExecuteEnrichmentAsync comes after this write.
        ApplicationState.SaveDatasetNotebook(EngineSettingsNotebook);

        Logger?.LogInformation("EdgeInfoEditor: Using fast metadata update for edge {Edge}",
            $"{CurrentEdgeInfo.ActivityName1} -> {CurrentEdgeInfo.ActivityName2}");
        await FastUpdateMetadataAsync();

        Logger?.LogInformation("EdgeInfoEditor: Saved edge info for {Edge} to enrichment block",
            $"{CurrentEdgeInfo.ActivityName1} -> {CurrentEdgeInfo.ActivityName2}");
    }

    /// <summary>
    /// Fast-updates cache metadata directly without running the pipeline.
    /// </summary>
    private async Task FastUpdateMetadataAsync()
    {
        // Needs both the dataset id and the Log, since the metadata update is passed the Log that
        // Save changed in memory. Otherwise it returns without updating and without falling back.
        if (DatasetId == Guid.Empty || Log == null)
        {
            Logger?.LogWarning("EdgeInfoEditor: DatasetId or Log is empty, cannot update metadata");
            return;
        }

        // Only a false result triggers the pipeline fallback below.
        var success = await valdetor.Studio.TenantCache.ValdetorCache.UpdateDatasetMetadataAsync(DatasetId, Log);

        if (success)
        {
            Logger?.LogInformation("EdgeInfoEditor: Fast metadata update succeeded for dataset {DatasetId}", DatasetId);
        }
        else
        {
            Logger?.LogWarning("EdgeInfoEditor: Fast metadata update failed, falling back to full pipeline");
            // ExecuteEnrichmentAsync returns at once when no enrichment was loaded, so on the
            // no-enrichment path a failed quick update ends with only this warning.
            await ExecuteEnrichmentAsync();
        }
    }

    /// <summary>
    /// Executes enrichment pipeline to persist edge info modifications to cache.
    /// </summary>
    private async Task ExecuteEnrichmentAsync()
    {
        if (Enrichment == null || DatasetId == Guid.Empty)
        {
            return;
        }

        // The pipeline is fetched again from the database by enrichment id rather than kept from
        // initialization.
        var pipelineDb = DbService.Database.DatasetPipelines.GetPipelineFromEnrichment(Enrichment.EnrichmentId);
        if (pipelineDb == null)
        {
            Logger?.LogWarning("EdgeInfoEditor: No pipeline found for enrichment {EnrichmentId}", Enrichment.EnrichmentId);
            return;
        }

        // The queue entry supplies the execution id used by the run below; it is recorded with the
        // current user and this machine's name.
        var queueEntry = DbService.Database.DatasetPipelineQueue.AddPipelineToQueue(
            pipelineDb.DatasetPipelineId,
            ApplicationState.GetCurrentUserId(),
            Environment.MachineName);

        var result = await valdetor.SolutionIO.Helpers.DatasetPipelineHelper.RunPipeLine(
            DbService.Database,
            pipelineDb.DatasetPipelineId,
            queueEntry.ExecutionId);

        // A failed run is only logged; the cache reload below still happens and no error is shown
        // to the user.
        if (!result.Success)
        {
            Logger?.LogWarning("EdgeInfoEditor: Pipeline execution completed with error: {Error}", result.ErrorMessage);
        }

        var userId = ApplicationState.GetCurrentUserId();
        var roleName = ApplicationState.GetCurrentRoleName();
        // Reloads the dataset for the current user and role so the cache reflects what the
        // pipeline produced.
        await valdetor.Studio.TenantCache.ValdetorCache.ReloadDataset(userId, roleName, DatasetId);

        Logger?.LogDebug("EdgeInfoEditor: Reloaded dataset {DatasetId} in cache", DatasetId);
    }

    /// <summary>
    /// Determines whether the severity dropdown should be disabled because the edge's
    /// severity was set by a rule.
    /// </summary>
    /// <returns>True if the edge's ConformanceSource is Rule; false otherwise.</returns>
    private bool DisabledForSourceRule()
    {
        // With no edge loaded the dropdown stays enabled.
        if (CurrentEdgeInfo == null)
        {
            return false;
        }
        // Only a Rule source locks the dropdown; User or no source leaves it editable, so a
        // user-chosen severity can be changed again.
        switch (CurrentEdgeInfo.ConformanceSource)
        {
            case valdetor.Engine.Model.Super.ConformanceIssueSourceEnum.Rule:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Renders the edge editing dialog.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are constants per call site, as the render tree diff expects; each
        // RenderFragment below numbers its own builder from 0.
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "45%");
        // Always shown while the component exists. The dialog's close action and the Cancel button
        // both raise OnClose with true, and neither writes the copy back.
        builder.AddComponentParameter(2, "IsDialogShown", true);
        builder.AddComponentParameter(3, "OnCloseDialog",
            EventCallback.Factory.Create(this, async () => await OnClose.InvokeAsync(true)));

        builder.AddAttribute(4, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(0, "div");
            header.AddAttribute(1, "class", "tw-font-Poppins tw-font-medium tw-text-xl");
            header.AddContent(2, L["EdgeInfo.EditEdge"].Value);
            header.AddContent(3, " - ");
            header.AddContent(4, CurrentEdgeInfo.ActivityName1);
            header.AddContent(5, " -> ");
            header.AddContent(6, CurrentEdgeInfo.ActivityName2);
            header.CloseElement();
        }));

        builder.AddAttribute(5, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(0, "div");
            body.AddAttribute(1, "class", "tw-relative");

            // The overlay is positioned absolutely over the form inside the relative wrapper, and
            // appears between Save's two re-renders.
            if (IsSaving)
            {
                body.OpenElement(2, "div");
                body.AddAttribute(3, "class", "tw-absolute tw-inset-0 tw-bg-background/80 tw-z-50 tw-flex tw-items-center tw-justify-center");
                body.OpenElement(4, "div");
                body.AddAttribute(5, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-3");
                body.AddMarkupContent(6, "<div class=\"tw-animate-spin tw-rounded-full tw-h-8 tw-w-8 tw-border-b-2 tw-border-primary\"></div>");
                body.OpenElement(7, "span");
                body.AddAttribute(8, "class", "tw-text-bodytext");
                body.AddContent(9, L["Common.Saving"].Value);
                body.CloseElement();
                body.CloseElement();
                body.CloseElement();
            }

            body.OpenElement(10, "div");
            body.AddAttribute(11, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-space-y-3");

            body.OpenComponent<ValdetorSimpleInputTextArea>(12);
            body.AddComponentParameter(13, "LabelText", L["Label.Description"].Value);
            body.AddComponentParameter(14, "Rows", (int?)4);
            body.AddComponentParameter(15, "PlaceHolderText", L["EdgeInfo.EnterDescriptionPlaceholder"].Value);
            // ValueChanged writes straight into the copy, so the log's entry sees the new
            // description only on Save.
            body.AddComponentParameter(16, "Value", CurrentEdgeInfo.Description);
            body.AddComponentParameter(17, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => { CurrentEdgeInfo.Description = value; }));
            body.CloseComponent();

            body.OpenElement(18, "div");
            body.AddAttribute(19, "class", "tw-w-full");

            body.OpenElement(20, "div");
            body.AddAttribute(21, "class", "tw-flex tw-space-x-2");
            body.OpenComponent<ValdetorLabel>(22);
            body.AddComponentParameter(23, "LabelText", L["EdgeInfo.Severity"].Value);
            body.CloseComponent();

            // The source icon shows only when a severity is set: a Rule source gets a warning
            // icon, User a user icon, and any other source none.
            if (CurrentEdgeInfo.ConformanceIssueSeverity.HasValue)
            {
                switch (CurrentEdgeInfo.ConformanceSource)
                {
                    case ConformanceIssueSourceEnum.Rule:
                        body.AddMarkupContent(24, "<i class=\"fas fa-exclamation-triangle tw-text-secondary\" title=\"Rule\"></i>");
                        break;
                    case ConformanceIssueSourceEnum.User:
                        body.AddMarkupContent(25, "<i class=\"fas fa-user tw-text-secondary\" title=\"User\"></i>");
                        break;
                }
            }
            body.CloseElement();

            body.OpenElement(26, "select");
            body.AddAttribute(27, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50 disabled:tw-opacity-60");
            // The select follows the copy's severity; when that is null, the empty placeholder
            // option is the selected one.
            body.AddAttribute(28, "value", CurrentEdgeInfo.ConformanceIssueSeverity);
            body.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleOnConformanceIssueSeverityChanged));
            // Locked while the severity came from a rule, as decided by DisabledForSourceRule.
            body.AddAttribute(30, "disabled", DisabledForSourceRule());

            body.OpenElement(31, "option");
            body.AddAttribute(32, "selected");
            // An empty value attribute makes choosing this option send an empty string, which the
            // change handler treats as clearing the severity.
            body.AddAttribute(33, "value");
            body.AddContent(34, L["EdgeInfo.SelectSeverity"].Value);
            body.CloseElement();

            // One option per enum member, with the member as both value and text, so the posted
            // value is the string that the handler parses back with Enum.TryParse.
            foreach (var severity in Enum.GetValues<valdetor.Engine.Types.SeverityEnum>())
            {
                body.OpenElement(35, "option");
                body.AddAttribute(36, "value", severity);
                body.AddContent(37, severity);
                body.CloseElement();
            }

            // Closes the select, the severity wrapper, the flex column and the relative wrapper,
            // in that order.
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
            body.CloseElement();
        }));

        builder.AddAttribute(6, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(0, "div");
            footer.AddAttribute(1, "class", "tw-flex tw-justify-end tw-w-full tw-space-x-2");

            footer.OpenComponent<SuperButton>(2);
            footer.AddComponentParameter(3, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnClose.InvokeAsync(true)));
            footer.AddComponentParameter(4, "ButtonStyle", ButtonStyle.Outline);
            footer.AddComponentParameter(5, "ButtonClassColor", "danger");
            // Both buttons are disabled during a save, so Cancel cannot be clicked and Update
            // cannot start a second save while one is running.
            footer.AddComponentParameter(6, "disabled", IsSaving);
            footer.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Cancel"].Value)));
            footer.CloseComponent();

            footer.OpenComponent<SuperButton>(8);
            // Save is passed directly as the handler, so the click's event args are ignored and
            // the component re-renders once it completes.
            footer.AddComponentParameter(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            footer.AddComponentParameter(10, "disabled", IsSaving);
            footer.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(0, L["Action.Update"].Value)));
            footer.CloseComponent();

            footer.CloseElement();
        }));

        builder.CloseComponent();
    }
}
