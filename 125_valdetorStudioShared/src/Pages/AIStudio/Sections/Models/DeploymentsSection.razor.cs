/*
 * Builds, in code rather than markup, a Razor section that lists the latest successful
 * activity-prediction training for each activity in the current project, alongside the ML
 * enrichment blocks already in that project. It lets the user deploy or remove them. On
 * initialization LoadDataAsync first rebuilds the deployed list by walking every project
 * enrichment's notebooks for OperatorPredictedRemainingTimeML blocks. It then scans actions whose
 * names carry the activity-prediction prefix, and flags a training as deployed when its activity
 * name matches a deployed block. Deploy and remove handlers change the enrichment through the
 * service or the repository, then reload both lists. BuildRenderTree shows one of three views: a
 * no-project prompt, a spinner, or the two panels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Components;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Services;
using valdetor.Super.Components.Button;
using Newtonsoft.Json;
using System.Text;
using valdetor.DatabaseRepository.Models;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Models;

/// <summary>
/// Deployments section - Deploy activity prediction models to applications
/// </summary>
public class DeploymentsSection : ComponentBase
{
    /// <summary>
    /// Application state - contains tenant and project context
    /// </summary>
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; } = null!;

    /// <summary>
    /// Database repository service for data access
    /// </summary>
    [Inject]
    public required ValdetorDbService DbService { get; set; }

    /// <summary>
    /// Deployment service for model deployment
    /// </summary>
    [Inject]
    public required ActivityPredictionDeploymentService DeploymentService { get; set; }

    /// <summary>
    /// Message service for user feedback
    /// </summary>
    [Inject]
    public required valdetor.Shared.Services.MessageService MessageService { get; set; }

    /// <summary>
    /// Logger
    /// </summary>
    [Inject]
    public required ILogger<DeploymentsSection> Logger { get; set; }

    /// <summary>
    /// Localizer for internationalized strings
    /// </summary>
    [Inject]
    public required IStringLocalizer<SharedResources> L { get; set; }

    /// <summary>
    /// Left-panel data: one entry per activity, the newest completed run. Each entry's IsDeployed
    /// is computed from _deployedModels at load time, so that list has to be filled first.
    /// </summary>
    private List<AvailableTrainingItem> _availableTrainings = new();
    /// <summary>
    /// Right-panel data: one entry per ML operator block found across the project's enrichments. It
    /// is cleared and refilled on every load, so a removed block drops out after the next reload.
    /// </summary>
    private List<DeployedModelItem> _deployedModels = new();
    /// <summary>
    /// Starts true so the render that happens before OnInitializedAsync's awaited load completes
    /// shows the spinner rather than empty panels.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// While true, every deploy button is disabled. It is set and cleared only in
    /// DeployTrainingAsync, whose finally block resets it on success, failure and early return
    /// alike.
    /// </summary>
    private bool _isDeploying;
    /// <summary>
    /// Compared by reference in the button content, so only the card whose object was clicked shows
    /// the spinner label. It is cleared together with _isDeploying.
    /// </summary>
    private AvailableTrainingItem? _selectedTraining;

    protected override async Task OnInitializedAsync()
    {
        // Runs once per component instance. The deploy and undeploy handlers call LoadDataAsync
        // again themselves to refresh after a change.
        await LoadDataAsync();
    }

    /// <summary>
    /// Refreshes both lists for the current project and drives the loading flag that
    /// BuildRenderTree uses to choose between spinner and panels.
    /// </summary>
    private async Task LoadDataAsync()
    {
        // Check for project context
        if (ApplicationState?.HasProject() != true)
        {
            // Clearing the flag here matters: BuildRenderTree tests the same project condition
            // first and shows the select-a-project prompt, but would otherwise never leave the
            // spinner if a project appears and renders without a reload.
            _isLoading = false;
            return;
        }

        _isLoading = true;
        // Renders immediately so the spinner appears during the awaited load. This is visible
        // after a deploy or undeploy, when _isLoading was false before the call.
        StateHasChanged();

        try
        {
            // Order matters. LoadAvailableTrainings reads _deployedModels to set each IsDeployed,
            // so calling it first would compute the flags against the previous list, or an empty
            // one on first load.
            await LoadDeployedModelsAsync();
            LoadAvailableTrainings();
        }
        catch (Exception ex)
        {
            // Any exception from either loader ends here. Whatever was loaded before the throw
            // stays in the fields and is rendered as is.
            Logger.LogError(ex, "Error loading deployment data");
            MessageService.ShowError("Failed to load deployment data.");
        }
        finally
        {
            // Runs on success and failure alike, so the view always leaves the spinner and shows
            // whatever lists were built.
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Load available trainings
    /// </summary>
    private void LoadAvailableTrainings()
    {
        if (ApplicationState == null)
            return;

        // The project id scopes both the action query and, indirectly, which executions are
        // considered.
        var projectId = ApplicationState.GetCurrentProjectId();

        var privateActions = DbService.Database.Actions.GetForProject(projectId, true);
        // Only actions whose name begins with this prefix are treated as trainings, for example
        // "Activity Prediction - Ship Order"; any other project action is ignored.
        var trainingActions = privateActions
            .Where(a => a.ActionName.StartsWith("Activity Prediction -"))
            .ToList();

        _availableTrainings.Clear();
        var allTrainings = new List<AvailableTrainingItem>();

        foreach (var trainingAction in trainingActions)
        {
            // A training action can have many queued executions over time. All are fetched per
            // action and filtered below.
            var executions = DbService.Database.ActionExecutionQueues.GetByAction(trainingAction.ActionId);

            // A run counts as completed when it has an end date and its status is not exactly
            // "Error". Runs still in progress have no DateEnded and are dropped. Newest first.
            var completedExecutions = executions
                .Where(e => e.DateEnded.HasValue && e.Status != "Error")
                .OrderByDescending(e => e.DateEnded)
                .ToList();

            foreach (var execution in completedExecutions)
            {
                // Strips the prefix to get the activity name, e.g. "Activity Prediction - Ship
                // Order" becomes "Ship Order". This name is the key both for matching deployments
                // and for the grouping below.
                var activityName = trainingAction.ActionName.Replace("Activity Prediction - ", "");

                // The lookup depends only on the action, so every execution of one action gets the
                // same dataset and enrichment values. A parse failure yields Guid.Empty and
                // "Unknown".
                var datasetInfo = GetDatasetAndEnrichmentFromAction(trainingAction);
                var datasetId = datasetInfo.DatasetId;
                var datasetName = datasetInfo.DatasetName;
                var enrichmentName = datasetInfo.EnrichmentName;

                // Matching is by activity name alone, not by execution or enrichment. Every run of
                // an activity is therefore flagged once any ML block in the project targets that
                // name.
                var isDeployed = _deployedModels.Any(d => d.ActivityName == activityName);

                allTrainings.Add(new AvailableTrainingItem
                {
                    ActionId = trainingAction.ActionId,
                    ExecutionId = execution.ActionExecutionId,
                    DatasetId = datasetId,
                    ActivityName = activityName,
                    DatasetName = datasetName,
                    EnrichmentName = enrichmentName,
                    CompletedDate = execution.DateEnded!.Value,
                    IsDeployed = isDeployed
                });
            }
        }

        // Keeps one entry per activity name, the newest run, then sorts activities newest first.
        // Example: "Ship Order" done at 09:00 and 11:00 and "Pack" at 10:00 give Ship Order
        // (11:00), then Pack (10:00). Actions whose stripped names coincide merge into one group.
        _availableTrainings = allTrainings
            .GroupBy(t => t.ActivityName)
            .Select(g => g.OrderByDescending(t => t.CompletedDate).First())
            .OrderByDescending(t => t.CompletedDate)
            .ToList();
    }

    /// <summary>
    /// Load deployed models
    /// </summary>
    private async Task LoadDeployedModelsAsync()
    {
        if (ApplicationState == null)
            return;

        // The project id limits the enrichment query, so blocks in other projects never show as
        // deployed here.
        var projectId = ApplicationState.GetCurrentProjectId();

        // Cleared before the scan, so if a later enrichment load throws, the list holds only the
        // blocks found up to that point.
        _deployedModels.Clear();

        // Enrichment records from the repository are loaded into full enrichments, with notebooks
        // and blocks, through this pipeline reader. One reader is reused for every record in the
        // loop.
        var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);

        var enrichments = await DbService.Database.Enrichments.GetEnrichmentsForProjectAsync(projectId);

        foreach (var enrichmentRecord in enrichments)
        {
            var enrichment = pipelineIO.LoadEnrichment(enrichmentRecord.EnrichmentId);

            // Enrichments that fail to load as null, or that have no notebooks, contribute
            // nothing. Empty notebooks are skipped the same way below.
            if (enrichment?.NotebookList == null || enrichment.NotebookList.Count == 0)
                continue;

            foreach (var notebook in enrichment.NotebookList)
            {
                if (notebook.Blocks == null || notebook.Blocks.Count == 0)
                    continue;

                foreach (var block in notebook.Blocks)
                {
                    // Only blocks whose operator is this ML type and that name a target activity
                    // count as deployments. One enrichment can contribute several entries, one per
                    // matching block, even for the same activity.
                    if (block.Operator is valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML mlOperator &&
                        !string.IsNullOrEmpty(mlOperator.TargetActivityName))
                    {
                        // The block id is what UndeployModelAsync removes. The block's creation
                        // date stands as the deployment date, and the status is always the literal
                        // "Active", shown in upper case.
                        _deployedModels.Add(new DeployedModelItem
                        {
                            EnrichmentBlockId = block.EnrichmentBlockId!.Value,
                            EnrichmentId = enrichment.EnrichmentId,
                            ActivityName = mlOperator.TargetActivityName,
                            EnrichmentName = enrichment.Name,
                            DeployedDate = block.DateCreated,
                            Status = "Active"
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Extract dataset and enrichment info from action steps
    /// </summary>
    private (Guid DatasetId, string DatasetName, string EnrichmentName) GetDatasetAndEnrichmentFromAction(TblAction action)
    {
        try
        {
            // Only the first step of the action is read. Its settings are a JSON string expected
            // to carry a DatasetId property.
            var step = action.TblActionSteps.FirstOrDefault();
            if (step?.ActionStepSettings != null)
            {
                // Deserializing to dynamic lets DatasetId be read at run time, and assigning it to
                // a Guid converts the JSON value. A missing property leads to the fallback return,
                // while parse or conversion errors land in the catch below.
                var settingsDict = JsonConvert.DeserializeObject<dynamic>(step.ActionStepSettings);
                if (settingsDict?.DatasetId != null)
                {
                    Guid datasetId = settingsDict.DatasetId;

                    // A dataset that no longer exists still yields its id, with the name
                    // "Unknown".
                    var dataset = DbService.Database.Datasets.Get(datasetId);
                    var datasetName = dataset?.DatasetName ?? "Unknown";

                    // The enrichment is reached through the dataset's pipeline. With no pipeline,
                    // the dataset is known but the enrichment name falls back to "Unknown".
                    var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromDataset(datasetId);
                    if (pipeline != null)
                    {
                        var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);
                        var enrichment = pipelineIO.LoadEnrichment(pipeline.EnrichmentId);
                        var enrichmentName = enrichment?.Name ?? "Unknown";
                        return (datasetId, datasetName, enrichmentName);
                    }

                    return (datasetId, datasetName, "Unknown");
                }
            }
        }
        catch (Exception ex)
        {
            // Logged as a warning only. The training is still listed, with the fallback values
            // from the final return.
            Logger.LogWarning(ex, "Error parsing action step settings for action {ActionId}", action.ActionId);
        }

        // Reached when there is no step, no settings, or no DatasetId, and after any exception.
        // The card then shows "Unknown" and carries Guid.Empty as its dataset id.
        return (Guid.Empty, "Unknown", "Unknown");
    }

    /// <summary>
    /// Get enrichment for a training dataset
    /// </summary>
    private valdetor.Engine.EnrichmentAPI.ValdetorEnrichment? GetEnrichmentForDataset(Guid datasetId)
    {
        // Follows the same dataset-to-pipeline-to-enrichment route as the helper above, but
        // returns the loaded enrichment object itself, which the deployment service needs. Null
        // means no pipeline or a failure, and DeployTrainingAsync reports that to the user.
        try
        {
            var pipeline = DbService.Database.DatasetPipelines.GetPipelineFromDataset(datasetId);
            if (pipeline == null)
            {
                return null;
            }

            var pipelineIO = new jalleTia.DatasetPipelineIO(DbService.Database);
            return pipelineIO.LoadEnrichment(pipeline.EnrichmentId);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Error getting enrichment for dataset {DatasetId}", datasetId);
            return null;
        }
    }

    /// <summary>
    /// Deploy a training to the selected enrichment
    /// </summary>
    private async Task DeployTrainingAsync(AvailableTrainingItem training)
    {
        // Guards the cascading parameter before any tenant or project lookup below.
        if (ApplicationState == null)
        {
            MessageService.ShowError("No project selected.");
            return;
        }

        // Setting both fields and rendering before any await disables every deploy button and
        // swaps the clicked card's label to the spinner text while the service runs.
        _isDeploying = true;
        _selectedTraining = training;
        StateHasChanged();

        try
        {
            var currentTenant = ApplicationState.GetCurrentTenantName();
            var currentProjectFolder = ApplicationState.GetCurrentProjectDirectory();

            // The enrichment is resolved fresh at deploy time from the training's dataset, not
            // from the cached EnrichmentName shown on the card.
            var enrichment = GetEnrichmentForDataset(training.DatasetId);
            if (enrichment == null)
            {
                MessageService.ShowError("Could not find enrichment for this training. The dataset may not be linked to an enrichment.");
                // Returning inside the try still runs the finally block, so the busy flag and
                // selection are reset.
                return;
            }

            // Passes the action and execution ids of the chosen run, the tenant and project folder
            // from application state, the resolved enrichment and the activity name.
            var result = await DeploymentService.DeployModelAsync(
                training.ActionId,
                training.ExecutionId,
                currentTenant,
                currentProjectFolder,
                enrichment,
                training.ActivityName);

            if (result.Success)
            {
                MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage
                {
                    Type = valdetor.Super.Components.Toast.EToastType.Success,
                    Title = "Deployment Successful",
                    Content = $"Model deployed for '{training.ActivityName}'."
                });

                // Flags the card at once. LoadDataAsync then replaces the whole list with new
                // objects and recomputes every flag from the freshly scanned blocks, showing the
                // spinner during the reload.
                training.IsDeployed = true;
                await LoadDataAsync();
            }
            else
            {
                // Failures reported by the service in its result are shown with its message.
                // Thrown exceptions take the catch path below instead.
                MessageService.ShowError($"Deployment failed: {result.ErrorMessage}");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error deploying model for activity {ActivityName}", training.ActivityName);
            MessageService.ShowError($"Deployment error: {ex.Message}");
        }
        finally
        {
            _isDeploying = false;
            _selectedTraining = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Undeploy a deployed model
    /// </summary>
    private async Task UndeployModelAsync(DeployedModelItem deployment)
    {
        if (ApplicationState == null)
        {
            MessageService.ShowError("No project selected.");
            return;
        }

        try
        {
            // Deleting the enrichment block is the whole undeploy, since the deployed list is
            // derived from blocks. False means no block with that id was removed.
            var removed = DbService.Database.EnrichmentBlocks.Remove(deployment.EnrichmentBlockId);

            if (!removed)
            {
                MessageService.ShowError($"Could not find block to remove for '{deployment.ActivityName}'.");
                return;
            }

            MessageService.ShowToast(new valdetor.Super.Components.Toast.ToastMessage
            {
                Type = valdetor.Super.Components.Toast.EToastType.Success,
                Title = "Model Undeployed",
                Content = $"Model removed for '{deployment.ActivityName}'."
            });

            // Reloading drops the entry from the right panel. Trainings for that activity lose the
            // Deployed flag unless another block still targets the same name.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error undeploying model for activity {ActivityName}", deployment.ActivityName);
            MessageService.ShowError($"Undeploy failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Renders the section layout
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each sequence number is a constant tied to one call site so the renderer can diff across
        // renders. Loops repeat the same numbers for every item.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full tw-p-6 tw-space-y-6");

        // Header
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-space-x-3");
        builder.AddMarkupContent(4, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-primary/10 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-rocket tw-text-lg tw-text-primary\"></i></div>\r\n        ");
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "tw-text-lg tw-font-semibold tw-text-headertext");
        builder.AddContent(8, L["AIStudio.Deployments.Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n            ");
        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "tw-text-sm tw-text-bodytext");
        builder.AddContent(12, L["AIStudio.Deployments.Subtitle"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Same test as the guard in LoadDataAsync, so this view wins even while _isLoading would
        // otherwise be true.
        if (ApplicationState?.HasProject() != true)
        {
            // No project selected
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-text-center tw-text-bodytext");
            builder.AddMarkupContent(17, "<i class=\"fas fa-folder-open tw-text-4xl tw-text-headertext-inactive tw-mb-4\"></i>\r\n                ");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "tw-text-lg");
            builder.AddContent(20, L["AIStudio.NoProjectSelected"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n                ");
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "tw-text-sm tw-text-headertext-inactive");
            builder.AddContent(24, L["AIStudio.Deployments.SelectProjectPrompt"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_isLoading)
        {
            // Loading indicator
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "tw-text-center");
            builder.AddMarkupContent(29, "<i class=\"fas fa-spinner fa-spin tw-text-3xl tw-text-primary tw-mb-4\"></i>\r\n                ");
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, "class", "tw-text-bodytext");
            builder.AddContent(32, L["AIStudio.Deployments.Loading"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Both panels render from the fields as they stand, including partial lists left by a
            // failed load.
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "tw-flex tw-flex-1 tw-space-x-6 tw-overflow-hidden");

            // Left panel: available trainings
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "tw-w-96 tw-flex tw-flex-col tw-space-y-4");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-primary/30 tw-bg-primary/5");
            builder.OpenElement(39, "h3");
            builder.AddAttribute(40, "class", "tw-text-sm tw-font-semibold tw-text-headertext tw-mb-3");
            builder.AddContent(41, L["AIStudio.Deployments.DeployToEnrichment"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                    ");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "tw-text-sm tw-text-bodytext tw-mb-4");
            builder.AddContent(45, L["AIStudio.Deployments.DeployDescription"].Value);
            builder.CloseElement();

            // An empty list covers no matching actions, no completed runs, or a load that failed
            // before reaching the trainings.
            if (_availableTrainings.Count == 0)
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "tw-py-6 tw-text-center");
                builder.AddMarkupContent(48, "<i class=\"fas fa-graduation-cap tw-text-2xl tw-text-headertext-inactive tw-mb-2\"></i>\r\n                            ");
                builder.OpenElement(49, "p");
                builder.AddAttribute(50, "class", "tw-text-sm tw-text-bodytext");
                builder.AddContent(51, L["AIStudio.Deployments.NoTrainings"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n                            ");
                builder.OpenElement(53, "p");
                builder.AddAttribute(54, "class", "tw-text-xs tw-text-headertext-inactive tw-mt-1");
                builder.AddContent(55, L["AIStudio.Deployments.ScheduleTrainingFirst"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "tw-space-y-3 tw-max-h-96 tw-overflow-auto");

                // One card per activity, in the newest-first order set by LoadAvailableTrainings.
                foreach (var training in _availableTrainings)
                {
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "tw-p-3 tw-rounded-lg tw-border tw-border-headertext/10 tw-bg-background");

                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "tw-flex tw-items-center tw-justify-between tw-mb-2");
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "tw-flex tw-items-center tw-space-x-2");
                    builder.AddMarkupContent(64, "<i class=\"fas fa-brain tw-text-primary\"></i>\r\n                                            ");
                    builder.OpenElement(65, "span");
                    builder.AddAttribute(66, "class", "tw-font-medium tw-text-headertext tw-text-sm");
                    builder.AddContent(67, training.ActivityName);
                    builder.CloseElement();
                    builder.CloseElement();
                    if (training.IsDeployed)
                    {
                        builder.OpenElement(68, "span");
                        builder.AddAttribute(69, "class", "tw-px-2 tw-py-0.5 tw-bg-success/20 tw-text-success tw-rounded tw-text-xs tw-font-medium");
                        builder.AddContent(70, L["AIStudio.Deployments.Deployed"].Value);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.AddMarkupContent(71, "\r\n                                    ");
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "tw-text-xs tw-text-bodytext tw-mb-2");
                    builder.OpenElement(74, "div");
                    builder.AddContent(75, "Enrichment: ");
                    builder.AddContent(76, training.EnrichmentName);
                    builder.CloseElement();
                    builder.AddMarkupContent(77, "\r\n                                        ");
                    builder.OpenElement(78, "div");
                    builder.AddContent(79, "Completed: ");
                    // The "g" format gives the culture's short date and short time, so the text
                    // follows the current culture.
                    builder.AddContent(80, training.CompletedDate.ToString("g"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(81, "\r\n                                    ");
                    builder.OpenComponent<SuperButton>(82);
                    // Deployed cards use the secondary style and a redeploy label, but they run
                    // the same DeployTrainingAsync path as a first deploy.
                    builder.AddComponentParameter(83, "ButtonStyle", training.IsDeployed ? ButtonStyle.Secondary : ButtonStyle.Primary);
                    builder.AddComponentParameter(84, "ButtonSize", ButtonSize.Small);
                    // A single flag disables every card's button while any one deployment is in
                    // progress.
                    builder.AddComponentParameter(85, "Disabled", _isDeploying);
                    // The lambda captures the foreach variable, which C# creates fresh for each
                    // iteration, so each button deploys its own card's training.
                    builder.AddComponentParameter(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeployTrainingAsync(training)));
                    // The button label is a render fragment that picks among three states:
                    // deploying, for the selected card only; redeploy, when flagged; and deploy
                    // otherwise.
                    builder.AddAttribute(87, "ChildContent", (RenderFragment)(content =>
                    {
                        if (_isDeploying && _selectedTraining == training)
                        {
                            content.AddMarkupContent(88, "<i class=\"fas fa-spinner fa-spin tw-mr-1\"></i>\r\n                                            ");
                            content.OpenElement(89, "span");
                            content.AddContent(90, L["Prediction.Deploying"].Value);
                            content.AddContent(91, "...");
                            content.CloseElement();
                        }
                        else if (training.IsDeployed)
                        {
                            content.AddMarkupContent(92, "<i class=\"fas fa-sync tw-mr-1\"></i>\r\n                                            ");
                            content.OpenElement(93, "span");
                            content.AddContent(94, L["AIStudio.Deployments.Redeploy"].Value);
                            content.CloseElement();
                        }
                        else
                        {
                            content.AddMarkupContent(95, "<i class=\"fas fa-rocket tw-mr-1\"></i>\r\n                                            ");
                            content.OpenElement(96, "span");
                            content.AddContent(97, L["AIStudio.Deployments.Deploy"].Value);
                            content.CloseElement();
                        }
                    }));
                    builder.CloseComponent();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(98, "\r\n\r\n            ");

            // Right panel: deployed models
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "tw-flex-1 tw-flex tw-flex-col tw-space-y-4");
            builder.OpenElement(101, "h3");
            builder.AddAttribute(102, "class", "tw-text-sm tw-font-semibold tw-text-headertext");
            builder.AddContent(103, L["AIStudio.Deployments.DeployedModels"].Value);
            builder.AddContent(104, " (");
            // The count covers ML blocks, not distinct activities, so two blocks targeting one
            // activity count twice.
            builder.AddContent(105, _deployedModels.Count);
            builder.AddMarkupContent(106, ")\r\n                ");
            builder.CloseElement();

            if (_deployedModels.Count == 0)
            {
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "tw-flex-1 tw-flex tw-items-center tw-justify-center tw-border tw-border-dashed tw-border-headertext/20 tw-rounded-lg");
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "tw-text-center tw-p-8");
                builder.AddMarkupContent(111, "<i class=\"fas fa-rocket tw-text-4xl tw-text-headertext-inactive tw-mb-4\"></i>\r\n                            ");
                builder.OpenElement(112, "p");
                builder.AddAttribute(113, "class", "tw-text-bodytext");
                builder.AddContent(114, L["AIStudio.Deployments.NoModelsDeployed"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(115, "\r\n                            ");
                builder.OpenElement(116, "p");
                builder.AddAttribute(117, "class", "tw-text-xs tw-text-headertext-inactive tw-mt-1");
                builder.AddContent(118, L["AIStudio.Deployments.DeployFromLeftPanel"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "tw-flex-1 tw-overflow-auto tw-space-y-4");

                foreach (var deployment in _deployedModels)
                {
                    builder.OpenElement(121, "div");
                    builder.AddAttribute(122, "class", "tw-p-4 tw-rounded-lg tw-border tw-border-success/30 tw-bg-success/5");

                    builder.OpenElement(123, "div");
                    builder.AddAttribute(124, "class", "tw-flex tw-items-center tw-justify-between tw-mb-3");
                    builder.OpenElement(125, "div");
                    builder.AddAttribute(126, "class", "tw-flex tw-items-center tw-space-x-3");
                    builder.AddMarkupContent(127, "<div class=\"tw-w-10 tw-h-10 tw-rounded-lg tw-bg-success/20 tw-flex tw-items-center tw-justify-center\"><i class=\"fas fa-brain tw-text-success\"></i></div>\r\n                                        ");
                    builder.OpenElement(128, "div");
                    builder.OpenElement(129, "h4");
                    builder.AddAttribute(130, "class", "tw-font-semibold tw-text-headertext");
                    builder.AddContent(131, deployment.ActivityName);
                    builder.CloseElement();
                    builder.AddMarkupContent(132, "\r\n                                            ");
                    builder.OpenElement(133, "p");
                    builder.AddAttribute(134, "class", "tw-text-xs tw-text-bodytext");
                    builder.AddContent(135, deployment.EnrichmentName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(136, "\r\n                                    ");
                    builder.OpenElement(137, "span");
                    builder.AddAttribute(138, "class", "tw-px-2 tw-py-1 tw-bg-success tw-text-white tw-rounded tw-text-xs tw-font-medium");
                    // The status is always "Active" from the loader, so the badge reads ACTIVE.
                    builder.AddContent(139, deployment.Status.ToUpperInvariant());
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(140, "\r\n                                ");
                    builder.OpenElement(141, "div");
                    builder.AddAttribute(142, "class", "tw-grid tw-grid-cols-2 tw-gap-4 tw-text-sm tw-mb-3");
                    builder.OpenElement(143, "div");
                    builder.OpenElement(144, "p");
                    builder.AddAttribute(145, "class", "tw-text-bodytext");
                    builder.AddContent(146, L["AIStudio.Deployments.Deployed"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(147, "\r\n                                        ");
                    builder.OpenElement(148, "p");
                    builder.AddAttribute(149, "class", "tw-font-semibold tw-text-headertext");
                    builder.AddContent(150, deployment.DeployedDate.ToString("g"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(151, "\r\n                                    ");
                    builder.OpenElement(152, "div");
                    builder.OpenElement(153, "p");
                    builder.AddAttribute(154, "class", "tw-text-bodytext");
                    builder.AddContent(155, L["AIStudio.Deployments.Predictions"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(156, "\r\n                                        ");
                    builder.OpenElement(157, "p");
                    builder.AddAttribute(158, "class", "tw-font-semibold tw-text-headertext");
                    // Builds two display names from the activity name, e.g. "Ship Order" gives
                    // P_ShipOrder_Likelihood and P_ShipOrder_Time. The fixed prefix and suffixes
                    // are markup, and only the sanitized name is added as text.
                    builder.AddMarkupContent(159, "\r\n                                            P_");
                    builder.AddContent(160, SanitizeForDisplay(deployment.ActivityName));
                    builder.AddMarkupContent(161, "_Likelihood<br>\r\n                                            P_");
                    builder.AddContent(162, SanitizeForDisplay(deployment.ActivityName));
                    builder.AddMarkupContent(163, "_Time\r\n                                        ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.AddMarkupContent(164, "\r\n                                ");
                    builder.OpenElement(165, "div");
                    builder.AddAttribute(166, "class", "tw-flex tw-space-x-2");
                    builder.OpenElement(167, "button");
                    // A plain HTML button whose click runs UndeployModelAsync directly, with no
                    // confirmation step and no busy flag.
                    builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UndeployModelAsync(deployment)));
                    builder.AddAttribute(169, "class", "tw-px-3 tw-py-1.5 tw-border tw-border-danger/50 tw-text-danger tw-rounded tw-text-xs tw-font-medium hover:tw-bg-danger/10");
                    builder.AddMarkupContent(170, "<i class=\"fas fa-trash tw-mr-1\"></i>");
                    builder.AddContent(171, L["Common.Remove"].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Sanitizes a name for display in attribute names
    /// </summary>
    private static string SanitizeForDisplay(string name)
    {
        // Keeps only characters for which char.IsLetterOrDigit is true, including non-ASCII
        // letters, and drops spaces, hyphens and punctuation. For example, "Ship-Order 2" gives
        // "ShipOrder2", and a name made only of symbols gives an empty string.
        var result = new StringBuilder();
        foreach (char c in name)
        {
            if (char.IsLetterOrDigit(c))
                result.Append(c);
        }
        return result.ToString();
    }
}
