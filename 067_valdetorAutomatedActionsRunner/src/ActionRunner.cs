/*
 * Runs one stored automated action from start to finish and records how it went. Execute finds the
 * action, rejects disabled actions and unset static URLs with a failed result rather than an
 * exception, then passes control to ExecuteInternal. ExecuteInternal marks the action as
 * processing, writes one log row per step result and stores "Success" or "Error" as the last run
 * result. RunAction does the work: it executes the notebooks the action targets, builds the
 * ordered step list, creates a short-lived internal API key for the action's creator, serializes
 * the execution parameters to JSON and runs the steps. Whatever the outcome, Execute finally calls
 * the cleanup for old execution logs and queues of that action.
 */
using System.Reflection;
using System.Text.Json;
using System.Diagnostics;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Actions.Package;
using valdetor.Engine.Blocks;
using valdetor.Email.ActionSteps;
using valdetor.Engine.Actions.Helpers;
using valdetor.Engine.Model;
using valdetor.Studio.TenantCache;
using valdetor.AutomatedActions.Runner.Helpers;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.SolutionIO;
using valdetor.SuperLogging;

namespace valdetor.AutomatedActions.Runner;

/// <summary>
/// The two URL fields are static, so every instance shares them, and they must be assigned before
/// any call to Execute. The only other state is the two services injected through the constructor.
/// </summary>
public class ActionRunner
{
    /// <summary>
    /// Used to look up the action, switch it to processing and record the result of its last run.
    /// </summary>
    private readonly ActionDomainService _actionDomainService;

    /// <summary>
    /// Gives access to every repository this class uses. Its connection string is also handed to
    /// the steps inside the serialized execution parameters.
    /// </summary>
    private readonly DatabaseRepository.Implementation.ValdetorDatabase _database;
    

    /// <summary>
    /// If this is null or whitespace, Execute returns a failed result without running anything.
    /// Otherwise it is copied into ExecutionParameters.BaseApiUrl.
    /// </summary>
    public static string BaseApiUrl;

    /// <summary>
    /// Checked and passed on in the same way as BaseApiUrl, but after it, so when both are unset
    /// only the API URL error is reported.
    /// </summary>
    public static string BaseUrl;
    

    public ActionRunner(ActionDomainService actionDomainService, ValdetorDbService dbService)
    {
        _actionDomainService = actionDomainService;
        // Failing here means no other method has to check _database for null.
        _database = dbService.Database ?? throw new ArgumentNullException(nameof(dbService.Database));

        new ActionStepSavePackage();
    }

    /// <summary>
    /// Returns a failed ActionExecuteResult for a missing action, a disabled action or a blank URL.
    /// Exceptions thrown from ExecuteInternal reach the caller. A caller can pass its own
    /// actionExecutionId so that log rows and the result carry that id.
    /// </summary>
    public async Task<ActionExecuteResult> Execute(Guid actionId, string username, string password, Guid? actionExecutionId = null)
    {
        try
        {
            // The time zone argument is the literal "UTC". A null result means no action has that
            // id.
            var action = _actionDomainService.Find(actionId, "UTC");

            if (action == null)
            {
                // Each early exit writes the message twice: to the global Log, and to the result's
                // own Logger, because Failed builds its step error from that Logger.
                Log.Error($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Couldn't find Action with id '{actionId}'");
                var actionNotExecuteResult = new ActionExecuteResult();
                actionNotExecuteResult.Logger.Error($"Couldn't find Action with id '{actionId}'");
                return Failed(actionNotExecuteResult);
            }

            if (action.Disabled)
            {
                Log.Error($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Cannot run a disabled action (id: '{actionId}')");
                var actionNotExecuteResult = new ActionExecuteResult();
                actionNotExecuteResult.Logger.Error($"Cannot run a disabled action (id: '{actionId}')");
                return Failed(actionNotExecuteResult);
            }
            
            // These configuration checks come after the lookup and the disabled check, so a
            // missing action is reported first.
            if (string.IsNullOrWhiteSpace(BaseApiUrl))
            {
                Log.Error($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Api URL can't be empty");
                var actionNotExecuteResult = new ActionExecuteResult();
                actionNotExecuteResult.Logger.Error($"Api URL can't be empty");
                return Failed(actionNotExecuteResult);
            }

            if (string.IsNullOrWhiteSpace(BaseUrl))
            {
                Log.Error($"{GetType().Name}::{MethodBase.GetCurrentMethod()}. Base URL can't be empty");
                var actionNotExecuteResult = new ActionExecuteResult();
                actionNotExecuteResult.Logger.Error($"Base URL can't be empty");
                return Failed(actionNotExecuteResult);
            }            

            // A caller-supplied id is kept unchanged. Only a null id is replaced by a fresh Guid.
            if (actionExecutionId == null)
                actionExecutionId = Guid.NewGuid();
            return await ExecuteInternal(action, username, password, actionExecutionId.Value);
        }
        finally
        {            
            // clean up old logs and queues
            await _database.ActionExecutionLogs.DeleteOlderThanLast100RowsAsync(actionId);
            // The finally block runs on every path, including the early failures and a thrown
            // exception, and it uses actionId even when no action was found. If either delete
            // throws, that exception replaces the returned result or the original exception.
            await _database.ActionExecutionQueues.DeleteOlderThanLast100RowsAsync(actionId);
        }
    }

    /// <summary>
    /// An action that could not be run fails with the error it logged, so callers see HasError and
    /// the message in GetCombinedErrorMessage.
    /// </summary>
    private static ActionExecuteResult Failed(ActionExecuteResult result)
    {
        // The error text is whatever the result's Logger holds at this point, so it contains the
        // message written just before the call. A constructor argument of null gives a step result
        // with no ActionStep.
        return result.AddStepResult(new ActionStepExecuteResult(null).AddError(result.Logger.GetCombinedErrorsAndException()));
    }

    /// <summary>
    /// Setting the status to processing happens outside the try, so if that call throws, no last
    /// run result is written. A run that finishes with step errors returns normally. Only an
    /// exception reaches the catch.
    /// </summary>
    private async Task<ActionExecuteResult> ExecuteInternal(GetActionDto action, string username, string password, Guid actionExecutionId)
    {
        var stopwatch = new Stopwatch();
        stopwatch.Start();

        // Must come before RunAction so the action shows as processing while its steps run.
        _actionDomainService.ChangeActionStatusToProcessing(action.ActionId);

        try
        {            
            var actionExecuteResult = await RunAction(action, actionExecutionId, username, password);

            // Step failures arrive as data in the result, not as exceptions. Here they are only
            // logged, and the status is still written below.
            if (actionExecuteResult.HasError)
            {
                var combinedErrorMessage = actionExecuteResult.GetCombinedErrorMessage();
                Log.Error($"Error running action: {action.ActionName} for project: {action.ProjectId}, Error: {combinedErrorMessage}");

                // Each failing step's message, including any exception, is logged on its own line.
                // Steps where that message is null are skipped.
                foreach (var step in actionExecuteResult.StepResultList.Where(p => p.HasError))
                {
                    if (step.ErrorMessageWithException != null)
                        Log.Error(step.ErrorMessageWithException);
                }
            }                

            stopwatch.Stop();
            // Step log rows are written before the last run result is updated.
            LogExecution(actionExecutionId, action, actionExecuteResult, stopwatch.Elapsed);

            // One failing step is enough to record "Error" for the whole run.
            _actionDomainService.UpdateActionWithLastRunResult(action.ActionId, DateTime.UtcNow, actionExecuteResult.HasError ? "Error" : "Success");

            return actionExecuteResult;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"An exception occurred when executing the action '{action.ActionId}' and execution id '{actionExecutionId}'");            
            _actionDomainService.UpdateActionWithLastRunResult(action.ActionId, DateTime.UtcNow, "Error");
            // A bare throw keeps the original stack trace. Execute's finally block still runs
            // afterwards.
            throw;
        }
    }

    /// <summary>
    /// Joins the messages of failing steps with "\n". Steps without an error, and failing steps
    /// whose message is null or empty, are left out. Example: results [error "A", success, error
    /// ""] give "A". An empty list gives "".
    /// </summary>
    public string GetCombinedErrorMessage(List<ActionStepExecuteResult> stepResultList)
    {
        var errorMessages = stepResultList
            .Where(stepResult => stepResult.HasError && !string.IsNullOrEmpty(stepResult.ErrorMessage))
            .Select(stepResult => stepResult.ErrorMessage)
            .ToArray();
        return string.Join("\n", errorMessages);
    }

    /// <summary>
    /// The order is: tenant lookup, action data (this executes the notebooks, which is the costly
    /// part), tenant info, step list, internal API key, step execution, key deletion. An exception
    /// before the second try leaves no key to delete.
    /// </summary>
    private async Task<ActionExecuteResult> RunAction(GetActionDto action, Guid actionExecutionId, string username, string password)
    {
        Log.Information($"Starting action: {action.ActionName}({action.GetType()})");

        var tblTenant = _database.Tenants.GetTenantFromProjectId(action.ProjectId);
        // The message of this exception names only "tblTenant", not the project id.
        ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));

        // The notebooks are executed here, before the tenant info is read, so a later failure does
        // not undo that work.
        var valdetorActionData = await PrepareValdetorActionData(action, actionExecutionId, username, password);
        var tenantInfo = GetTenantInfo(tblTenant.TenantId);
        if (tenantInfo == null)
        {
             throw new ArgumentNullException("Cannot run action without a valid tenant.");
        }

        var valdetorAction = new ValdetorAction();

        Log.Information($"Data is ready for: {action.ActionName}({action.GetType()}) - Tenant: {tenantInfo.Name}");
        // Steps are added in ActionStepNumber order whatever order the DTOs are stored in.
        // StepNumber is copied onto each step so that LogExecution can match results back to their
        // DTOs.
        foreach (var actionStepDto in action.ActionSteps.OrderBy(p => p.ActionStepNumber))
        {                
            var actionStep = GenerateActionStep(actionStepDto);
            actionStep.StepNumber = actionStepDto.ActionStepNumber;
            valdetorAction.ActionSteps.Add(actionStep);
            Log.Information($"Adding action step: {actionStep.Description}({actionStep.GetType()}) to action: {action.ActionName} for tenant: {tenantInfo.Name}");
        }

        TblApiKey? internalApiKey = null;
        try
        {
            // A key is created only when the action has a non-empty CreatedBy. It is tied to the
            // action's tenant and to that user.
            if (action.CreatedBy != null && action.CreatedBy != Guid.Empty)
            {
                // The key name contains both the action id and the execution id, so each run gets
                // its own key.
                internalApiKey = _database.ApiKeys.CreateInternalKey(
                    $"Internal: ActionRunner_{action.ActionId}_{actionExecutionId}",
                    tblTenant.TenantId,
                    action.CreatedBy.Value);
                Log.Information($"Created internal API key for action: {action.ActionName}, ApiKeyId: {internalApiKey.ApiKeyId}");
            }
            else
            {
                Log.Warning($"Action {action.ActionName} has no CreatedBy user - skipping API key creation");
            }
        }
        catch (Exception ex)
        {
            // Failing to create a key does not stop the run. RenderApiKey and RenderApiKeyId are
            // then serialized as null.
            Log.Warning($"Failed to create internal API key for action {action.ActionName} - rendering via API will not be available: {ex.Message}");
        }

        try
        {
            // The steps receive tenant details, the database connection string, both URLs and the
            // temporary key only as this JSON text.
            string executionParametersJson = JsonSerializer.Serialize(new ExecutionParameters
            {
                TenantInfo = tenantInfo,
                DbConnectionString = _database.GetConnectionString(),
                BaseApiUrl = BaseApiUrl,
                BaseUrl = BaseUrl,
                RenderApiKey = internalApiKey?.Key,
                RenderApiKeyId = internalApiKey?.ApiKeyId
            });

            // ValdetorAction.Execute receives the prepared data and the parameter JSON. Its result
            // carries the per-step outcomes that ExecuteInternal logs.
            ActionExecuteResult actionExecuteResult = await valdetorAction.Execute(valdetorActionData, executionParametersJson);
            Log.Information($"valdetorAction.Execute - HasError: {actionExecuteResult.HasError}");

            // Overwrites any execution id on the result so that it matches the id used in the log
            // rows and in the key name.
            actionExecuteResult.ExecutionId = actionExecutionId;
            return actionExecuteResult;
        }
        finally
        {
            // The key is deleted whether the steps succeeded or threw. A failed delete is logged
            // as a warning and swallowed, so it cannot hide the result or an earlier exception.
            if (internalApiKey != null)
            {
                try
                {
                    await _database.ApiKeys.DeleteKeyAsync(internalApiKey.ApiKeyId);
                    Log.Information($"Deleted internal API key: {internalApiKey.ApiKeyId}");
                }
                catch (Exception ex)
                {
                    Log.Warning($"Failed to delete internal API key: {internalApiKey.ApiKeyId}: {ex.Message}");
                }
            }
        }
    }

    /// <summary>
    /// Runs LoadUsedAssemblies before every step is created. Constructing an AlertEmailActionStep
    /// loads its assembly into the process before ActionStepFactory.Generate builds the step from
    /// its type and settings strings.
    /// </summary>
    private static ActionStepBase GenerateActionStep(ActionStepDto actionStepDto)
    {
        void LoadUsedAssemblies()
        {
            var alertEmailActionStep = new AlertEmailActionStep();
            Log.Debug($"{nameof(ActionRunner)}::{MethodBase.GetCurrentMethod()}. Assembly loaded: {alertEmailActionStep.GetType().Assembly.FullName}");
        }

        LoadUsedAssemblies();
        var actionStepBase = ActionStepFactory.Generate(actionStepDto.ActionStepType, actionStepDto.ActionStepSettings);
        return actionStepBase;
    }    

    /// <summary>
    /// Works in one of two modes. If any entity is a ProjectAllNotebooks entry, its EntityId is
    /// used as a project id and every notebook in that project is run. Otherwise only Analysis
    /// entities count, each EntityId being a notebook id. Entity types are compared as strings
    /// against the enum member names.
    /// </summary>
    private async Task<List<ValdetorNotebook>> GetAndExecuteDataEntities(ActionEntityDto[] actionEntities)
    {
        Log.Information($"GetAndExecuteDataEntities called with {actionEntities.Length} entities");
        foreach (var entity in actionEntities)
        {
            Log.Information($"  Entity: Type={entity.EntityType}, Id={entity.EntityId}");
        }

        // Only the first such entry is used, and every other entity is ignored. Example: [Analysis
        // X, ProjectAllNotebooks P] runs all notebooks of project P, and X is not looked up on its
        // own.
        var executeAll = actionEntities.FirstOrDefault(e => e.EntityType == $"{EActionEntityType.ProjectAllNotebooks}");
        if (executeAll != null)
        {
            var projectId = executeAll.EntityId;
            Log.Information($"Executing ALL notebooks in project mode (ProjectId: {projectId})");
            return await GetAndExecuteAllNotebooksInProject(projectId);
        }

        Log.Information($"Executing SPECIFIC notebooks mode (not 'Execute All')");
        // Entities of any other type are dropped. If none are Analysis entities, an empty list is
        // returned.
        var notebookIds = actionEntities
            .Where(e => e.EntityType == $"{EActionEntityType.Analysis}")
            .Select(p => p.EntityId)
            .ToArray();

        var notebooks = new List<ValdetorNotebook>();

        Log.Information($"Getting {notebookIds.Length} specific notebook entities");

        var investigationList = new Dictionary<Guid, ValdetorInvestigation>();

        foreach (var notebookId in notebookIds)
        {
            try
            {
                Log.Information($"Getting Data Entity: {notebookId}");

                // Step 1: Find the tenant
                var tblTenant = _database.Tenants.FindTenantByAnalysis(notebookId)
                    ?? throw new ArgumentException($"Couldn't find a tenant by analysis id '{notebookId}'");

                // Step 2: Load the notebook from database
                var notebookTbl = _database.Notebooks.Load(notebookId);
                // Each lookup below throws as soon as something is missing, and the catch at the
                // end rethrows it.
                ArgumentNullException.ThrowIfNull(notebookTbl, $"Couldn't find notebook: {notebookId}");

                // Step 3: Load the investigation from database
                var investigationTbl = _database.Investigations.Load(notebookTbl.InvestigationId);
                ArgumentNullException.ThrowIfNull(investigationTbl, $"Couldn't find investigation: {notebookTbl.InvestigationId}");

                var projectId = investigationTbl.ProjectId;
                var tblProject = _database.Projects.GetById(projectId);
                ArgumentNullException.ThrowIfNull(tblProject, $"Couldn't find project: {projectId}");

                var tblDataset = _database.Datasets.Get(investigationTbl.DatasetId);
                ArgumentNullException.ThrowIfNull(tblDataset, $"Couldn't find dataset: {investigationTbl.DatasetId}");

                // Passes the dataset, tenant and project to ValdetorCache.GetOrLoadLogAsync. The
                // log it returns is used to load the investigation.
                var superLog = await ValdetorCache.GetOrLoadLogAsync(tblDataset, tblTenant, tblProject);
                ArgumentNullException.ThrowIfNull(superLog, $"Couldn't load dataset: {tblDataset.DatasetName}, {investigationTbl.DatasetId}");

                // Step 1: Load the ValdetorInvestigation from database/cache
                // IMPORTANT: Must load the ENTIRE investigation (all runnable elements),
                // not just the specific notebook. This ensures:
                // - All inter-notebook dependencies are managed properly
                // - Other things that are done live (like adding a filter) are included
                // - Data sets, filters, and calculations are calculated in the correct order
                ValdetorInvestigation? investigation = null;
                if (investigationList.ContainsKey(notebookTbl.InvestigationId))
                {
                    investigation = investigationList[notebookTbl.InvestigationId];
                }
                else
                {
                    // Load the ENTIRE investigation using InvestigationIO (not LoadNotebook)
                    var investigationIO = new InvestigationIO(projectId, _database);
                    // Loads the full investigation for this project and log. The main notebook is
                    // executed before the requested notebook.
                    investigation = investigationIO.LoadInvestigation(projectId, investigationTbl, superLog);

                    // Execute the main/current notebook (the parent notebook that holds the definition)
                    if (investigation.MainNotebook != null)
                    {
                        investigation.MainNotebook.ExecuteAll();
                    }
                }

                // Fails for this notebook id with an ArgumentNullException if no investigation was
                // obtained.
                ArgumentNullException.ThrowIfNull(investigation, $"Couldn't load investigation: {notebookTbl.InvestigationId}");

                // Step 2: Locate the current notebook in the loaded investigation
                var loadedNotebook = investigation.NotebookList
                    .Where(p => p.NotebookId == notebookId)
                    .FirstOrDefault();
                
                // The requested id must be in the investigation's NotebookList. Otherwise this
                // notebook fails with an ArgumentNullException.
                ArgumentNullException.ThrowIfNull(loadedNotebook, $"Couldn't load notebook: {notebookId}");

                // Step 3: Execute the notebook
                loadedNotebook.ExecuteAll();

                // Step 4: Add notebook to the result (with results populated)
                notebooks.Add(loadedNotebook);
                // Notebooks are returned in the order of their ids among the Analysis entities.
                Log.Information($"Successfully executed and added notebook: {loadedNotebook.Name}, Investigation: {loadedNotebook.Investigation?.Name}");
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Error processing notebook {notebookId}: {ex.Message}");
                // Rethrowing means one failing notebook aborts the whole list and the action run.
                // This differs from GetAndExecuteAllNotebooksInProject, which collects errors and
                // continues.
                throw;
            }
        }

        return notebooks;
    }

    /// <summary>
    /// A missing project or tenant throws. After that, a failure in one investigation or one
    /// notebook is recorded in errors and skipped. The list returned holds only the notebooks whose
    /// ExecuteAll completed.
    /// </summary>
    private async Task<List<ValdetorNotebook>> GetAndExecuteAllNotebooksInProject(Guid projectId)
    {
        var executedNotebooks = new List<ValdetorNotebook>();
        var errors = new List<string>();

        Log.Information($"Executing ALL notebooks in project: {projectId}");

        // Step 1: Load project
        var project = _database.Projects.GetById(projectId);
        ArgumentNullException.ThrowIfNull(project, $"Couldn't find project: {projectId}");

        // Step 2: Get tenant from project
        var tenant = _database.Tenants.GetTenantFromProjectId(projectId);
        ArgumentNullException.ThrowIfNull(tenant, $"Couldn't find tenant for project: {projectId}");

        // Step 3: Load all investigations from database
        var investigations = _database.Investigations.GetAllInvestigations(projectId);
        // An empty array means no notebooks are run and an empty list is returned.
        Log.Information($"Found {investigations.Length} investigations");

        // Step 4: For each investigation, use InvestigationIO.LoadInvestigation() to properly load everything
        foreach (var investigationTbl in investigations)
        {
            try
            {
                Log.Information($"Processing investigation: {investigationTbl.InvestigationName} (ID: {investigationTbl.InvestigationId})");

                // Step 4a: Load the dataset
                Log.Information($"  Loading dataset: {investigationTbl.DatasetId}");
                var tblDataset = _database.Datasets.Get(investigationTbl.DatasetId);
                ArgumentNullException.ThrowIfNull(tblDataset, $"Couldn't find dataset: {investigationTbl.DatasetId}");

                // Step 4b: Load the log using cache
                Log.Information($"  Loading log for dataset: {tblDataset.DatasetName}");
                var superLog = await ValdetorCache.GetOrLoadLogAsync(tblDataset, tenant, project);
                ArgumentNullException.ThrowIfNull(superLog, $"Couldn't load dataset: {tblDataset.DatasetName}");

                // Step 4c: Load the investigation object via InvestigationIO
                Log.Information($"  Loading investigation object");

                // Debug: Check if TblNotebooks has any notebooks
                if (investigationTbl.TblNotebooks != null && investigationTbl.TblNotebooks.Any())
                {
                    // Only logging. The notebooks that are run come from the loaded investigation,
                    // not from this collection.
                    Log.Information($"  Investigation has {investigationTbl.TblNotebooks.Count()} notebooks:");
                    foreach (var nb in investigationTbl.TblNotebooks.OrderBy(n => n.NotebookOrder))
                    {
                        Log.Information($"    - Notebook: '{nb.Name}' (ID: {nb.NotebookId}, Order: {nb.NotebookOrder})");
                    }
                }
                else
                {
                    Log.Warning($"  Investigation has NO notebooks loaded in TblNotebooks collection!");
                }

                // A fresh InvestigationIO per investigation; the log comes from ValdetorCache, so
                // repeated datasets are not reloaded from source each time.
                var investigationIO = new InvestigationIO(projectId, _database);
                // The investigation is loaded from the database row and the log obtained through
                // ValdetorCache.
                var investigation = investigationIO.LoadInvestigation(projectId, investigationTbl, superLog);
                ArgumentNullException.ThrowIfNull(investigation, $"Couldn't load investigation: {investigationTbl.InvestigationId}");

                // Step 4e: Execute main notebook
                if (investigation.MainNotebook != null)
                {
                    try
                    {
                        Log.Information($"  Executing MAIN notebook: {investigation.MainNotebook.Name} (ID: {investigation.MainNotebook.NotebookId})");
                        // The main notebook is added only if ExecuteAll returns. If it throws, the
                        // error is recorded and the NotebookList notebooks still run.
                        investigation.MainNotebook.ExecuteAll();
                        executedNotebooks.Add(investigation.MainNotebook);
                        Log.Information($"  SUCCESS: Main notebook executed: {investigation.MainNotebook.Name}");
                    }
                    catch (Exception ex)
                    {
                        errors.Add($"Main notebook '{investigation.MainNotebook.Name}' failed: {ex.Message}");
                        Log.Error(ex, $"  ERROR: Main notebook failed: {investigation.MainNotebook.Name}");
                    }
                }

                // Step 4f: Execute additional notebooks from investigation.NotebookList
                Log.Information($"  Found {investigation.NotebookList.Count()} additional notebooks in investigation");
                // Each notebook is tried separately, so one failure does not stop the others in
                // the same investigation.
                foreach (var notebook in investigation.NotebookList)
                {
                    try
                    {
                        Log.Information($"  Executing notebook: {notebook.Name} (ID: {notebook.NotebookId})");
                        notebook.ExecuteAll();
                        executedNotebooks.Add(notebook);
                        Log.Information($"  SUCCESS: Notebook executed: {notebook.Name}");
                    }
                    catch (Exception ex)
                    {
                        errors.Add($"Notebook '{notebook.Name}' in '{investigationTbl.InvestigationName}' failed: {ex.Message}");
                        Log.Error(ex, $"  ERROR: Notebook failed: {notebook.Name}");
                    }
                }

                Log.Information($"Completed investigation: {investigationTbl.InvestigationName}");
            }
            catch (Exception ex)
            {
                // A missing dataset or log, or a failed load, skips every notebook of this
                // investigation. The other investigations still run.
                errors.Add($"Investigation '{investigationTbl.InvestigationName}' failed: {ex.Message}");
                Log.Error(ex, $"ERROR processing investigation: {investigationTbl.InvestigationName} - {ex.Message}");
            }
        }

        Log.Information($"Executed {executedNotebooks.Count} notebooks with {errors.Count} errors");

        // Errors are only logged. They are not returned, so the run goes on with the notebooks
        // that did succeed.
        if (errors.Any())
        {
            var errorSummary = string.Join("\n", errors);
            Log.Warning($"Some notebooks failed to execute:\n{errorSummary}");
        }

        return executedNotebooks;
    }

    /// <summary>
    /// Writes one log row for a step result. actionStepDto can be null when no DTO matched, and
    /// then the step fields are stored as null. The cast to int? cuts off the fraction, so 1234.9
    /// ms is stored as 1234, and a null ExecutionDuration gives a null DurationInMs. LogType is
    /// "Step Completed" for failed steps too.
    /// </summary>
    private void LogExecutionStep(
        Guid actionExecutionId,
        Guid actionId,
        ActionStepDto actionStepDto,
        ActionStepExecuteResult stepExecuteResult)
    {
        var logStepRepository = _database.ActionExecutionLogs;

        var log = new TblActionExecutionLog
        {
            ActionExecutionId = actionExecutionId,
            ActionId = actionId,
            ActionStepId = actionStepDto?.ActionStepId,
            ActionStepNumber = actionStepDto?.ActionStepNumber,
            ActionStepSettings = actionStepDto?.ActionStepSettings,
            ActionStepType = actionStepDto?.ActionStepType,
            LogType = "Step Completed",
            DurationInMs = (int?)stepExecuteResult.ExecutionDuration()?.TotalMilliseconds
        };

        if (stepExecuteResult.HasError)
        {
            log.Result = "Error";
            // The error notes contain the combined error message, a blank line, and then "Notes: "
            // followed by the step's notes.
            log.Notes = $"{stepExecuteResult.GetCombinedErrorMessage()}{Environment.NewLine}{Environment.NewLine}Notes: {stepExecuteResult.GetCombinedNotes()}";
        }
        else
        {
            log.Result = "Success";
            log.Notes = stepExecuteResult.GetCombinedNotes();
        }

        // Each row is added straight to the repository.
        logStepRepository.Add(log);
    }

    /// <summary>
    /// Writes one log row per step result, in the order the results are listed.
    /// </summary>
    private void LogExecution(Guid actionExecutionId, GetActionDto actionDto, ActionExecuteResult actionExecuteResult, TimeSpan duration)
    {
        foreach (var executionStepResult in actionExecuteResult.StepResultList)
        {
            // Results are matched to DTOs through the StepNumber set in RunAction. If step numbers
            // repeat, the first DTO with that number is used.
            var actionStepDto = actionDto.ActionSteps.FirstOrDefault(p =>
                p.ActionStepNumber == executionStepResult.ActionStep.StepNumber);
            LogExecutionStep(actionExecutionId, actionDto.ActionId, actionStepDto, executionStepResult);
        }
    }

    /// <summary>
    /// Looks up the tenant from the project again, loads the tenant and its users, executes the
    /// targeted notebooks, maps everything with ActionMapper, then stamps the action id, name,
    /// description and execution id onto the data.
    /// </summary>
    private async Task<ValdetorActionData> PrepareValdetorActionData(GetActionDto action, Guid actionExecutionId, string username, string password)
    {
        var tblTenant = _database.Tenants.GetTenantFromProjectId(action.ProjectId);
        ArgumentNullException.ThrowIfNull(tblTenant, nameof(tblTenant));

        // The tenant is looked up a second time by its id. A null result becomes an
        // ArgumentException.
        var tenant = _database.Tenants.GetTenantById(tblTenant.TenantId) ?? throw new ArgumentException($"Couldn't find a tenant by id '{tblTenant.TenantId}'");
        // The second argument is the literal false.
        var tenantUsers = _database.Users.GetAllUsersWithTenant(tenant.TenantId, false);

        // GetAndExecuteDataEntities is awaited before ActionMapper.Map runs, so notebook errors in
        // specific notebook mode stop preparation here.
        var valdetorActionData = ActionMapper.Map(await GetAndExecuteDataEntities(action.ActionEntities), tenantUsers);
        valdetorActionData.ActionId = action.ActionId;
        valdetorActionData.ActionDescription = action.Description;
        valdetorActionData.ActionName = action.ActionName;
        valdetorActionData.ExecutionId = actionExecutionId;
        return valdetorActionData;
    }


    /// <summary>
    /// Returns a TenantInfo or throws when the tenant is missing. Its fields are copied from the
    /// tenant row, plus the BaseCurrency setting.
    /// </summary>
    private TenantInfo GetTenantInfo(Guid tenantId)
    {
        var tenant = _database.Tenants.GetTenantById(tenantId);
        if (tenant == null)
        {
            throw new ArgumentNullException($"Unable to locate tenant with id: {tenantId}");
        }        

        // Reads the "BaseCurrency" setting through GetSettingWithInheritance and stores it
        // unchanged as BaseCurrencyCode.
        var baseCurrencyCode = _database.TenantSettings.GetSettingWithInheritance(tenant.TenantId, "BaseCurrency");

        return new TenantInfo
        {
            Id = tenant.TenantId,
            Name = tenant.Name,
            DisplayName = tenant.DisplayName,
            BaseCurrencyCode = baseCurrencyCode
        };
    }
}
