/*
 * Runs a five-step dialog that turns an uploaded CSV file into a new project by chaining analysis,
 * column-selection, metadata and creation services. A single AIProjectWizardState object is passed
 * to every step component. The steps and the handlers here both read and write it, so data
 * gathered on one step is visible on later ones. Only GoNext and GoBack change CurrentStep:
 * leaving step 1 starts the CSV analysis chain, and leaving step 4 starts project creation. The
 * IsAnalyzing, IsCreating and CreationResult flags decide which footer buttons appear. On close,
 * the uploaded file is deleted unless creation succeeded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Shared.Components.AIProjectWizard.Steps;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Shared.Services.ColumnAnalysis;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;

namespace valdetor.Studio.Shared.Components.AIProjectWizard;

/// <summary>
/// AI Project Wizard Dialog - A 5-step wizard for creating projects from CSV files using AI
/// </summary>
public class AIProjectWizardDialog : ComponentBase
{
    /// <summary>
    /// Tenant ID for the project creation
    /// </summary>
    [Parameter]
    public Guid TenantId { get; set; }

    /// <summary>
    /// User ID for the project creation
    /// </summary>
    [Parameter]
    public Guid UserId { get; set; }

    /// <summary>
    /// Event callback when dialog is closed
    /// </summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Event callback when project is successfully created
    /// </summary>
    [Parameter]
    public EventCallback<AIProjectCreationResult> OnProjectCreated { get; set; }

    // Services
    [Inject]
    private CsvAnalysisService CsvAnalysisService { get; set; } = null!;

    [Inject]
    private ColumnSelectionService ColumnSelectionService { get; set; } = null!;

    [Inject]
    private ProjectMetadataGeneratorService ProjectMetadataService { get; set; } = null!;

    [Inject]
    private AIProjectCreationService AIProjectCreationService { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private IStringLocalizer<SharedResources> L { get; set; } = null!;

    // Wizard state
    private AIProjectWizardState State { get; set; } = new();
    /// <summary>
    /// Ranges from 1 to 5 and selects the header title, the body component, the footer buttons and
    /// which CanProceed flag applies.
    /// </summary>
    private int CurrentStep { get; set; } = 1;

    // Analysis state
    private bool IsAnalyzing { get; set; }
    /// <summary>
    /// Progress text shown by step 2 while analysis runs; it is cleared in the analysis finally
    /// block and by GoBack.
    /// </summary>
    private string? AnalysisLoadingStatus { get; set; }
    /// <summary>
    /// Passed to step 2 as ErrorMessage; it is reset at the start of each analysis run and whenever
    /// the user steps back.
    /// </summary>
    private string? AnalysisError { get; set; }

    // Creation state
    private bool IsCreating { get; set; }
    /// <summary>
    /// Written only by the progress callback given to the creation service, then passed to the
    /// creation step for display.
    /// </summary>
    private int CreationProgress { get; set; }
    private string? CreationStatus { get; set; }
    /// <summary>
    /// Stays null until a creation attempt finishes. Once set, it hides Cancel, picks the step 5
    /// title and footer button, and decides whether HandleClose deletes the uploaded file.
    /// </summary>
    private AIProjectCreationResult? CreationResult { get; set; }

    /// <summary>
    /// Builds the dialog by hand with RenderTreeBuilder; each sequence number is a fixed constant
    /// tied to its source position so the diffing algorithm can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SuperDialog>(0);
        builder.AddComponentParameter(1, "Width", "60%");
        builder.AddComponentParameter(2, "IsDialogShown", true);
        // Hiding the dialog's own close button while IsCreating is true keeps the user from
        // dismissing it in the middle of creation; Cancel is hidden in the footer for the same
        // reason.
        builder.AddComponentParameter(3, "HideCloseButton", IsCreating);
        builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleClose));
        builder.AddAttribute(5, "Header", (RenderFragment)(header =>
        {
            header.OpenElement(6, "div");
            header.AddAttribute(7, "class", "tw-flex tw-items-center tw-justify-between tw-w-full");
            header.OpenElement(8, "div");
            header.AddAttribute(9, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
            header.AddContent(10, GetStepTitle());
            header.CloseElement();
            header.AddMarkupContent(11, "\r\n            ");
            header.OpenElement(12, "div");
            header.AddAttribute(13, "class", "tw-flex tw-space-x-1");
            // Draws one dot per step, highlighting the current one; every iteration reuses
            // sequence numbers 14 and 15, which is permitted for frames produced inside a loop.
            for (int step = 1; step <= 5; step++)
            {
                var stepIndicator = step;
                header.OpenElement(14, "span");
                header.AddAttribute(15, "class", (CurrentStep == stepIndicator ? "tw-bg-primary" : "tw-bg-containerwrapper") + " tw-h-2 tw-w-2 tw-rounded-full");
                header.CloseElement();
            }
            header.CloseElement();
            header.CloseElement();
        }));
        builder.AddAttribute(16, "Body", (RenderFragment)(body =>
        {
            body.OpenElement(17, "div");
            body.AddAttribute(18, "class", "tw-flex tw-flex-col tw-h-full tw-w-full tw-min-h-[400px]");
            // A CurrentStep outside 1 to 5 matches no case and leaves the body as an empty div.
            switch (CurrentStep)
            {
                case 1:
                    body.OpenComponent<UploadStep>(19);
                    body.AddComponentParameter(20, "State", State);
                    // Step 1 reports the stored file through a tuple callback; HandleFileUploaded
                    // copies its three values into State.
                    body.AddComponentParameter(21, "OnFileUploaded", EventCallback.Factory.Create<(string FilePath, string FileName, long FileSize)>(this, HandleFileUploaded));
                    body.AddComponentParameter(22, "TenantId", TenantId);
                    body.CloseComponent();
                    break;
                case 2:
                    body.OpenComponent<ProjectSetupStep>(23);
                    body.AddComponentParameter(24, "State", State);
                    body.AddComponentParameter(25, "IsLoading", IsAnalyzing);
                    body.AddComponentParameter(26, "LoadingStatus", AnalysisLoadingStatus);
                    body.AddComponentParameter(27, "ErrorMessage", AnalysisError);
                    body.CloseComponent();
                    break;
                case 3:
                    body.OpenComponent<AIGoalsStep>(28);
                    body.AddComponentParameter(29, "State", State);
                    body.CloseComponent();
                    break;
                case 4:
                    body.OpenComponent<ReportConfigStep>(30);
                    body.AddComponentParameter(31, "State", State);
                    body.CloseComponent();
                    break;
                case 5:
                    body.OpenComponent<CreationStep>(32);
                    body.AddComponentParameter(33, "State", State);
                    body.AddComponentParameter(34, "IsCreating", IsCreating);
                    body.AddComponentParameter(35, "CreationProgress", CreationProgress);
                    body.AddComponentParameter(36, "CreationStatus", CreationStatus);
                    body.AddComponentParameter(37, "CreationResult", CreationResult);
                    body.CloseComponent();
                    break;
            }
            body.CloseElement();
        }));
        builder.AddAttribute(38, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(39, "div");
            footer.AddAttribute(40, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-between");
            footer.OpenElement(41, "div");
            // Back appears only on steps 2 to 4, because step 1 has nothing before it and step 5
            // is the creation run. It is also hidden while analysis or creation is in progress.
            if (CurrentStep == 2 || CurrentStep == 3 || CurrentStep == 4)
            {
                if (!IsAnalyzing && !IsCreating)
                {
                    footer.OpenComponent<SuperButton>(42);
                    footer.AddComponentParameter(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
                    footer.AddComponentParameter(44, "ButtonStyle", ButtonStyle.Secondary);
                    footer.AddAttribute(45, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(46, L["Action.Back"].Value);
                    }));
                    footer.CloseComponent();
                }
            }
            footer.CloseElement();
            footer.AddMarkupContent(47, "\r\n            ");
            footer.OpenElement(48, "div");
            footer.AddAttribute(49, "class", "tw-flex tw-space-x-2");
            // Cancel is offered only before a creation result exists; after that, the Open or
            // Close button on the right replaces it.
            if (!IsCreating && CreationResult == null)
            {
                footer.OpenComponent<SuperButton>(50);
                footer.AddComponentParameter(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                footer.AddComponentParameter(52, "ButtonStyle", ButtonStyle.Secondary);
                footer.AddComponentParameter(53, "ButtonClassColor", "danger");
                footer.AddAttribute(54, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(55, L["Action.Cancel"].Value);
                }));
                footer.CloseComponent();
            }
            // Next is disabled whenever the current step's CanProceed flag is false. On step 4 it
            // is labelled as project creation, because GoNext from step 4 starts
            // CreateProjectAsync.
            if (CurrentStep < 5)
            {
                footer.OpenComponent<SuperButton>(56);
                footer.AddComponentParameter(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoNext));
                footer.AddComponentParameter(58, "Disabled", !CanProceed);
                footer.AddComponentParameter(59, "Loading", IsAnalyzing);
                footer.AddAttribute(60, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(61, CurrentStep == 4 ? L["AIWizard.CreateProject"].Value : L["Action.Next"].Value);
                }));
                footer.CloseComponent();
            }
            else if (CreationResult != null)
            {
                if (CreationResult.Success)
                {
                    footer.OpenComponent<SuperButton>(62);
                    footer.AddComponentParameter(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProject));
                    footer.AddAttribute(64, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(65, L["AIWizard.OpenProject"].Value);
                    }));
                    footer.CloseComponent();
                }
                else
                {
                    footer.OpenComponent<SuperButton>(66);
                    footer.AddComponentParameter(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
                    footer.AddComponentParameter(68, "ButtonStyle", ButtonStyle.Secondary);
                    footer.AddAttribute(69, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(70, L["Action.Close"].Value);
                    }));
                    footer.CloseComponent();
                }
            }
            footer.CloseElement();
            footer.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Step 5 shows the created title only when Success is true, so a failed attempt keeps the
    /// creating title.
    /// </summary>
    private string GetStepTitle() => CurrentStep switch
    {
        1 => L["AIWizard.Title.UploadCsv"],
        2 => L["AIWizard.Title.Setup"],
        3 => L["AIWizard.Title.YourGoals"],
        4 => L["AIWizard.Title.ReportConfig"],
        5 => CreationResult?.Success == true ? L["AIWizard.Title.ProjectCreated"] : L["AIWizard.Title.CreatingProject"],
        _ => L["AIWizard.Title.Default"]
    };

    /// <summary>
    /// Delegates to the per-step flags on State; step 5 and any other value never allow proceeding.
    /// </summary>
    private bool CanProceed => CurrentStep switch
    {
        1 => State.CanProceedFromStep1,
        2 => State.CanProceedFromStep2,
        3 => State.CanProceedFromStep3,
        4 => State.CanProceedFromStep4,
        _ => false
    };

    /// <summary>
    /// Handles file upload from Step 1
    /// </summary>
    private async Task HandleFileUploaded((string FilePath, string FileName, long FileSize) args)
    {
        // Records the uploaded file and re-renders so that Next re-evaluates CanProceedFromStep1
        // and can become enabled.
        State.CsvFilePath = args.FilePath;
        State.OriginalFileName = args.FileName;
        State.FileSize = args.FileSize;

        StateHasChanged();
    }

    /// <summary>
    /// Moves to the next step
    /// </summary>
    private async Task GoNext()
    {
        // Each branch re-checks its step's flag, so a click that arrives while the step is
        // incomplete leaves CurrentStep unchanged. Step 2 is set before the analysis is awaited,
        // which lets its loading state render during the service calls.
        if (CurrentStep == 1 && State.CanProceedFromStep1)
        {
            // Move to step 2 and immediately analyze the uploaded CSV file
            CurrentStep = 2;
            await AnalyzeCsvAndGenerateMetadataAsync();
        }
        else if (CurrentStep == 2 && State.CanProceedFromStep2)
        {
            // Move to step 3
            CurrentStep = 3;
        }
        else if (CurrentStep == 3 && State.CanProceedFromStep3)
        {
            CurrentStep = 4;
        }
        else if (CurrentStep == 4 && State.CanProceedFromStep4)
        {
            // Rendering and then yielding for one millisecond lets the creation step appear before
            // CreateProjectAsync begins its work.
            CurrentStep = 5;
            StateHasChanged();
            await Task.Delay(1);
            await CreateProjectAsync();
        }
    }

    /// <summary>
    /// Goes back to the previous step
    /// </summary>
    private void GoBack()
    {
        // Never goes below step 1. Only the analysis messages are cleared, so returning to step 1
        // and pressing Next again re-runs the full analysis and overwrites the column data and
        // mappings.
        if (CurrentStep > 1)
        {
            CurrentStep--;
            AnalysisError = null;
            AnalysisLoadingStatus = null;
        }
    }

    /// <summary>
    /// Analyzes CSV columns and generates project metadata using AI
    /// </summary>
    private async Task AnalyzeCsvAndGenerateMetadataAsync()
    {
        // The flags are set and a render is requested before the first await, so the loading state
        // is visible while the service call runs.
        IsAnalyzing = true;
        AnalysisError = null;
        AnalysisLoadingStatus = L["AIWizard.Status.DetectingColumnTypes"];
        StateHasChanged();

        try
        {
            // Step 1: Analyze CSV columns and types
            var analysisResult = await CsvAnalysisService.AnalyzeCsvAsync(State.CsvFilePath, CancellationToken.None, 10000);
            // If the service reports an error, analysis stops and shows the service's message, or
            // a localized fallback when that message is null.
            if (analysisResult.HasError)
            {
                AnalysisError = analysisResult.ErrorMessage ?? L["AIWizard.Error.FailedToAnalyzeCsv"];
                return;
            }

            // Columns, sample rows and the row count are stored before the validity check, so they
            // remain in State even when the file is rejected for process mining.
            State.DetectedColumns = analysisResult.Columns;
            State.SampleRows = analysisResult.SampleRows;
            State.TotalRowCount = analysisResult.TotalRowCount;

            // Check if file is valid for process mining
            if (!analysisResult.IsValidForProcessMining)
            {
                AnalysisError = analysisResult.ValidationErrorMessage;
                return;
            }

            // Step 2: Identify process mining columns using AI
            AnalysisLoadingStatus = L["AIWizard.Status.IdentifyingColumns"];
            StateHasChanged();

            var columnSelectionResult = await ColumnSelectionService.SelectColumnsAsync(
                State.DetectedColumns,
                State.SampleRows,
                CancellationToken.None);

            // A selection error ends the analysis with the service's message, and no metadata is
            // generated.
            if (columnSelectionResult.HasError)
            {
                AnalysisError = columnSelectionResult.ErrorMessage;
                return;
            }

            // Update state with suggested column mappings
            State.CaseIdColumn = columnSelectionResult.CaseIdColumn ?? State.DetectedColumns.FirstOrDefault()?.Name;
            State.ActivityColumn = columnSelectionResult.ActivityColumn ?? State.StringColumns.FirstOrDefault()?.Name;
            State.TimestampColumn = columnSelectionResult.TimestampColumn ?? State.DateTimeColumns.FirstOrDefault()?.Name;
            State.ResourceColumn = columnSelectionResult.ResourceColumn; // Optional - may be null
            State.CaseIdConfidence = columnSelectionResult.CaseIdConfidence;
            State.ActivityConfidence = columnSelectionResult.ActivityConfidence;
            State.TimestampConfidence = columnSelectionResult.TimestampConfidence;
            State.ResourceConfidence = columnSelectionResult.ResourceConfidence;

            // Step 3: Generate project metadata using AI
            AnalysisLoadingStatus = L["AIWizard.Status.GeneratingMetadata"];
            StateHasChanged();

            // The metadata service receives the whole column-selection result alongside the file
            // name, columns and samples, and its output is handed to State.ApplyProjectMetadata.
            var metadataResult = await ProjectMetadataService.GenerateMetadataAsync(
                State.OriginalFileName,
                State.DetectedColumns,
                State.SampleRows,
                columnSelectionResult,
                CancellationToken.None);

            // Apply metadata
            State.ApplyProjectMetadata(metadataResult);
        }
        catch (Exception ex)
        {
            // Any exception from the three service calls becomes a localized message, with the
            // exception text passed as the format argument.
            AnalysisError = L["AIWizard.Error.AnalyzingFile", ex.Message];
        }
        finally
        {
            // The finally block also runs on the early returns above, so the loading flags are
            // cleared and a render happens on every path.
            IsAnalyzing = false;
            AnalysisLoadingStatus = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Creates the project, dataset, and report
    /// </summary>
    private async Task CreateProjectAsync()
    {
        // A result left from an earlier attempt is cleared before the new run, so the footer and
        // title show the in-progress state. The one-millisecond delay yields so that render can
        // occur.
        IsCreating = true;
        CreationProgress = 0;
        CreationStatus = L["AIWizard.Status.Starting"];
        CreationResult = null;
        StateHasChanged();
        await Task.Delay(1);

        try
        {
            CreationResult = await AIProjectCreationService.CreateAsync(
                TenantId,
                State,
                UserId,
                (status, progress) =>
                {
                    // The callback may run outside the renderer's synchronization context, so the
                    // re-render goes through InvokeAsync. Its task is not awaited, so reporting
                    // progress does not block the creation service.
                    CreationStatus = status;
                    CreationProgress = progress;
                    InvokeAsync(StateHasChanged);
                },
                CancellationToken.None);

            if (CreationResult.Success)
            {
                // Update state to reflect creation
                State.CreatedProjectId = CreationResult.ProjectId;
                State.CreatedDatasetId = CreationResult.DatasetId;

                // Notify parent of successful creation
                await OnProjectCreated.InvokeAsync(CreationResult);
            }
        }
        catch (Exception ex)
        {
            // Turning the exception into a failed result sends the footer to its Close branch
            // instead of leaving the result null.
            CreationResult = AIProjectCreationResult.Fail(L["AIWizard.Error.CreatingProject", ex.Message]);
        }
        finally
        {
            // Clearing IsCreating lets the dialog's own close button render again.
            IsCreating = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Handles dialog close (cancel or after success)
    /// </summary>
    private async Task HandleClose()
    {
        // Clean up temporary CSV file if it exists and wasn't saved to a data connection
        if (!string.IsNullOrEmpty(State.CsvFilePath) && File.Exists(State.CsvFilePath))
        {
            // Only delete if the project wasn't successfully created (temporary file cleanup)
            if (CreationResult?.Success != true)
            {
                // The uploaded file is deleted only when creation did not succeed, and deletion
                // errors are swallowed, so OnClose is still raised.
                try
                {
                    File.Delete(State.CsvFilePath);
                }
                catch
                {
                    // Ignore cleanup errors
                }
            }
        }

        // The parent is notified on every close path, whether the user cancelled, creation failed,
        // or the dialog closed after success.
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Navigates to the created project
    /// </summary>
    private void OpenProject()
    {
        // Navigates only when a project ID was recorded after success. forceLoad false keeps
        // navigation client-side, and OnClose is not raised here.
        if (State.CreatedProjectId.HasValue)
        {
            Navigation.NavigateTo($"/project/{State.CreatedProjectId.Value}", forceLoad: false);
        }
    }
}
