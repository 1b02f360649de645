/*
 * Builds an AI project from a finished wizard state in a fixed order: choose a free project name,
 * create the project, upload the CSV file already saved on disk as a dataset, optionally save the
 * analysis goals as the dataset description, then register and queue an Insights Report automated
 * action. Progress goes to an optional callback as a message and a percentage (10, 30, 50, 70,
 * 100). Validation failures return before anything is created. A failed upload, or any exception
 * after the project exists, leads to deleting the project. Failures while saving goals or creating
 * the action are only logged, so the result still reports success with project and dataset in
 * place.
 */
using Microsoft.Extensions.Logging;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.Studio.Shared.Components.AIProjectWizard.Models;
using valdetor.Studio.Types;
using System.Text.Json;

namespace valdetor.Studio.Shared.Services;

/// <summary>
/// Service for creating AI Projects with dataset upload and insights report configuration.
/// </summary>
public class AIProjectCreationService
{
    private readonly ILogger<AIProjectCreationService> _logger;
    private readonly ProjectService _projectService;
    private readonly DatasetUploadService _datasetUploadService;
    /// <summary>
    /// Direct repository access, used here to edit the dataset, reload and queue the new action,
    /// and look up project and tenant during cleanup.
    /// </summary>
    private readonly ValdetorDbService _dbService;
    private readonly ActionDomainService _actionService;

    /// <summary>
    /// Initializes a new instance of the AIProjectCreationService
    /// </summary>
    public AIProjectCreationService(
        ILogger<AIProjectCreationService> logger,
        ProjectService projectService,
        DatasetUploadService datasetUploadService,
        ValdetorDbService dbService,
        ActionDomainService actionService)
    {
        _logger = logger;
        _projectService = projectService;
        _datasetUploadService = datasetUploadService;
        _dbService = dbService;
        _actionService = actionService;
    }

    /// <summary>
    /// Creates a new AI Project with dataset and automated insights report.
    /// </summary>
    /// <param name="tenantId">The tenant ID</param>
    /// <param name="state">The wizard state containing all configuration</param>
    /// <param name="userId">The user ID creating the project</param>
    /// <param name="progressCallback">Optional callback for progress updates</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Result containing the created project ID or error message</returns>
    public async Task<AIProjectCreationResult> CreateAsync(
        Guid tenantId,
        AIProjectWizardState state,
        Guid userId,
        Action<string, int>? progressCallback = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Starting AI Project creation for tenant {TenantId}, project name: {ProjectName}",
            tenantId, state.ProjectName);

        // These stay null until each step succeeds, so the catch block knows which created records
        // need removing.
        Guid? createdProjectId = null;
        Guid? createdDatasetId = null;

        try
        {
            // Validate state
            if (!state.CanProceedFromStep2)
            {
                return AIProjectCreationResult.Fail("Invalid wizard state. Please ensure all required fields are filled.");
            }

            // The CSV must already sit at a saved path from earlier in the wizard; a missing or
            // deleted file fails here, before any record exists, so no cleanup is needed.
            if (string.IsNullOrEmpty(state.CsvFilePath) || !File.Exists(state.CsvFilePath))
            {
                return AIProjectCreationResult.Fail("CSV file not found. Please upload the file again.");
            }

            // Step 1: Get unique project name and create project
            progressCallback?.Invoke("Creating project...", 10);

            // The name is resolved before creation, so if "Sales" is taken the project becomes
            // "Sales (2)"; the success result carries this adjusted name, not the one typed in the
            // wizard.
            var uniqueProjectName = GetUniqueProjectName(tenantId, state.ProjectName);
            _logger.LogInformation("Creating project: {ProjectName}", uniqueProjectName);

            var projectResult = _projectService.CreateProjectWithResult(tenantId, uniqueProjectName, state.ProjectDescription, userId);

            // A success flag without a project object also counts as failure, because every later
            // step needs the ProjectId.
            if (!projectResult.Success || projectResult.Project == null)
            {
                return AIProjectCreationResult.Fail(projectResult.ErrorMessage ?? "Failed to create project");
            }

            createdProjectId = projectResult.Project.ProjectId;
            _logger.LogInformation("Project created: {ProjectId}", createdProjectId);

            // Step 2: Upload the dataset
            progressCallback?.Invoke("Uploading dataset...", 30);

            _logger.LogInformation("Uploading dataset from {FilePath}", state.CsvFilePath);

            // The dataset name is the original file name without its extension, e.g. "orders.csv"
            // gives "orders"; with no original name it is "Dataset".
            var datasetName = Path.GetFileNameWithoutExtension(state.OriginalFileName ?? "Dataset");

            // Read the file
            var fileBytes = await File.ReadAllBytesAsync(state.CsvFilePath, cancellationToken);

            // The whole file is held in memory and wrapped in a stream for the upload service; the
            // stream is disposed when the method returns.
            using var memoryStream = new MemoryStream(fileBytes);

            // Create file description
            var fileName = state.OriginalFileName ?? "upload.csv";
            // With no original name the fallback "upload.csv" gives the extension ".csv"; the size
            // passed on is the number of bytes read.
            var extension = Path.GetExtension(fileName);
            var fileDescription = new FileDescritption(fileName, extension, fileBytes.Length);

            // Upload the dataset
            var datasetResult = await _datasetUploadService.CreateFromCsv(
                tenantId,
                createdProjectId.Value,
                datasetName,
                state.CaseIdColumn,
                state.ActivityColumn,
                state.TimestampColumn,
                state.ResourceColumn,
                null, // Cost column
                memoryStream,
                fileDescription,
                "en-US",
                cancellationToken);

            // Upload failure throws nothing, so the project is deleted here rather than in the
            // catch block; the message prefers the service's collected errors over the generic
            // text.
            if (!datasetResult.Success)
            {
                // Cleanup the project if dataset upload fails
                await CleanupProjectAsync(createdProjectId.Value);
                return AIProjectCreationResult.Fail(
                    datasetResult.Errors.Any() ? datasetResult.GetFullErrorMessage() : "Failed to upload dataset");
            }

            createdDatasetId = datasetResult.DatasetId;
            _logger.LogInformation(
                "Dataset created: {DatasetId}, Cases: {CaseCount}, Events: {EventCount}",
                createdDatasetId, datasetResult.CaseCount, datasetResult.EventCount);

            // Step 3: Save AI Goals to dataset description
            if (!string.IsNullOrWhiteSpace(state.AIGoals))
            {
                progressCallback?.Invoke("Saving analysis goals...", 50);

                try
                {
                    // The goals overwrite the new dataset's description; if the lookup returns
                    // null the step is skipped without a warning.
                    var dataset = _dbService.Database.Datasets.Get(createdDatasetId.Value);
                    if (dataset != null)
                    {
                        dataset.DatasetDescription = state.AIGoals;
                        await _dbService.Database.Datasets.UpdateAsync(dataset);
                        _logger.LogInformation("AI goals saved to dataset description");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to save AI goals to dataset description");
                    // Don't fail the whole creation for this
                }
            }

            // Step 4: Create Insights Report action
            progressCallback?.Invoke("Creating Insights Report action...", 70);

            Guid? createdActionId = null;
            try
            {
                // Any exception here is swallowed below, so the project can finish as successful
                // without its report action.
                createdActionId = CreateInsightsReportAction(
                    createdProjectId.Value,
                    createdDatasetId.Value,
                    userId,
                    state.EnableEmailNotification,
                    state.EmailFrequency,
                    state.SelectedReportType);

                _logger.LogInformation("Insights Report action created: {ActionId}", createdActionId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to create Insights Report action");
                // Don't fail the whole creation - project and dataset are created
            }

            // Step 5: Complete
            progressCallback?.Invoke("Project created successfully!", 100);

            var result = AIProjectCreationResult.Ok(createdProjectId.Value, uniqueProjectName);
            result.DatasetId = createdDatasetId;
            result.DatasetName = datasetName;
            // Case and event counts fall back to 0 when the upload result leaves them unset.
            result.CaseCount = datasetResult.CaseCount ?? 0;
            result.EventCount = datasetResult.EventCount ?? 0;

            _logger.LogInformation(
                "AI Project creation completed successfully: ProjectId={ProjectId}",
                createdProjectId);

            return result;
        }
        catch (Exception ex)
        {
            // Reached by any thrown exception, including cancellation during the file read;
            // whatever was created so far is cleaned up before a failed result is returned.
            _logger.LogError(ex, "Error creating AI Project");

            // Attempt cleanup on failure
            if (createdDatasetId.HasValue)
            {
                // CleanupDatasetAsync only writes a log entry, so the removal attempt that matters
                // is the project deletion below.
                await CleanupDatasetAsync(createdDatasetId.Value);
            }
            if (createdProjectId.HasValue)
            {
                await CleanupProjectAsync(createdProjectId.Value);
            }

            return AIProjectCreationResult.Fail($"Error creating project: {ex.Message}");
        }
    }

    /// <summary>
    /// Cleanup created project on failure
    /// </summary>
    private async Task CleanupProjectAsync(Guid projectId)
    {
        // DeleteProject needs the tenant object, so the project is loaded first to find its
        // tenant; if either lookup returns null nothing is deleted. Errors are logged and never
        // rethrown, so cleanup cannot replace the caller's failure result with a new exception.
        try
        {
            _logger.LogInformation("Cleaning up project {ProjectId}", projectId);

            var project = _dbService.Database.Projects.GetById(projectId);
            if (project != null)
            {
                var tenant = _dbService.Database.Tenants.GetTenantById(project.TenantId);
                if (tenant != null)
                {
                    await _projectService.DeleteProject(tenant, projectId);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to cleanup project {ProjectId}", projectId);
        }
    }

    /// <summary>
    /// Cleanup created dataset on failure
    /// </summary>
    private async Task CleanupDatasetAsync(Guid datasetId)
    {
        try
        {
            _logger.LogInformation("Cleaning up dataset {DatasetId}", datasetId);
            // Dataset will be cleaned up when project is deleted
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to cleanup dataset {DatasetId}", datasetId);
        }
    }

    /// <summary>
    /// Gets a unique project name by appending a number if the base name already exists.
    /// Tries: "Name", "Name (2)", "Name (3)", etc.
    /// </summary>
    private string GetUniqueProjectName(Guid tenantId, string baseName)
    {
        // First check if base name is available
        if (!_projectService.ProjectNameExists(tenantId, baseName))
        {
            return baseName;
        }

        // Try appending numbers
        for (int i = 2; i <= 100; i++)
        {
            // Candidates run from "Name (2)" to "Name (100)", each checked with its own existence
            // query, so a crowded name can cost up to 100 lookups.
            var candidateName = $"{baseName} ({i})";
            if (!_projectService.ProjectNameExists(tenantId, candidateName))
            {
                _logger.LogInformation(
                    "Project name '{BaseName}' already exists, using '{UniqueName}'",
                    baseName, candidateName);
                return candidateName;
            }
        }

        // Fallback: append timestamp if we can't find a unique name after 100 attempts
        var fallbackName = $"{baseName} ({DateTime.Now:yyyyMMdd-HHmmss})";
        // Reached only when all 99 numbered names are taken; the local-time suffix in
        // yyyyMMdd-HHmmss form is not checked for existence.
        _logger.LogWarning(
            "Could not find unique project name after 100 attempts, using timestamp: {Name}",
            fallbackName);
        return fallbackName;
    }

    /// <summary>
    /// Creates the Insights Report automated action
    /// </summary>
    private Guid CreateInsightsReportAction(
        Guid projectId,
        Guid datasetId,
        Guid userId,
        bool enableEmail,
        ReportFrequency emailFrequency,
        AIReportType reportType)
    {
        // Create the action settings
        var actionSettings = new
        {
            DatasetId = datasetId,
            IncludeInsight = false,
            UserId = userId,
            SendNotification = enableEmail,
            NotificationUsers = enableEmail ? new List<Guid> { userId } : null,
            InsightSource = (string?)null,
            EnableAI = reportType == AIReportType.ProcessAnalystReport,
            EnableGrc = reportType == AIReportType.GrcReport
        };

        // Serialized with default options, so property names stay PascalCase in the JSON; EnableAI
        // and EnableGrc are both false for any report type other than those two, and notification
        // users are listed only when email is on.
        var settingsJson = JsonSerializer.Serialize(actionSettings);

        // Create action with single Insights Report step
        var actionDto = new AddActionDto
        {
            ProjectId = projectId,
            ActionName = "Insights Report",
            Description = "Generates a comprehensive process analysis report with insights about your data.",
            Disabled = false,
            MaxRunTime = 3600, // 1 hour max
            ActionSteps = new[]
            {
                new ActionStepDto
                {
                    // The only step, numbered 1; its type is given by name as a string and its
                    // settings are the JSON built above.
                    ActionStepNumber = 1,
                    ActionStepType = "ActionStepInsightsReport",
                    Description = "Generate Process Insights Report",
                    ActionStepSettings = settingsJson
                }
            },
            ActionTriggers = CreateActionTriggers(enableEmail, emailFrequency)
        };

        // Add returns the new id; the action is reloaded and placed on the execution queue so a
        // first report run is queued at once, whatever the triggers. If the reload returns null
        // the action exists but is not queued, and the id is still returned.
        var actionId = _actionService.Add(actionDto);

        // Queue the action for immediate execution after project creation
        var action = _dbService.Database.Actions.Find(actionId, true);
        if (action != null)
        {
            _dbService.Database.ActionExecutionQueues.AddToExecutionQueue(action);
            _logger.LogInformation("Insights Report action queued for execution: {ActionId}", actionId);
        }

        return actionId;
    }

    /// <summary>
    /// Creates action triggers based on the report frequency
    /// </summary>
    private ActionTriggerDto[]? CreateActionTriggers(bool enableEmail, ReportFrequency frequency)
    {
        // Scheduled triggers exist only with email on and a repeating frequency; otherwise the
        // action gets no triggers and runs only from the queue entry made at creation.
        if (!enableEmail || frequency == ReportFrequency.Once)
        {
            return null;
        }

        // Weekly builds a daily-scheduler trigger whose settings name Monday at 06:00; Monthly
        // builds a monthly-scheduler trigger for day 1 at 06:00. Both start at the next UTC
        // midnight, and any other frequency value yields null.
        return frequency switch
        {
            ReportFrequency.Weekly => new[]
            {
                new ActionTriggerDto
                {
                    // The trigger id is generated here, before the action service receives the
                    // DTO.
                    ActionTriggerId = Guid.NewGuid(),
                    ActionTriggerType = ActionTriggerType.DailyScheduler,
                    Frequency = nameof(valdetor.Engine.Scheduler.Models.FrequencyType.Daily),
                    StartDate = DateTime.UtcNow.Date.AddDays(1), // Tomorrow
                    Settings = JsonSerializer.Serialize(new 
                    {
                        ExecutionTime = "06:00:00", // 6 AM
                        DaysOfWeek = new[] { DayOfWeek.Monday } // Every Monday
                    })
                }
            },
            ReportFrequency.Monthly => new[]
            {
                new ActionTriggerDto
                {
                    ActionTriggerId = Guid.NewGuid(),
                    ActionTriggerType = ActionTriggerType.MonthlyScheduler,
                    Frequency = nameof(valdetor.Engine.Scheduler.Models.FrequencyType.Monthly),
                    StartDate = DateTime.UtcNow.Date.AddDays(1), // Tomorrow
                    Settings = JsonSerializer.Serialize(new 
                    {
                        ExecutionTime = "06:00:00", // 6 AM
                        DaysOfMonth = new[] { 1 }, // First day of the month
                        RunOnLastMonthDay = false
                    })
                }
            },
            _ => null
        };
    }
}
