/*
 * Runs a routed, login-protected Blazor page that walks a user through an eight-step setup for one
 * dataset, from a welcome page through dataset choice and several configuration steps to a
 * summary. On first load it either resumes the dataset named in the `datasetId` query value or
 * lists the current project's existing sessions for the welcome page. Event handlers wired into
 * the step components change `CurrentStep`, `CompletedSteps` and `SkippedSteps`, record step
 * statuses in `Configuration` and save it through `EasyValdetorService`. `BuildRenderTree` reads
 * that shared state to draw a progress sidebar and the one step component that `CurrentStep`
 * selects. `LoadExistingConfigurationAsync` must run before `CreateInitialConfigurationAsync`,
 * because the load sets `HasExistingConfiguration` and the failure flag that creation checks.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Pages.EasyValdetor.Components;
using valdetor.Studio.Shared.Pages.EasyValdetor.Models;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Types;
using valdetor.Super.Components.Status;
using valdetor.Types;
using jalleTia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Shared.Pages.EasyValdetor
{
    /// <summary>
    /// The page is served at /easy-valdetor only to users who satisfy the "LoggedInPolicy"
    /// authorization policy, and it renders inside `ValdetorLayout`.
    /// </summary>
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/easy-valdetor")]
    public class EasyValdetorWizard : ComponentBase
    {
        /// <summary>
        /// Cascaded application state. It is only read through null-conditional chains for the
        /// current project and user IDs, so a missing project or user gives null values rather than
        /// an exception.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Inject]
        public required NavigationManager NavigationManager { get; set; }

        [Inject]
        public required valdetor.Shared.Services.MessageService MessageService { get; set; }

        [Inject]
        public required valdetor.Studio.Shared.Services.DatasetService DatasetService { get; set; }

        /// <summary>
        /// Used synchronously to look up datasets by ID and to read a dataset's pipeline for the
        /// advanced-mode link.
        /// </summary>
        [Inject]
        public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

        /// <summary>
        /// Performs all persistence for the wizard: it lists a project's sessions, then loads,
        /// creates and saves a dataset's configuration.
        /// </summary>
        [Inject]
        public required EasyValdetorService EasyValdetorService { get; set; }

        [Inject]
        public required ILogger<EasyValdetorWizard> Logger { get; set; }

        /// <summary>
        /// Localizer for step names, descriptions, messages and the loading text. Step names are
        /// resolved once, when `InitializeSteps` runs.
        /// </summary>
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// Optional dataset ID from query string - used when resuming a project.
        /// If provided, the wizard will skip the welcome page and go directly to the dataset's configuration.
        /// </summary>
        [SupplyParameterFromQuery(Name = "datasetId")]
        public Guid? DatasetIdFromQuery { get; set; }

        /// <summary>
        /// Stays true until `OnInitializedAsync` has finished all its awaits. While it is true, the
        /// render shows only a loading indicator, so step components never see a half-restored
        /// state.
        /// </summary>
        public bool Loading { get; private set; } = true;
        /// <summary>
        /// Index into `Steps` (0 to 7) that picks the step component to render.
        /// `SaveConfigurationAsync` copies it into `Configuration.CurrentStep`, which is the value
        /// a later resume starts from.
        /// </summary>
        public int CurrentStep { get; private set; } = 0;

        /// <summary>
        /// Currently selected dataset
        /// </summary>
        public valdetor.DatabaseRepository.Models.TblDataset? SelectedDataset { get; private set; }

        /// <summary>
        /// Easy valdetor configuration for the selected dataset
        /// </summary>
        public EasyValdetorConfiguration? Configuration { get; private set; }

        /// <summary>
        /// Whether an existing configuration was loaded
        /// </summary>
        public bool HasExistingConfiguration { get; private set; } = false;

        /// <summary>
        /// Whether dataset selection is locked (existing config)
        /// </summary>
        public bool IsDatasetLocked => HasExistingConfiguration && SelectedDataset != null;

        /// <summary>
        /// Set when the service throws while loading a configuration.
        /// `CreateInitialConfigurationAsync` then refuses to create and save a new configuration,
        /// so an existing one that could not be read is not replaced by a fresh one.
        /// </summary>
        private bool _configurationLoadFailed;

        /// <summary>
        /// Builds the eight step definitions. Their `Index` values must match the cases in
        /// `BuildRenderTree` and the hard-coded step numbers in `RestoreCompletedStepsFromConfig`
        /// and `UpdateStepStatusInConfig`. Summary must stay last, because `Steps.Count - 1` (7) is
        /// the upper bound for next, skip and complete.
        /// </summary>
        private void InitializeSteps()
        {
            // Replaces the whole list on each call rather than appending to it.
            Steps = new List<WizardStepDefinition>
            {
                new WizardStepDefinition
                {
                    Index = 0,
                    Name = L["EasyValdetor.Steps.Welcome"],
                    Icon = "fas fa-home",
                    Description = L["EasyValdetor.Steps.WelcomeDescription"],
                },
                new WizardStepDefinition
                {
                    Index = 1,
                    Name = L["EasyValdetor.Steps.Dataset"],
                    Icon = "fas fa-database",
                    Description = L["EasyValdetor.Steps.DatasetDescription"]
                },
                new WizardStepDefinition
                {
                    Index = 2,
                    Name = L["EasyValdetor.Steps.ActivityCosts"],
                    Icon = "fas fa-dollar-sign",
                    Description = L["EasyValdetor.Steps.ActivityCostsDescription"]
                },
                new WizardStepDefinition
                {
                    Index = 3,
                    Name = L["EasyValdetor.Steps.Performance"],
                    Icon = "fas fa-clock",
                    Description = L["EasyValdetor.Steps.PerformanceDescription"]
                },
                new WizardStepDefinition
                {
                    Index = 4,
                    Name = L["EasyValdetor.Steps.CaseClosure"],
                    Icon = "fas fa-check-circle",
                    Description = L["EasyValdetor.Steps.CaseClosureDescription"]
                },
                new WizardStepDefinition
                {
                    Index = 5,
                    Name = L["EasyValdetor.Steps.RemainingTime"],
                    Icon = "fas fa-hourglass-half",
                    Description = L["EasyValdetor.Steps.RemainingTimeDescription"],
                    DependsOn = new[] { 4 } // Requires Case Closure
                },
                new WizardStepDefinition
                {
                    Index = 6,
                    Name = L["EasyValdetor.Steps.Conformance"],
                    Icon = "fas fa-clipboard-check",
                    Description = L["EasyValdetor.Steps.ConformanceDescription"]
                },
                new WizardStepDefinition
                {
                    Index = 7,
                    Name = L["EasyValdetor.Steps.Summary"],
                    Icon = "fas fa-flag-checkered",
                    Description = L["EasyValdetor.Steps.SummaryDescription"]
                }
            };
        }

        /// <summary>
        /// Both sets are handed by reference to the sidebar and summary components.
        /// `HandleStepComplete` removes an index from `SkippedSteps`, but `HandleSkipStep` does not
        /// remove one from `CompletedSteps`, so an index completed and later skipped appears in
        /// both.
        /// </summary>
        public HashSet<int> CompletedSteps { get; private set; } = new HashSet<int>();
        public HashSet<int> SkippedSteps { get; private set; } = new HashSet<int>(); // Track optional steps that were skipped

        /// <summary>
        /// List of existing Easy valdetor sessions for the current project
        /// </summary>
        public List<EasyValdetorSessionInfo> ExistingSessions { get; private set; } = new();

        /// <summary>
        /// Stays empty until `OnInitializedAsync` calls `InitializeSteps`. `Steps.Count` supplies
        /// the upper bounds used by the navigation handlers.
        /// </summary>
        public List<WizardStepDefinition> Steps { get; private set; } = new List<WizardStepDefinition>();

        /// <summary>
        /// Takes one of two startup paths. With a query dataset ID it resumes that dataset.
        /// Otherwise it loads the project's sessions for the welcome page.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            InitializeSteps();

            // Check if we have a dataset ID from query parameter (resuming a project)
            if (DatasetIdFromQuery.HasValue)
            {
                // An unknown ID returns null. `SelectedDataset` then stays null and `CurrentStep`
                // stays 0, and because sessions load only in the else branch, the welcome page
                // shows no existing sessions.
                var dataset = DbService.Database.Datasets.Get(DatasetIdFromQuery.Value);
                if (dataset != null)
                {
                    SelectedDataset = dataset;
                    await LoadExistingConfigurationAsync();
                    // Resumes where the saved configuration left off. For example, a saved
                    // `CurrentStep` of 4 opens Case Closure, with steps 0 and 1 plus any recorded
                    // statuses restored into the sets.
                    if (HasExistingConfiguration && Configuration != null)
                    {
                        CurrentStep = Configuration.CurrentStep;
                        RestoreCompletedStepsFromConfig();
                    }
                    else
                    {
                        // No existing config, skip welcome and go to activity costs
                        CompletedSteps.Add(0); // Welcome
                        // `CurrentStep` is set to 2 before `CreateInitialConfigurationAsync` runs,
                        // because that method copies `CurrentStep` into the new configuration. The
                        // first save therefore records step 2.
                        CompletedSteps.Add(1); // Dataset
                        CurrentStep = 2; // Go to Activity Costs
                        await CreateInitialConfigurationAsync();
                    }
                }
            }
            else
            {
                // Check for existing sessions in this project
                await LoadExistingSessionsAsync();
            }

            // Cleared only after every awaited load. The framework re-renders once
            // `OnInitializedAsync` completes, which replaces the loading indicator with the
            // wizard.
            Loading = false;
        }

        /// <summary>
        /// Load existing Easy valdetor sessions for the current project
        /// </summary>
        private async Task LoadExistingSessionsAsync()
        {
            // With no current project the method returns early, and `ExistingSessions` keeps its
            // empty default.
            var projectId = ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId;
            if (!projectId.HasValue)
            {
                return;
            }

            // Replaces the list rather than merging into it. It is passed to `WelcomeStep` on each
            // render of step 0.
            ExistingSessions = await EasyValdetorService.GetSessionsForProjectAsync(projectId.Value);

            Logger.LogInformation("Loaded {Count} existing Easy valdetor sessions", ExistingSessions.Count);
        }

        /// <summary>
        /// Handle resuming an existing session from the welcome page
        /// </summary>
        private async Task HandleResumeSession(Guid datasetId)
        {
            // Called from the welcome page with a session's dataset ID. The lookup can return null
            // if the dataset no longer exists, which is reported to the user as an error.
            var dataset = DbService.Database.Datasets.Get(datasetId);
            if (dataset == null)
            {
                MessageService.ShowError(L["EasyValdetor.Error.DatasetNotFound"]);
                return;
            }

            SelectedDataset = dataset;
            // Follows the same resume-or-create sequence as the query path in
            // `OnInitializedAsync`, ending with an explicit re-render.
            await LoadExistingConfigurationAsync();

            if (HasExistingConfiguration && Configuration != null)
            {
                CurrentStep = Configuration.CurrentStep;
                // Adds entries to the sets without clearing them first, so indices marked earlier
                // in this component instance remain.
                RestoreCompletedStepsFromConfig();
                Logger.LogInformation("Resumed Easy valdetor session for dataset {DatasetId} at step {Step}",
                    datasetId, CurrentStep);
            }
            else
            {
                // No existing config, go to activity costs
                CompletedSteps.Add(0); // Welcome
                CompletedSteps.Add(1); // Dataset
                CurrentStep = 2; // Go to Activity Costs
                await CreateInitialConfigurationAsync();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Load existing Easy valdetor configuration for the selected dataset
        /// </summary>
        private async Task LoadExistingConfigurationAsync()
        {
            // Without a dataset, nothing is loaded, and both `Configuration` and
            // `HasExistingConfiguration` keep their current values.
            if (SelectedDataset == null)
            {
                return;
            }

            // Reset before each attempt, so a failure for one dataset does not block creation
            // after a later, successful load.
            _configurationLoadFailed = false;
            try
            {
                // A null result means no saved configuration exists, which makes
                // `HasExistingConfiguration` false. If the call throws, the previous
                // `Configuration` and `HasExistingConfiguration` values are left unchanged.
                Configuration = await EasyValdetorService.GetConfigurationAsync(SelectedDataset.DatasetId);
                HasExistingConfiguration = Configuration != null;

                if (HasExistingConfiguration)
                {
                    Logger.LogInformation("Loaded existing Easy valdetor configuration for dataset {DatasetId}",
                        SelectedDataset.DatasetId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error loading Easy valdetor configuration");
                _configurationLoadFailed = true;
            }
        }

        /// <summary>
        /// Restore completed steps from saved configuration
        /// </summary>
        private void RestoreCompletedStepsFromConfig()
        {
            // Returns without touching either set when there is no configuration or it has no step
            // statuses.
            if (Configuration?.Steps == null)
                return;

            // Welcome (0) and Dataset (1) should always be completed when we have a configuration
            CompletedSteps.Add(0);
            // For steps 2 to 6 below, each saved status is compared as an exact, case-sensitive
            // string. A status other than "completed" or "skipped" leaves that index in neither
            // set, and the summary step (7) is never restored.
            CompletedSteps.Add(1);

            // Activity Costs (2)
            if (Configuration.Steps.ActivityCosts.Status == "completed")
                CompletedSteps.Add(2);
            else if (Configuration.Steps.ActivityCosts.Status == "skipped")
                SkippedSteps.Add(2);

            // Performance (3)
            if (Configuration.Steps.Performance.Status == "completed")
                CompletedSteps.Add(3);
            else if (Configuration.Steps.Performance.Status == "skipped")
                SkippedSteps.Add(3);

            // Case Closure (4)
            if (Configuration.Steps.CaseClosure.Status == "completed")
                CompletedSteps.Add(4);
            else if (Configuration.Steps.CaseClosure.Status == "skipped")
                SkippedSteps.Add(4);

            // Remaining Time (5)
            if (Configuration.Steps.RemainingTimePrediction.Status == "completed")
                CompletedSteps.Add(5);
            else if (Configuration.Steps.RemainingTimePrediction.Status == "skipped")
                SkippedSteps.Add(5);

            // Conformance (6)
            if (Configuration.Steps.Conformance.Status == "completed")
                CompletedSteps.Add(6);
            else if (Configuration.Steps.Conformance.Status == "skipped")
                SkippedSteps.Add(6);
        }

        /// <summary>
        /// Create initial configuration when starting the wizard
        /// </summary>
        private async Task CreateInitialConfigurationAsync()
        {
            // Requires a selected dataset, since the new configuration and the save both depend on
            // its IDs.
            if (SelectedDataset == null)
            {
                return;
            }

            // Blocks creation after a failed load, so the unreadable existing configuration is not
            // overwritten. The user sees the same message as for a failed creation.
            if (_configurationLoadFailed)
            {
                MessageService.ShowError(L["EasyValdetor.Error.FailedToCreateSession"]);
                return;
            }

            try
            {
                // The configuration is built locally and stamped with the current step before the
                // first save. For example, on the resume path this stamps 2.
                Configuration = EasyValdetorService.CreateNewConfiguration(SelectedDataset.DatasetId);
                Configuration.CurrentStep = CurrentStep;

                // Saved under the dataset's project. The user ID is null when no current user is
                // available in the application state.
                await EasyValdetorService.SaveConfigurationAsync(
                    SelectedDataset.ProjectId,
                    Configuration,
                    ApplicationState?.ApplicationStateContainer?.CurrentUser?.UserId);

                // Set only after the save succeeds. If the save throws, `Configuration` holds the
                // unsaved object but `HasExistingConfiguration` keeps its earlier value.
                HasExistingConfiguration = true;

                Logger.LogInformation("Created new Easy valdetor configuration for dataset {DatasetId}",
                    SelectedDataset.DatasetId);
            }
            catch (InvalidOperationException ex)
            {
                // An `InvalidOperationException` is logged and its own message is shown to the
                // user. Any other exception is logged and replaced with a generic localized
                // message.
                Logger.LogError(ex, "Error creating Easy valdetor configuration");
                MessageService.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error creating Easy valdetor configuration");
                MessageService.ShowError(L["EasyValdetor.Error.FailedToCreateSession"]);
            }
        }

        /// <summary>
        /// Save the current configuration
        /// </summary>
        private async Task SaveConfigurationAsync()
        {
            // Does nothing until both a configuration and a dataset exist. Steps taken before then
            // are kept only in memory.
            if (Configuration == null || SelectedDataset == null)
            {
                return;
            }

            try
            {
                // Every save first copies the current step, so a resume reopens the step the user
                // last moved to.
                Configuration.CurrentStep = CurrentStep;

                // Uses the same exception handling as creation: `InvalidOperationException`
                // messages are shown directly, and other errors get a generic localized message.
                await EasyValdetorService.SaveConfigurationAsync(
                    SelectedDataset.ProjectId,
                    Configuration,
                    ApplicationState?.ApplicationStateContainer?.CurrentUser?.UserId);
            }
            catch (InvalidOperationException ex)
            {
                Logger.LogError(ex, "Error saving Easy valdetor configuration");
                MessageService.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error saving Easy valdetor configuration");
                MessageService.ShowError(L["EasyValdetor.Error.FailedToSaveProgress"]);
            }
        }

        /// <summary>
        /// Moves from the welcome page to dataset selection. It marks no step as completed and
        /// saves nothing.
        /// </summary>
        private void HandleGetStarted()
        {
            CurrentStep = 1;
            StateHasChanged();
        }

        /// <summary>
        /// When a loaded configuration locks the dataset, picking a different dataset only shows a
        /// warning. Re-picking the same dataset falls through, and its configuration is reloaded.
        /// </summary>
        private async Task HandleDatasetSelected(valdetor.DatabaseRepository.Models.TblDataset dataset)
        {
            // Prevent changing dataset if lock is active
            if (IsDatasetLocked && dataset.DatasetId != SelectedDataset?.DatasetId)
            {
                MessageService.ShowWarning(L["EasyValdetor.Warning.DatasetLocked"]);
                return;
            }

            // The dataset is switched before loading, because `LoadExistingConfigurationAsync`
            // reads `SelectedDataset`.
            SelectedDataset = dataset;

            // Load or create configuration when dataset is selected
            await LoadExistingConfigurationAsync();

            // Creates and saves a new configuration only when none was loaded. After a failed
            // load, creation is refused by the failure flag.
            if (!HasExistingConfiguration)
            {
                await CreateInitialConfigurationAsync();
            }

            StateHasChanged();
        }

        /// <summary>
        /// Advances at most to the summary step. For example, at step 7 the condition `7 &lt; 7`
        /// fails and the call changes nothing.
        /// </summary>
        private async Task HandleNextStep()
        {
            if (CurrentStep < Steps.Count - 1)
            {
                // Marks the step completed only in the in-memory set. No status is written into
                // `Configuration.Steps`, so `RestoreCompletedStepsFromConfig` will not re-mark it
                // on resume.
                CompletedSteps.Add(CurrentStep);
                CurrentStep++;
                await SaveConfigurationAsync();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Goes back one step without saving. The persisted `CurrentStep` changes only at the next
        /// save.
        /// </summary>
        private void HandlePreviousStep()
        {
            if (CurrentStep > 0)
            {
                CurrentStep--;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Skipping is allowed only for steps 1 to 6, and for step 1 only once a dataset is
        /// selected. For example, skipping at step 3 marks 3 skipped, records it in the
        /// configuration, moves to 4 and saves.
        /// </summary>
        private async Task HandleSkipStep()
        {
            // Allow skipping any step between the welcome page and the summary
            if (CurrentStep > 0 && CurrentStep < Steps.Count - 1 && (CurrentStep != 1 || SelectedDataset != null))
            {
                SkippedSteps.Add(CurrentStep);
                // Only indices 2 to 6 have configuration fields. A skipped step 1 is therefore
                // kept only in the in-memory set.
                await UpdateStepStatusInConfig(CurrentStep, "skipped");
                CurrentStep++;
                await SaveConfigurationAsync();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Marks the current step completed in both the in-memory sets and the configuration, then
        /// advances unless the step is the summary. At step 7 it stays on 7 but still saves.
        /// </summary>
        private async Task HandleStepComplete(bool hasChanges)
        {
            CompletedSteps.Add(CurrentStep);
            SkippedSteps.Remove(CurrentStep); // In case it was previously skipped
            await UpdateStepStatusInConfig(CurrentStep, "completed");
            if (CurrentStep < Steps.Count - 1)
            {
                CurrentStep++;
            }
            await SaveConfigurationAsync();
            StateHasChanged();
        }

        /// <summary>
        /// The sidebar may jump back to any earlier or current step, or forward exactly one step.
        /// The forward move is allowed only if the current step is completed or skipped. For
        /// example, at step 3, clicking 4 works only if 3 is in either set, and clicking 6 is
        /// ignored.
        /// </summary>
        private void HandleStepClick(int stepIndex)
        {
            if (stepIndex <= CurrentStep || stepIndex == CurrentStep + 1)
            {
                if (stepIndex <= CurrentStep || CompletedSteps.Contains(stepIndex - 1) || SkippedSteps.Contains(stepIndex - 1))
                {
                    CurrentStep = stepIndex;
                    StateHasChanged();
                }
            }
        }

        /// <summary>
        /// With no dataset selected, or when its pipeline has no enrichment notebook, this
        /// navigates to /manage-datasets instead.
        /// </summary>
        private void HandleAdvancedModeClick()
        {
            if (SelectedDataset != null)
            {
                // Advanced mode is the dataset's first enrichment notebook, which the log enricher opens.
                var notebook = new DatasetPipelineIO(DbService.Database).GetDatasetPipeline(SelectedDataset.DatasetId)?.Enrichment?.NotebookList.FirstOrDefault();
                // Opens the first notebook in the dataset's enrichment list by its ID. The
                // null-conditional chain falls back to /manage-datasets when the pipeline or
                // enrichment is missing.
                NavigationManager.NavigateTo(notebook != null ? $"/enrichment/{notebook.EnrichmentNotebookId}" : "/manage-datasets");
            }
            else
            {
                NavigationManager.NavigateTo("/manage-datasets");
            }
        }

        /// <summary>
        /// Marks the summary step completed in memory only. It does not save, and with no dataset
        /// selected it neither shows a message nor navigates.
        /// </summary>
        private void HandleWizardComplete()
        {
            CompletedSteps.Add(CurrentStep);

            // Wizard is complete - navigate to dashboards
            if (SelectedDataset != null)
            {
                MessageService.ShowSuccess(L["EasyValdetor.Success.SetupComplete"]);
                // The project ID is placed into the query string as is. When there is no current
                // project, the value after "projectId=" is empty.
                NavigationManager.NavigateTo($"/dashboards?projectId={ApplicationState?.ApplicationStateContainer?.CurrentProject?.ProjectId}");
            }
        }

        /// <summary>
        /// Update the step status in the configuration
        /// </summary>
        private Task UpdateStepStatusInConfig(int stepIndex, string status)
        {
            // Returns without change when there is no configuration or it has no step statuses.
            if (Configuration?.Steps == null)
                return Task.CompletedTask;

            // Only steps 2 to 6 map to configuration fields. Indices 0, 1 and 7, or any other
            // value, leave the configuration untouched.
            switch (stepIndex)
            {
                case 2: // Activity Costs
                    Configuration.Steps.ActivityCosts.Status = status;
                    // Each status change stamps the matching UTC date. The other date field is not
                    // cleared, so a step skipped and later completed keeps both dates.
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

            // All work is synchronous. The method returns an already-completed task so callers can
            // await it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Check if a step's dependencies are satisfied
        /// </summary>
        public bool AreDependenciesSatisfied(int stepIndex)
        {
            // A step with no definition or no dependencies counts as satisfied. Only
            // `CompletedSteps` is checked, so a skipped dependency does not satisfy it. For
            // example, step 5 with step 4 skipped returns false.
            var step = Steps.FirstOrDefault(s => s.Index == stepIndex);
            if (step?.DependsOn == null || step.DependsOn.Length == 0)
                return true;

            return step.DependsOn.All(depIndex => CompletedSteps.Contains(depIndex));
        }

        /// <summary>
        /// Get names of missing dependencies for a step (for display purposes)
        /// </summary>
        public List<string> GetMissingDependencies(int stepIndex)
        {
            // Returns the localized names of dependencies that are not in `CompletedSteps`. A
            // dependency index with no step definition is reported as "Unknown".
            var step = Steps.FirstOrDefault(s => s.Index == stepIndex);
            if (step?.DependsOn == null || step.DependsOn.Length == 0)
                return new List<string>();

            return step.DependsOn
                .Where(depIndex => !CompletedSteps.Contains(depIndex))
                .Select(depIndex => Steps.FirstOrDefault(s => s.Index == depIndex)?.Name ?? "Unknown")
                .ToList();
        }

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a fixed constant, and every switch
        /// case uses its own range (20–61), so the renderer's diffing can match elements correctly
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "Easy valdetor | ");
                titleBuilder.AddContent(3, CyraNexStaticInfo.ServerSettings.ProductDisplayName);
            }));
            builder.CloseComponent();
            // Whitespace markup between the page title and the root container.
            builder.AddMarkupContent(4, "\r\n\r\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "tw-h-full tw-w-full tw-flex tw-overflow-hidden tw-bg-background");

            // While loading, only the centered loading indicator is rendered, inside the same root
            // container.
            if (!Loading)
            {
                // Progress sidebar
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-w-72 tw-h-full tw-flex tw-flex-col tw-border-r tw-border-containerwrapper tw-bg-containerwrapper-alternate");
                builder.OpenComponent<WizardProgressSidebar>(9);
                // The sidebar receives the live `Steps` list and the two sets, so it reflects the
                // current progress on every render.
                builder.AddComponentParameter(10, "CurrentStep", CurrentStep);
                builder.AddComponentParameter(11, "Steps", Steps);
                builder.AddComponentParameter(12, "CompletedSteps", CompletedSteps);
                builder.AddComponentParameter(13, "SkippedSteps", SkippedSteps);
                // Handlers are bound with this component as receiver, so invoking any of them
                // re-renders the wizard as well as the child.
                builder.AddComponentParameter(14, "OnStepClick", EventCallback.Factory.Create<int>(this, HandleStepClick));
                builder.AddComponentParameter(15, "OnAdvancedModeClick", EventCallback.Factory.Create(this, HandleAdvancedModeClick));
                builder.CloseComponent();
                builder.CloseElement();

                // Step content
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "tw-flex-1 tw-h-full tw-flex tw-flex-col tw-overflow-hidden");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "tw-flex-1 tw-overflow-auto tw-p-6");

                // There is no default case. A restored `CurrentStep` outside 0 to 7 renders an
                // empty content area beside the sidebar.
                switch (CurrentStep)
                {
                    case 0:
                        builder.OpenComponent<WelcomeStep>(20);
                        builder.AddComponentParameter(21, "OnGetStarted", EventCallback.Factory.Create(this, HandleGetStarted));
                        builder.AddComponentParameter(22, "OnResumeSession", EventCallback.Factory.Create<Guid>(this, HandleResumeSession));
                        builder.AddComponentParameter(23, "ExistingSessions", ExistingSessions);
                        builder.CloseComponent();
                        break;
                    case 1:
                        builder.OpenComponent<DatasetStep>(24);
                        // `SelectedDataset` may still be null here. The lock flag tells the step
                        // whether choosing a different dataset is allowed.
                        builder.AddComponentParameter(25, "Dataset", SelectedDataset);
                        builder.AddComponentParameter(26, "IsLocked", IsDatasetLocked);
                        builder.AddComponentParameter(27, "OnDatasetSelected", EventCallback.Factory.Create<valdetor.DatabaseRepository.Models.TblDataset>(this, HandleDatasetSelected));
                        builder.AddComponentParameter(28, "OnNext", EventCallback.Factory.Create(this, HandleNextStep));
                        builder.AddComponentParameter(29, "OnSkip", EventCallback.Factory.Create(this, HandleSkipStep));
                        builder.CloseComponent();
                        break;
                    case 2:
                        builder.OpenComponent<ActivityCostStep>(30);
                        builder.AddComponentParameter(31, "Dataset", SelectedDataset);
                        builder.AddComponentParameter(32, "OnComplete", EventCallback.Factory.Create<bool>(this, HandleStepComplete));
                        builder.AddComponentParameter(33, "OnSkip", EventCallback.Factory.Create(this, HandleSkipStep));
                        builder.AddComponentParameter(34, "OnBack", EventCallback.Factory.Create(this, HandlePreviousStep));
                        builder.CloseComponent();
                        break;
                    case 3:
                        builder.OpenComponent<PerformanceStep>(35);
                        builder.AddComponentParameter(36, "Dataset", SelectedDataset);
                        builder.AddComponentParameter(37, "OnComplete", EventCallback.Factory.Create<bool>(this, HandleStepComplete));
                        builder.AddComponentParameter(38, "OnSkip", EventCallback.Factory.Create(this, HandleSkipStep));
                        builder.AddComponentParameter(39, "OnBack", EventCallback.Factory.Create(this, HandlePreviousStep));
                        builder.CloseComponent();
                        break;
                    case 4:
                        builder.OpenComponent<CaseClosureStep>(40);
                        builder.AddComponentParameter(41, "Dataset", SelectedDataset);
                        builder.AddComponentParameter(42, "OnComplete", EventCallback.Factory.Create<bool>(this, HandleStepComplete));
                        builder.AddComponentParameter(43, "OnSkip", EventCallback.Factory.Create(this, HandleSkipStep));
                        builder.AddComponentParameter(44, "OnBack", EventCallback.Factory.Create(this, HandlePreviousStep));
                        builder.CloseComponent();
                        break;
                    case 5:
                        builder.OpenComponent<RemainingTimePredictionStep>(45);
                        builder.AddComponentParameter(46, "Dataset", SelectedDataset);
                        // Unlike the other steps, this step also receives the whole
                        // `Configuration`, which may be null.
                        builder.AddComponentParameter(47, "Configuration", Configuration);
                        builder.AddComponentParameter(48, "OnComplete", EventCallback.Factory.Create<bool>(this, HandleStepComplete));
                        builder.AddComponentParameter(49, "OnSkip", EventCallback.Factory.Create(this, HandleSkipStep));
                        builder.AddComponentParameter(50, "OnBack", EventCallback.Factory.Create(this, HandlePreviousStep));
                        builder.CloseComponent();
                        break;
                    case 6:
                        builder.OpenComponent<ConformanceStep>(51);
                        builder.AddComponentParameter(52, "Dataset", SelectedDataset);
                        builder.AddComponentParameter(53, "OnComplete", EventCallback.Factory.Create<bool>(this, HandleStepComplete));
                        builder.AddComponentParameter(54, "OnSkip", EventCallback.Factory.Create(this, HandleSkipStep));
                        builder.AddComponentParameter(55, "OnBack", EventCallback.Factory.Create(this, HandlePreviousStep));
                        builder.CloseComponent();
                        break;
                    case 7:
                        builder.OpenComponent<SummaryStep>(56);
                        builder.AddComponentParameter(57, "Dataset", SelectedDataset);
                        // The summary receives both sets, so it can show which steps were
                        // completed and which were skipped.
                        builder.AddComponentParameter(58, "CompletedSteps", CompletedSteps);
                        builder.AddComponentParameter(59, "SkippedSteps", SkippedSteps);
                        builder.AddComponentParameter(60, "OnComplete", EventCallback.Factory.Create(this, HandleWizardComplete));
                        builder.AddComponentParameter(61, "OnBack", EventCallback.Factory.Create(this, HandlePreviousStep));
                        builder.CloseComponent();
                        break;
                }

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "tw-flex tw-h-full tw-w-full tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(64);
                // `.Value` passes the resolved localized string rather than the `LocalizedString`
                // wrapper.
                builder.AddComponentParameter(65, "Text", L["EasyValdetor.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Closes the root container, which is opened on both the loading and the loaded paths.
            builder.CloseElement();
        }

        /// <summary>
        /// Describes one wizard step for the sidebar and for the dependency checks. `Index` is the
        /// step number used everywhere else in the component.
        /// </summary>
        public class WizardStepDefinition
        {
            public int Index { get; set; }
            public required string Name { get; set; }
            public required string Icon { get; set; }
            public required string Description { get; set; }
            /// <summary>
            /// Step indices that must be in `CompletedSteps` before this step counts as satisfied.
            /// A null or empty array means the step has no dependencies.
            /// </summary>
            public int[]? DependsOn { get; set; }
        }
    }
}
