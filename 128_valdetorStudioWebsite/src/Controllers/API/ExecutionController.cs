using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository;
using valdetor.Engine.Blocks;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.Notebook;
using valdetor.Studio.Api.Dto.Execution;
using valdetor.Studio.Api.Helpers;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// REST API Controller for notebook execution and monitoring
    /// Provides endpoints for executing notebooks and tracking execution status
    /// </summary>
    [Route("api/{tenantId}/{projectId}/[controller]")]
    [RequestSizeLimit(1073741824)] // 1GB max upload size
    public class ExecutionController : PublicApiControllerBase
    {
        private ValdetorDbService _dbService;

        /// <summary>
        /// Constructor with dependency injection
        /// </summary>
        /// <param name="dbService">Database service for ValdeTor operations</param>
        public ExecutionController(ValdetorDbService dbService)
        {
            System.ArgumentNullException.ThrowIfNull(dbService);
            _dbService = dbService;
            // Elevated permissions are set on the injected service once per controller instance.
            // Per-caller access is checked separately at the start of each action through
            // AuthenticationHelper.
            _dbService.InitFullPermissions();
        }

        /// <summary>
        /// No authorization and no tenant check, so this answers even without credentials and shows
        /// only that the API is reachable.
        /// </summary>
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            return Ok("Ping Successful");
        }

        [HttpGet("ping")]
        public ActionResult<string> Ping([FromRoute] Guid tenantId, [FromRoute] Guid projectId)
        {
            // The authorization check runs before any project lookup, so a caller without access
            // gets 401 whether or not the project exists.
            var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorization.IsAuthorized)
            {
                return Unauthorized(authorization.ErrorMessage);
            }
            return Ok($"Ping Successful (tenant id: {tenantId})");
        }

        /// <summary>
        /// Execute a specific notebook within a project (queue-based execution)
        /// This submits the notebook to the execution queue and waits until it has executed or timed out
        /// </summary>
        /// <param name="tenantId">The tenant ID</param>
        /// <param name="projectId">The project ID</param>
        /// <param name="notebookId">The notebook ID to execute</param>
        /// <returns>Execution ID for queued notebook execution</returns>
        [HttpPost("notebook/{notebookId}")]
        public async Task<ActionResult<ExecuteNotebookResponse>> ExecuteNotebook([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromRoute] Guid notebookId)
        {
            // This must stay ahead of the cache load so unauthorized callers never trigger project
            // loading or queuing.
            var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorization.IsAuthorized)
            {
                return Unauthorized(authorization.ErrorMessage);
            }

            try
            {
                // Load the project from cache
                var project = await TenantCache.ValdetorCache.LoadProjectForApi(projectId, User);

                if (project == null)
                {
                    return NotFound("Project not found. Please verify the project ID is correct.");
                }

                // Find the notebook in the project by searching through investigations
                ValdetorNotebook notebook = null;
                // Search order is each investigation's main notebook first, then its NotebookList.
                // The first match across investigations wins.
                foreach (var investigation in project.Investigations)
                {
                    if (investigation.MainNotebook?.NotebookId == notebookId)
                    {
                        notebook = investigation.MainNotebook;
                        break;
                    }

                    // Check other notebooks in the investigation
                    notebook = investigation.NotebookList.FirstOrDefault(n => n.NotebookId == notebookId);
                    if (notebook != null)
                    {
                        break;
                    }
                }

                if (notebook == null)
                {
                    return NotFound(new { message = "Notebook not found in project", notebookId = notebookId });
                }

                // Generate a unique execution ID for tracking
                var executionId = Guid.NewGuid();

                // A null Blocks sequence is logged as 0 blocks rather than throwing.
                Log.Information($"API: Queuing execution of notebook {notebookId} ({notebook.Name}). Block count: {notebook.Blocks?.Count() ?? 0}. ExecutionId: {executionId}");

                try
                {
                    // Queue notebook for execution
                    ExecutionQueue.Instance.AddToQueue(notebook);

                    Log.Information($"API: Notebook {notebookId} queued for execution");

                    // Poll IsExecuted with a timeout so the HTTP request doesn't return
                    // before the execution has finished.
                    var timeout = TimeSpan.FromMinutes(5);
                    var sw = Stopwatch.StartNew();
                    // Poll every 500 ms until another party marks this notebook instance executed,
                    // or five minutes pass. That is at most about 600 checks, and the HTTP request
                    // stays open the whole time.
                    while (!notebook.IsExecuted && sw.Elapsed < timeout)
                    {
                        await Task.Delay(500);
                    }

                    // IsExecuted is read again after the loop, so a notebook that finishes between
                    // the last check and the timeout still reports Completed.
                    var finalStatus = notebook.IsExecuted ? "Completed" : "Timeout";
                    var finalMessage = notebook.IsExecuted
                        ? $"Notebook '{notebook.Name}' executed successfully."
                        : $"Notebook '{notebook.Name}' execution timed out after {timeout.TotalSeconds}s.";

                    Log.Information($"API: Notebook {notebookId} execution {finalStatus} after {sw.ElapsedMilliseconds}ms");

                    // QueuePosition is 0 and DateQueued is the response time, because the wait has
                    // already ended when this is built.
                    var response = new ExecuteNotebookResponse
                    {
                        ExecutionId = executionId,
                        NotebookId = notebookId,
                        NotebookName = notebook.Name,
                        Status = finalStatus,
                        QueuePosition = 0,
                        DateQueued = DateTime.UtcNow,
                        Message = finalMessage
                    };

                    return Ok(response);
                }
                catch (Exception ex)
                {
                    // This inner catch covers queuing and waiting, and its response carries the
                    // exception message. Failures while loading or searching fall to the outer
                    // catch, which returns only a generic message.
                    Log.Error(ex, $"API: Error executing notebook {notebookId}: {ex.Message}");
                    return StatusCode(500, new { message = "Notebook execution failed", error = ex.Message });
                }
            }
            catch (Exception ex)
            {
                // GetCurrentMethod inside an async method may name the state machine's method
                // rather than ExecuteNotebook. The null-conditional keeps the log call from
                // throwing.
                Log.Error(ex, $"An exception occurred in '{System.Reflection.MethodBase.GetCurrentMethod()?.Name}'");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get the status of a queued or executing notebook
        /// Execution tracking is not supported, so this endpoint always answers with status 501
        /// </summary>
        /// <param name="tenantId">The tenant ID</param>
        /// <param name="projectId">The project ID</param>
        /// <param name="executionId">The execution ID returned from ExecuteNotebook</param>
        /// <returns>Current execution status</returns>
        [HttpGet("status/{executionId}")]
        public async Task<ActionResult<ExecutionStatusReturn>> GetExecutionStatus([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromRoute] Guid executionId)
        {
            // Authorized callers always get 501 here, whatever executionId they send. The
            // ExecutionId returned by ExecuteNotebook cannot be looked up.
            var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorization.IsAuthorized)
            {
                return Unauthorized(authorization.ErrorMessage);
            }

            // Note: The current database schema doesn't have an Execution table
            // Notebooks are executed synchronously, so we can't track execution by ID
            return StatusCode(501, new
            {
                message = "Execution tracking not implemented",
                executionId = executionId,
                detail = "The current database schema does not support execution tracking. Notebooks are executed synchronously."
            });
        }

        /// <summary>
        /// Get notebook results including blocks and outputs
        /// </summary>
        /// <param name="tenantId">The tenant ID</param>
        /// <param name="projectId">The project ID</param>
        /// <param name="notebookId">The notebook ID</param>
        /// <returns>Notebook results with all blocks and their outputs</returns>
        [HttpGet("notebook/{notebookId}/results")]
        [ProducesResponseType(typeof(Website.Controllers.API.DTOs.NotebookResultsResponse), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<Website.Controllers.API.DTOs.NotebookResultsResponse>> GetNotebookResults(
            [FromRoute] string tenantId,
            [FromRoute] string projectId,
            [FromRoute] string notebookId)
        {
            var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, Guid.Parse(tenantId), Guid.Parse(projectId));
            if (!authorization.IsAuthorized)
            {
                return Unauthorized(authorization.ErrorMessage);
            }

            try
            {
                // Convert string parameters to GUIDs
                if (!Guid.TryParse(notebookId, out Guid notebookGuid))
                {
                    return BadRequest("Invalid notebook ID format");
                }

                if (!Guid.TryParse(projectId, out Guid projectGuid))
                {
                    return BadRequest("Invalid project ID format");
                }

                // Get project from cache
                var project = TenantCache.ValdetorCache.GetProjectIfLoaded(projectGuid);

                // Try the already-loaded project first, and only load it when the cache has
                // nothing for this id.
                if (project == null)
                {
                    // Try to load project
                    project = await TenantCache.ValdetorCache.LoadProjectForApi(projectGuid, User, false);
                }

                if (project == null)
                {
                    return NotFound("Project not found. Please verify the project ID is correct.");
                }

                // Find the notebook in the project
                ValdetorNotebook notebook = null;
                foreach (var investigation in project.Investigations)
                {
                    if (investigation.MainNotebook?.NotebookId == notebookGuid)
                    {
                        notebook = investigation.MainNotebook;
                        break;
                    }

                    // Check other notebooks in the investigation
                    notebook = investigation.NotebookList.FirstOrDefault(n => n.NotebookId == notebookGuid);
                    if (notebook != null)
                    {
                        break;
                    }
                }

                if (notebook == null)
                {
                    return NotFound(new { message = "Notebook not found in project", notebookId = notebookId });
                }

                // Build results response
                bool isExecuted = ((dynamic)notebook).IsExecuted;
                // IsExecuted is whatever the cached notebook holds now, so results may come from a
                // run that is still in progress elsewhere.
                var resultsResponse = new Website.Controllers.API.DTOs.NotebookResultsResponse
                {
                    NotebookId = notebook.NotebookId,
                    NotebookName = notebook.Name,
                    IsExecuted = isExecuted,
                    ExecutionDate = isExecuted ? DateTime.UtcNow : (DateTime?)null,
                    Blocks = new System.Collections.Generic.List<Website.Controllers.API.DTOs.BlockOutputDto>()
                };

                // Extract block outputs
                var blockNumber = 1;
                foreach (var block in notebook.Blocks)
                {
                    var blockOutput = Website.Controllers.API.Helpers.BlockOutputExtractor.ExtractBlockOutput(block, blockNumber);
                    resultsResponse.Blocks.Add(blockOutput);
                    blockNumber++;
                }

                // The count logged is the number of DTOs built, which equals the number of blocks
                // enumerated.
                Log.Information($"API: Retrieved results for notebook {notebookId} with {resultsResponse.Blocks.Count} blocks");

                return Ok(resultsResponse);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"API: Error retrieving notebook results for {notebookId}");
                return StatusCode(500, new { message = "Internal server error", error = ex.Message });
            }
        }
    }
}
