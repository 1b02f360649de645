/*
 * Runs an embedded setup wizard for one dataset. On initialization it loads the dataset, then
 * either loads the saved configuration or creates and saves a new one, and rebuilds which steps
 * are completed or skipped. The handlers move CurrentStep between step 2 and the last step, with
 * steps 0 and 1 treated as already done. Skipping or completing a step writes a status and a UTC
 * timestamp into the configuration, then saves it together with CurrentStep. The parent learns the
 * outcome through OnComplete or OnCancel. Saves do nothing until both the dataset and the
 * configuration are loaded.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Pages.EasyValdetor.Components;
using valdetor.Studio.Shared.Pages.EasyValdetor.Models;
using valdetor.Studio.Shared.Services;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;

namespace valdetor.Studio.Shared.Pages.EasyValdetor;

/// <summary>
/// Embedded wizard component for Easy valdetor.
/// Receives DatasetId and EnrichmentId as parameters from the parent.
/// </summary>
public partial class EasyValdetorWizardEmbedded : ComponentBase
{
    /// <summary>
    /// Used here only to read the current user's id for saves; the null-conditional chain passes a
    /// null id when any link is missing.
    /// </summary>
    [CascadingParameter]
    public required ValdetorApplicationState ApplicationState { get; set; }

    [Inject]
    public required NavigationManager NavigationManager { get; set; }

    [Inject]
    public required MessageService MessageService { get; set; }

    [Inject]
    public required ValdetorDbService DbService { get; set; }

    [Inject]
    public required EasyValdetorService EasyValdetorService { get; set; }

    [Inject]
    public required ILogger<EasyValdetorWizardEmbedded> Logger { get; set; }

    /// <summary>
    /// The dataset ID to configure Easy valdetor for.
    /// </summary>
    [Parameter]
    public Guid DatasetId { get; set; }

    /// <summary>
    /// The enrichment ID passed from the parent.
    /// </summary>
    [Parameter]
    public Guid EnrichmentId { get; set; }

    /// <summary>
    /// Callback when the wizard completes successfully.
    /// </summary>
    [Parameter]
    public EventCallback OnComplete { get; set; }

    /// <summary>
    /// Callback when the user cancels the wizard.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Stays true when the dataset is not found, because initialization returns before clearing it.
    /// </summary>
    public bool Loading { get; private set; } = true;
    public TblDataset SelectedDataset { get; private set; }
    /// <summary>
    /// Also written into the configuration on every save, so a reload resumes at the saved step.
    /// </summary>
    public int CurrentStep { get; private set; } = 2; // Start at step 2 (Activity Costs) since steps 0-1 are welcome/dataset
    public EasyValdetorConfiguration Configuration { get; private set; }

    /// <summary>
    /// Seeded with 0 and 1 so that step 2 counts as reachable after a completed step.
    /// </summary>
    public HashSet<int> CompletedSteps { get; private set; } = new HashSet<int> { 0, 1 }; // Welcome and Dataset auto-complete
    public HashSet<int> SkippedSteps { get; private set; } = new HashSet<int>();

    /// <summary>
    /// Each Index equals its list position, so Steps.Count - 1 (7, Summary) is used as the last
    /// valid step index throughout.
    /// </summary>
    public List<EasyValdetorWizard.WizardStepDefinition> Steps { get; } = new List<EasyValdetorWizard.WizardStepDefinition>
    {
        new EasyValdetorWizard.WizardStepDefinition { Index = 0, Name = "Welcome", Icon = "fas fa-home", Description = "Get started with Easy valdetor" },
        new EasyValdetorWizard.WizardStepDefinition { Index = 1, Name = "Dataset", Icon = "fas fa-database", Description = "Select your process data" },
        new EasyValdetorWizard.WizardStepDefinition { Index = 2, Name = "Activity Costs", Icon = "fas fa-dollar-sign", Description = "Define costs for each activity" },
        new EasyValdetorWizard.WizardStepDefinition { Index = 3, Name = "Performance", Icon = "fas fa-clock", Description = "Set performance thresholds" },
        new EasyValdetorWizard.WizardStepDefinition { Index = 4, Name = "Case Closure", Icon = "fas fa-check-circle", Description = "Define when cases are complete" },
        new EasyValdetorWizard.WizardStepDefinition { Index = 5, Name = "Remaining Time", Icon = "fas fa-hourglass-half", Description = "Predict case completion time", DependsOn = new[] { 4 } },
        new EasyValdetorWizard.WizardStepDefinition { Index = 6, Name = "Conformance", Icon = "fas fa-clipboard-check", Description = "Create compliance rules" },
        new EasyValdetorWizard.WizardStepDefinition { Index = 7, Name = "Summary", Icon = "fas fa-flag-checkered", Description = "Review and finalize" }
    };

    /// <summary>
    /// Runs the dataset lookup before the configuration load, because the save inside that load
    /// needs the dataset's ProjectId.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        SelectedDataset = DbService.Database.Datasets.Get(DatasetId);

        if (SelectedDataset == null)
        {
            Logger.LogError("EasyValdetorWizardEmbedded: Dataset {DatasetId} not found", DatasetId);
            MessageService.ShowError("Dataset not found");
            // Hands control back to the parent instead of showing the wizard.
            await OnCancel.InvokeAsync();
            return;
        }

        await LoadOrCreateConfigurationAsync();
        Loading = false;
    }

    private async Task LoadOrCreateConfigurationAsync()
    {
        try
        {
            Configuration = await EasyValdetorService.GetConfigurationAsync(DatasetId);

            // When no configuration is stored, a fresh one is created at step 2 and saved at once.
            // When one is stored, its step is clamped into 2..7: for example, a stored 0 becomes 2
            // and a stored 9 becomes 7.
            if (Configuration == null)
            {
                Configuration = EasyValdetorService.CreateNewConfiguration(DatasetId);
                Configuration.CurrentStep = CurrentStep;
                // Persists immediately so the next load takes the restore branch instead of
                // creating again.
                await EasyValdetorService.SaveConfigurationAsync(SelectedDataset.ProjectId, Configuration, ApplicationState?.ApplicationStateContainer?.CurrentUser?.UserId);
                Logger.LogInformation("Created new Easy valdetor configuration for dataset {DatasetId}", DatasetId);
            }
            else
            {
                // Restore progress from saved configuration
                CurrentStep = Math.Clamp(Configuration.CurrentStep, 2, Steps.Count - 1);
                RestoreCompletedStepsFromConfig();
                // Logs the stored step, which can differ from the clamped CurrentStep.
                Logger.LogInformation("Loaded existing configuration for dataset {DatasetId} at step {Step}", DatasetId, Configuration.CurrentStep);
            }
        }
        catch (Exception ex)
        {
            // On failure Configuration may remain null, which turns later saves and status updates
            // into no-ops; Loading is still cleared by the caller.
            Logger.LogError(ex, "Error loading/creating Easy valdetor configuration");
            MessageService.ShowError("Failed to load configuration");
        }
    }

    /// <summary>
    /// Maps each section's Status string onto CompletedSteps or SkippedSteps for steps 2 to 6. Any
    /// other status leaves the step in neither set. It only adds entries and never removes any.
    /// </summary>
    private void RestoreCompletedStepsFromConfig()
    {
        // A configuration without Steps leaves only the seeded 0 and 1 marked as completed.
        if (Configuration?.Steps == null)
            return;

        // Welcome and Dataset always completed
        CompletedSteps.Add(0);
        CompletedSteps.Add(1);

        // Restore steps based on their status
        if (Configuration.Steps.ActivityCosts.Status == "completed")
            CompletedSteps.Add(2);
        else if (Configuration.Steps.ActivityCosts.Status == "skipped")
            SkippedSteps.Add(2);

        if (Configuration.Steps.Performance.Status == "completed")
            CompletedSteps.Add(3);
        else if (Configuration.Steps.Performance.Status == "skipped")
            SkippedSteps.Add(3);

        if (Configuration.Steps.CaseClosure.Status == "completed")
            CompletedSteps.Add(4);
        else if (Configuration.Steps.CaseClosure.Status == "skipped")
            SkippedSteps.Add(4);

        if (Configuration.Steps.RemainingTimePrediction.Status == "completed")
            CompletedSteps.Add(5);
        else if (Configuration.Steps.RemainingTimePrediction.Status == "skipped")
            SkippedSteps.Add(5);

        if (Configuration.Steps.Conformance.Status == "completed")
            CompletedSteps.Add(6);
        else if (Configuration.Steps.Conformance.Status == "skipped")
            SkippedSteps.Add(6);
    }

    /// <summary>
    /// Errors are logged and shown to the user but not rethrown, so callers continue their own
    /// flow.
    /// </summary>
    private async Task SaveConfigurationAsync()
    {
        if (Configuration == null || SelectedDataset == null)
            return;

        try
        {
            // Copies the in-memory step into the configuration just before saving, so the
            // persisted value is whatever CurrentStep is at save time.
            Configuration.CurrentStep = CurrentStep;
            await EasyValdetorService.SaveConfigurationAsync(SelectedDataset.ProjectId, Configuration, ApplicationState?.ApplicationStateContainer?.CurrentUser?.UserId);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error saving Easy valdetor configuration");
            MessageService.ShowError("Failed to save progress");
        }
    }

    /// <summary>
    /// Start the wizard - skip welcome/dataset steps and go to activity costs.
    /// </summary>
    private void StartWizard()
    {
        // Jumps straight to Activity Costs; the welcome and dataset steps are never shown inside
        // the embedded wizard.
        CurrentStep = 2;
        StateHasChanged();
    }

    private void HandlePreviousStep()
    {
        // Step 2 is the floor: at step 2 this does nothing.
        if (CurrentStep > 2) // Don't go back past dataset selection
        {
            CurrentStep--;
            StateHasChanged();
        }
    }

    private async Task HandleSkipStep()
    {
        // Only steps 2 to 6 can be skipped; Summary (7) cannot. For example, skipping at 6 marks 6
        // as skipped and moves to 7.
        if (CurrentStep >= 2 && CurrentStep < Steps.Count - 1)
        {
            SkippedSteps.Add(CurrentStep);
            // The status is written before the increment so it targets the step being left.
            await UpdateStepStatusInConfig(CurrentStep, "skipped");
            CurrentStep++;
            // Saved after the increment, so the stored CurrentStep is the next step.
            await SaveConfigurationAsync();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Marks the current step completed, advances unless already on the last step, then saves.
    /// </summary>
    private async Task HandleStepComplete(bool hasChanges)
    {
        CompletedSteps.Add(CurrentStep);
        // Keeps a step that was skipped and later completed in only one of the two sets.
        SkippedSteps.Remove(CurrentStep);
        await UpdateStepStatusInConfig(CurrentStep, "completed");

        // At step 7 the step stays 7; the status update above has no case for 7, so the
        // configuration is unchanged for it.
        if (CurrentStep < Steps.Count - 1)
        {
            CurrentStep++;
        }

        await SaveConfigurationAsync();
        StateHasChanged();
    }

    private void HandleStepClick(int stepIndex)
    {
        // Allows jumping back to any step from 2 up to the current one. Forward moves are allowed
        // only one step, and only when the current step is completed or skipped. For example, at 3
        // a click on 4 succeeds only if 3 is in either set, and a click on 5 is always refused.
        if (stepIndex >= 2 &&
            (stepIndex <= CurrentStep || stepIndex == CurrentStep + 1) &&
            (stepIndex <= CurrentStep ||
             CompletedSteps.Contains(stepIndex - 1) ||
             SkippedSteps.Contains(stepIndex - 1)))
        {
            CurrentStep = stepIndex;
            StateHasChanged();
        }
    }

    private void HandleAdvancedModeClick()
    {
        // Only shows a message; the wizard state is not changed.
        MessageService.ShowInformation("You can access advanced enrichment settings from the Enrichment tab after setup is complete.");
    }

    /// <summary>
    /// Adds the current step to CompletedSteps without changing its status in the configuration,
    /// then persists CurrentStep before notifying the parent.
    /// </summary>
    private async Task HandleWizardComplete()
    {
        CompletedSteps.Add(CurrentStep);
        await SaveConfigurationAsync();

        Logger.LogInformation("Easy valdetor wizard completed for dataset {DatasetId}", DatasetId);

        // Without a bound handler the wizard just stays on its current step after saving.
        if (OnComplete.HasDelegate)
        {
            await OnComplete.InvokeAsync();
        }
    }

    private async Task HandleBackToConfig()
    {
        // Progress is saved before leaving, so reopening resumes at the same step.
        await SaveConfigurationAsync();

        if (OnCancel.HasDelegate)
        {
            await OnCancel.InvokeAsync();
        }
    }

    /// <summary>
    /// Maps step indexes 2 to 6 onto configuration sections; indexes 0, 1, 7 or any others fall
    /// through unchanged. The work is synchronous, and a completed task is returned.
    /// </summary>
    private Task UpdateStepStatusInConfig(int stepIndex, string status)
    {
        if (Configuration?.Steps == null)
            return Task.CompletedTask;

        switch (stepIndex)
        {
            case 2: // Activity Costs
                Configuration.Steps.ActivityCosts.Status = status;
                // Only "completed" and "skipped" set a timestamp; the opposite date from an
                // earlier status is left as it was.
                if (status == "completed")
                    Configuration.Steps.ActivityCosts.CompletedDate = DateTime.UtcNow;
                else if (status == "skipped")
                    Configuration.Steps.ActivityCosts.SkippedDate = DateTime.UtcNow;
                break;
            case 3: // Performance
                Configuration.Steps.Performance.Status = status;
                if (status == "completed")
                    Configuration.Steps.Performance.CompletedDate = DateTime.UtcNow;
                else if (status == "skipped")
                    Configuration.Steps.Performance.SkippedDate = DateTime.UtcNow;
                break;
            case 4: // Case Closure
                Configuration.Steps.CaseClosure.Status = status;
                if (status == "completed")
                    Configuration.Steps.CaseClosure.CompletedDate = DateTime.UtcNow;
                else if (status == "skipped")
                    Configuration.Steps.CaseClosure.SkippedDate = DateTime.UtcNow;
                break;
            case 5: // Remaining Time Prediction
                Configuration.Steps.RemainingTimePrediction.Status = status;
                if (status == "completed")
                    Configuration.Steps.RemainingTimePrediction.CompletedDate = DateTime.UtcNow;
                else if (status == "skipped")
                    Configuration.Steps.RemainingTimePrediction.SkippedDate = DateTime.UtcNow;
                break;
            case 6: // Conformance
                Configuration.Steps.Conformance.Status = status;
                if (status == "completed")
                    Configuration.Steps.Conformance.CompletedDate = DateTime.UtcNow;
                else if (status == "skipped")
                    Configuration.Steps.Conformance.SkippedDate = DateTime.UtcNow;
                break;
        }
        return Task.CompletedTask;
    }
}
