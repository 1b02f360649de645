/*
 * Exposes the investigations of one tenant project over HTTP: a paged list, a single fetch,
 * create, update and delete, the notebooks of an investigation, and its ~~MAIN~~ filters notebook.
 * Every action except the anonymous ping first asks AuthenticationHelper whether the caller may
 * access the tenant and project pair, and returns 401 with the helper's message if not. Reads use
 * the in-memory project from ValdetorCache when it is available and otherwise read from the
 * database service, so the same endpoint can return more or fewer filled fields depending on cache
 * state. Writes go through InvestigationService, and its failures become 404 or 400 depending on
 * the error text. Any exception inside an action's try block is logged and returned as a plain
 * 500.
 */
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.Common;
using valdetor.Studio.Api.Dto.Investigation;
using valdetor.Studio.Api.Dto.Notebook;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.TenantCache;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Controllers.API;

/// <summary>
/// API Controller for valdetor Studio Investigations
/// Provides investigation management operations including CRUD operations
/// </summary>
[Route("api/{tenantId}/{projectId}/[controller]")]
[RequestSizeLimit(1024 * 1024 * 1024)]
public class InvestigationController : PublicApiControllerBase
{
    /// <summary>
    /// Used for every authorization check and every direct repository read in this controller; put
    /// into full-permission mode in the constructor.
    /// </summary>
    private readonly ValdetorDbService _dbService;
    /// <summary>
    /// Performs creates, updates and deletes, and supplies the notebook count after an update; also
    /// put into full-permission mode in the constructor.
    /// </summary>
    private readonly InvestigationService _investigationService;

    /// <summary>
    /// Constructor with dependency injection
    /// </summary>
    /// <param name="dbService">Database service</param>
    /// <param name="investigationService">Investigation business service</param>
    public InvestigationController(ValdetorDbService dbService, InvestigationService investigationService)
    {
        // A null dependency throws here, before any field is assigned or any permission call is
        // made.
        ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
        ArgumentNullException.ThrowIfNull(investigationService, nameof(investigationService));

        _dbService = dbService;
        _investigationService = investigationService;
        // Both services are switched to full permissions before any action runs; the per-tenant,
        // per-project gate is the AuthenticationHelper call at the top of each action.
        _dbService.InitFullPermissions(null);
        _investigationService.InitializeFullPermissions();
    }

    /// <summary>
    /// Unauthorized ping for testing
    /// </summary>
    /// <returns>Ping response</returns>
    [HttpGet("unauthorized-ping")]
    [AllowAnonymous]
    public ActionResult<string> UnauthorizedPing()
    {
        // Needs no token and touches neither service, so it only shows that routing and the host
        // respond; the tenant and project segments of the route prefix must still be present in
        // the URL, but they are not bound or used.
        return Ok("Ping Successful");
    }

    /// <summary>
    /// Authenticated ping endpoint for testing
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <returns>Ping response</returns>
    [HttpGet("ping")]
    public ActionResult<string> Ping([FromRoute] Guid tenantId, [FromRoute] Guid projectId)
    {
        // This is the same gate every other action uses. The helper checks the signed-in User
        // against the tenant and project, and a failing result carries the message sent back with
        // the 401.
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        // Echoing the tenant id lets a caller confirm which tenant the authorization check passed
        // for.
        return Ok($"Ping Successful (tenant id: {tenantId})");
    }

    /// <summary>
    /// Get all investigations for the specified project
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="page">Page number (1-based, default: 1)</param>
    /// <param name="pageSize">Items per page (default: 50)</param>
    /// <returns>Paginated list of investigations</returns>
    [HttpGet]
    public async Task<ActionResult<InvestigationListReturn>> GetAllInvestigations(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 50)
    {
        // Authorization runs outside the try block, so an exception thrown by the helper is not
        // turned into the 500 response below.
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // Check if project is loaded in cache
            var project = ValdetorCache.GetProjectIfLoaded(projectId);

            List<InvestigationReturn> allInvestigations;

            if (project != null)
            {
                // Serve from cache - much faster
                var cachedInvestigations = project.Investigations.ToList();
                // Cached investigations carry only part of the stored row: the audit dates come
                // back as DateTime.MinValue, and CreatedBy, ModifiedBy and the folder id as null.
                // Clients therefore cannot rely on those fields from this endpoint while the
                // project is cached.
                allInvestigations = cachedInvestigations.Select(investigation => new InvestigationReturn
                {
                    InvestigationId = investigation.InvestigationId,
                    ProjectId = projectId,
                    InvestigationName = ((dynamic)investigation).Name ?? "",
                    InvestigationDescription = ((dynamic)investigation).Description ?? "",
                    DatasetId = investigation.DatasetId,
                    DateCreated = DateTime.MinValue, // Not available in cache
                    DateModified = DateTime.MinValue, // Not available in cache
                    CreatedBy = null, // Not available in cache
                    ModifiedBy = null, // Not available in cache
                    InvestigationOrder = investigation.InvestigationOrder,
                    IsUsedForOperationCenter = investigation.IsUsedForOperationCenter,
                    InvestigationFolderId = null, // Not available in cache
                    NotebookCount = investigation.NotebookList?.Count(n => n.Name != "~~MAIN~~") ?? 0
                }).ToList();

                Log.Information($"API: Retrieved {allInvestigations.Count} investigations from CACHE for project {projectId}");
            }
            else
            {
                // Fallback to database - project not loaded in cache
                var investigations = await _dbService.Database.Investigations.GetInvestigationsForProjectAsync(projectId, true);
                // Each row's NotebookCount makes its own notebook query for every investigation in
                // the project before paging. A page of 50 out of 400 investigations still performs
                // 400 notebook lookups.
                allInvestigations = investigations.Select(inv => new InvestigationReturn
                {
                    InvestigationId = inv.InvestigationId,
                    ProjectId = projectId,
                    InvestigationName = inv.InvestigationName,
                    InvestigationDescription = inv.InvestigationDescription,
                    DatasetId = inv.DatasetId,
                    DateCreated = inv.DateCreated,
                    DateModified = inv.DateModified,
                    CreatedBy = inv.CreatedBy,
                    ModifiedBy = inv.ModifiedBy,
                    InvestigationOrder = inv.InvestigationOrder,
                    IsUsedForOperationCenter = inv.IsUsedForOperationCenter,
                    InvestigationFolderId = inv.InvestigationFolderId,
                    NotebookCount = _dbService.Database.Notebooks.GetNotebooksFromInvestigation(inv.InvestigationId)?.Count(n => n.Name != "~~MAIN~~") ?? 0
                })
                .ToList();

                Log.Information($"API: Retrieved {allInvestigations.Count} investigations from DATABASE for project {projectId}");
            }

            // TotalCount is taken before paging, so it is the project's full investigation count
            // whatever page was requested.
            var totalCount = allInvestigations.Count;
            // Paging is done in memory over the full list. Page 3 with pageSize 50 skips 100 and
            // returns items 101 to 150, or fewer if the list is shorter, and a page past the end
            // gives an empty list. Neither value is range-checked: page 0 gives a negative skip,
            // which Skip treats as zero, and a pageSize of 0 or less makes Take return nothing.
            var pagedInvestigations = allInvestigations
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // Page and PageSize are echoed exactly as received, including any out-of-range values
            // the caller sent.
            var result = new InvestigationListReturn
            {
                Investigations = pagedInvestigations,
                TotalCount = totalCount,
                Page = page,
                PageSize = pageSize
            };

            return Ok(result);
        }
        catch (Exception error)
        {
            // The exception detail goes only to the log; the client gets a fixed message.
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Get a specific investigation by ID
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="investigationId">Investigation identifier</param>
    /// <returns>Investigation details</returns>
    [HttpGet("{investigationId}")]
    public ActionResult<InvestigationReturn> GetInvestigation(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId)
    {
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // Always reads the database, never the cache, so this endpoint returns the audit dates
            // and folder id that the cached list leaves empty; the lookup takes the project id as
            // well as the investigation id.
            var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
            if (investigation == null)
            {
                // The investigationId property in the body tells the caller which id was not
                // found.
                return NotFound(new { error = "Investigation not found", investigationId });
            }

            // NotebookCount follows the same rule as the list endpoint and leaves out ~~MAIN~~,
            // but it comes from Notebooks.GetAll rather than GetNotebooksFromInvestigation and has
            // no null fallback.
            var result = new InvestigationReturn
            {
                InvestigationId = investigation.InvestigationId,
                ProjectId = investigation.ProjectId,
                InvestigationName = investigation.InvestigationName,
                InvestigationDescription = investigation.InvestigationDescription,
                DatasetId = investigation.DatasetId,
                DateCreated = investigation.DateCreated,
                DateModified = investigation.DateModified,
                CreatedBy = investigation.CreatedBy,
                ModifiedBy = investigation.ModifiedBy,
                InvestigationOrder = investigation.InvestigationOrder,
                IsUsedForOperationCenter = investigation.IsUsedForOperationCenter,
                InvestigationFolderId = investigation.InvestigationFolderId,
                NotebookCount = _dbService.Database.Notebooks.GetAll(investigation.InvestigationId).Count(n => n.Name != "~~MAIN~~")
            };

            return Ok(result);
        }
        catch (Exception error)
        {
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Create a new investigation
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="request">Investigation creation request</param>
    /// <returns>Created investigation</returns>
    [HttpPost]
    public async Task<ActionResult<InvestigationReturn>> CreateInvestigation(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromBody] CreateInvestigationRequest request)
    {
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // Load project for engine reinitialization
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            // A failed load is only logged and creation still goes ahead; the loaded project is
            // not used again in this method.
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for investigation creation");
            }

            // Extract user ID from JWT token for CreatedBy tracking
            var userId = User.FindFirst("user_id")?.Value;
            // A missing user_id claim leaves CreatedBy null. A claim that is present but not a
            // GUID makes Guid.Parse throw, and the catch turns that into a 500.
            Guid? createdBy = userId != null ? Guid.Parse(userId) : null;

            // Use business service for atomic database updates
            var result = await _investigationService.CreateInvestigationAsync(
                projectId,
                request.InvestigationName,
                request.InvestigationDescription,
                request.DatasetId,
                folderId: null, // API doesn't support folder placement
                request.IsUsedForOperationCenter,
                userId: createdBy);

            // The service reports failures through Success and ErrorMessage rather than
            // exceptions, and every failure on create is answered with 400.
            if (!result.Success)
            {
                return BadRequest(new { error = result.ErrorMessage });
            }

            // Register the new investigation in the project cache
            ValdetorCache.AddInvestigationToCache(projectId, result.Investigation!.InvestigationId);

            // Convert to return DTO
            var createdInvestigation = new InvestigationReturn
            {
                InvestigationId = result.Investigation!.InvestigationId,
                ProjectId = result.Investigation.ProjectId,
                InvestigationName = result.Investigation.InvestigationName,
                InvestigationDescription = result.Investigation.InvestigationDescription,
                DatasetId = result.Investigation.DatasetId,
                DateCreated = result.Investigation.DateCreated,
                DateModified = result.Investigation.DateModified,
                CreatedBy = result.Investigation.CreatedBy,
                ModifiedBy = result.Investigation.ModifiedBy,
                InvestigationOrder = result.Investigation.InvestigationOrder,
                IsUsedForOperationCenter = result.Investigation.IsUsedForOperationCenter,
                InvestigationFolderId = result.Investigation.InvestigationFolderId,
                NotebookCount = 0 // New investigation has no notebooks yet
            };

            // Returns 201 with the created DTO as the body and a Location header built from
            // GetInvestigation's route, using the tenant, project and new investigation ids.
            return CreatedAtAction(nameof(GetInvestigation),
                new { tenantId, projectId, investigationId = createdInvestigation.InvestigationId },
                createdInvestigation);
        }
        catch (Exception error)
        {
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Update an investigation
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="investigationId">Investigation identifier</param>
    /// <param name="request">Investigation update request</param>
    /// <returns>Updated investigation</returns>
    [HttpPut("{investigationId}")]
    public async Task<ActionResult<InvestigationReturn>> UpdateInvestigation(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId,
        [FromBody] UpdateInvestigationRequest request)
    {
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // Get current investigation to check DateModified for optimistic locking
            var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
            // This read exists to compare timestamps before the service is called; the service's
            // own result is still checked for "not found" further down.
            if (investigation == null)
            {
                return NotFound(new { error = "Investigation not found", investigationId });
            }

            // Check optimistic lock - detect concurrent modifications
            if (request.DateModified.HasValue &&
                investigation.DateModified != request.DateModified.Value)
            {
                // The check runs only when the client sends DateModified, so leaving it out skips
                // conflict detection and the update proceeds. The comparison is exact DateTime
                // equality: a value with its fractional seconds trimmed counts as a conflict.
                Log.Warning($"API: Optimistic lock conflict for investigation {investigationId}. " +
                    $"Client has: {request.DateModified}, Server has: {investigation.DateModified}");

                // The 409 body gives the client both timestamps, who made the last change, and the
                // GET route to fetch the current state before retrying.
                return Conflict(new ConflictResponse
                {
                    Error = "CONFLICT",
                    Message = "Investigation was modified by another user since you last fetched it",
                    YourDateModified = request.DateModified,
                    CurrentDateModified = investigation.DateModified,
                    ModifiedBy = investigation.ModifiedBy,
                    Resolution = $"GET /api/{tenantId}/{projectId}/investigation/{investigationId} to fetch current state, then retry"
                });
            }

            // Load project for engine reinitialization
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            // As in creation, a failed load is only logged and the update continues.
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for investigation update {investigationId}");
            }

            // Extract user ID from JWT token for ModifiedBy tracking
            var userId = User.FindFirst("user_id")?.Value;
            // The claim is handled as in creation: with no claim ModifiedBy is null, and a claim
            // that is not a GUID throws and becomes a 500.
            Guid? modifiedBy = userId != null ? Guid.Parse(userId) : null;

            // Use business service for atomic database updates
            var result = await _investigationService.UpdateInvestigationAsync(
                projectId,
                investigationId,
                request.InvestigationName,
                request.InvestigationDescription,
                request.IsUsedForOperationCenter,
                modifiedBy);

            // Only the name, description and operation-center flag from the request reach the
            // service; the request's DateModified was used only for the comparison above.
            if (!result.Success)
            {
                // Failures are sorted by text. Any ErrorMessage containing the lowercase phrase
                // "not found" becomes 404; anything else, including a null message, becomes 400.
                if (result.ErrorMessage?.Contains("not found") == true)
                {
                    return NotFound(new { error = result.ErrorMessage, investigationId });
                }

                return BadRequest(new { error = result.ErrorMessage });
            }

            // NotebookCount here comes from InvestigationService.GetNotebookCount, not from the
            // repository query the read endpoints use.
            var updatedInvestigation = new InvestigationReturn
            {
                InvestigationId = result.Investigation!.InvestigationId,
                ProjectId = result.Investigation.ProjectId,
                InvestigationName = result.Investigation.InvestigationName,
                InvestigationDescription = result.Investigation.InvestigationDescription,
                DatasetId = result.Investigation.DatasetId,
                DateCreated = result.Investigation.DateCreated,
                DateModified = result.Investigation.DateModified,
                CreatedBy = result.Investigation.CreatedBy,
                ModifiedBy = result.Investigation.ModifiedBy,
                InvestigationOrder = result.Investigation.InvestigationOrder,
                IsUsedForOperationCenter = result.Investigation.IsUsedForOperationCenter,
                InvestigationFolderId = result.Investigation.InvestigationFolderId,
                NotebookCount = _investigationService.GetNotebookCount(result.Investigation.InvestigationId)
            };

            return Ok(updatedInvestigation);
        }
        catch (Exception error)
        {
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Delete an investigation
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="investigationId">Investigation identifier</param>
    /// <returns>Success result</returns>
    [HttpDelete("{investigationId}")]
    public async Task<ActionResult> DeleteInvestigation(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId)
    {
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // Load project for engine reinitialization
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            // The project is loaded before deletion; if that fails, the failure is logged and the
            // delete still goes ahead.
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for investigation deletion {investigationId}");
            }

            // Use business service for atomic database deletion
            var result = await _investigationService.DeleteInvestigationAsync(
                projectId,
                investigationId);

            if (!result.Success)
            {
                // Uses the same text-based mapping as update: "not found" gives 404 and any other
                // failure gives 400.
                if (result.ErrorMessage?.Contains("not found") == true)
                {
                    return NotFound(new { error = result.ErrorMessage, investigationId });
                }

                return BadRequest(new { error = result.ErrorMessage });
            }

            // A successful delete returns 204 with no body.
            return NoContent();
        }
        catch (Exception error)
        {
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Get all notebooks for a specific investigation
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="investigationId">Investigation identifier</param>
    /// <returns>List of notebooks for the investigation</returns>
    [HttpGet("{investigationId}/notebooks")]
    public async Task<ActionResult<NotebookListReturn>> GetInvestigationNotebooks(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId)
    {
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // Load the project from cache to get notebooks with fully executed blocks
            var project = ValdetorCache.GetProjectIfLoaded(projectId);
            // Unlike the investigation list, this action tries to load the project when it is not
            // already available from the cache.
            if (project == null)
            {
                project = await ValdetorCache.LoadProjectForApi(projectId, User);
            }

            // If neither the cache nor the loader can supply the project, the result is 404 before
            // the investigation is looked at.
            if (project == null)
            {
                return NotFound("Project not found. Please verify the project ID is correct.");
            }

            // Find the investigation in the cached project
            var investigationFromCache = project.Investigations.FirstOrDefault(inv => inv.InvestigationId == investigationId);
            // An investigation that is missing from the cached project is checked in the database.
            // If it exists there, the action continues with investigationFromCache null, which
            // leads to the database branch below.
            if (investigationFromCache == null)
            {
                // Verify the investigation exists in the database
                var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
                if (investigation == null)
                {
                    return NotFound(new { error = "Investigation not found", investigationId });
                }
            }

            // Get notebooks from cache if available, otherwise load from database
            var cachedNotebooks = investigationFromCache?.NotebookList?.ToList();
            // A null list and an empty cached list both fall through to the database, so an
            // investigation with no cached notebooks is read from storage.
            if (cachedNotebooks != null && cachedNotebooks.Count > 0)
            {
                // Convert notebooks from cache (already have execution results)
                var notebooks = cachedNotebooks.Select(notebook => new NotebookReturn
                {
                    NotebookId = notebook.NotebookId,
                    InvestigationId = investigationId,
                    Name = notebook.Name,
                    Description = "", // ValdetorNotebook doesn't have Description property
                    NotebookType = null, // ValdetorNotebook doesn't have NotebookType property
                    NotebookOrder = notebook.NotebookOrder,
                    DateCreated = DateTime.MinValue, // Not available in cache
                    DateModified = DateTime.MinValue, // Not available in cache
                    CreatedBy = null, // Not available in cache
                    ModifiedBy = null, // Not available in cache
                    LastExecutionDuration = 0, // Not available in cache
                    BlockCount = notebook.Blocks?.Count() ?? 0
                }).ToList();

                // Cached notebooks take BlockCount from their in-memory Blocks (0 when null) and
                // leave the description, type, audit fields and duration empty or zero. The two
                // branches therefore return differently filled records for the same notebook.
                Log.Information($"API: Retrieved {notebooks.Count} notebooks from CACHE for investigation {investigationId}");

                // TotalCount equals the number returned because this endpoint does not page.
                // Neither branch leaves out ~~MAIN~~, so the list can be longer than the
                // investigation's NotebookCount.
                var result = new NotebookListReturn
                {
                    Notebooks = notebooks,
                    TotalCount = notebooks.Count
                };

                return Ok(result);
            }
            else
            {
                // Fallback to database - no cached notebooks available
                var dbNotebooks = _dbService.Database.Notebooks.GetNotebooksFromInvestigation(investigationId);
                // A null repository result becomes an empty list, so an investigation without
                // notebooks returns 200 with TotalCount 0; each notebook's BlockCount costs one
                // block query.
                var notebooks = dbNotebooks?.Select(notebook => new NotebookReturn
                {
                    NotebookId = notebook.NotebookId,
                    InvestigationId = notebook.InvestigationId,
                    Name = notebook.Name,
                    Description = notebook.Description,
                    NotebookType = notebook.NotebookType,
                    NotebookOrder = notebook.NotebookOrder,
                    DateCreated = notebook.DateCreated,
                    DateModified = notebook.DateModified,
                    CreatedBy = notebook.CreatedBy,
                    ModifiedBy = notebook.ModifiedBy,
                    LastExecutionDuration = 0, // Not available in current data model
                    BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(notebook.NotebookId).Count()
                }).ToList() ?? new List<NotebookReturn>();

                Log.Information($"API: Retrieved {notebooks.Count} notebooks from DATABASE for investigation {investigationId}");

                var result = new NotebookListReturn
                {
                    Notebooks = notebooks,
                    TotalCount = notebooks.Count
                };

                return Ok(result);
            }
        }
        catch (Exception error)
        {
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Get the Investigation Filters notebook for a specific investigation
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="projectId">Project identifier</param>
    /// <param name="investigationId">Investigation identifier</param>
    /// <returns>Investigation Filters notebook</returns>
    [HttpGet("{investigationId}/investigation-filters")]
    public ActionResult<NotebookReturn> GetInvestigationFilters(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId)
    {
        var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!authResult.IsAuthorized)
        {
            return Unauthorized(authResult.ErrorMessage);
        }

        try
        {
            // First verify the investigation exists
            var investigation = _dbService.Database.Investigations.Find(projectId, investigationId);
            // Checking the investigation first lets the two 404 bodies tell a missing
            // investigation apart from an investigation that has no ~~MAIN~~ notebook.
            if (investigation == null)
            {
                return NotFound(new { error = "Investigation not found", investigationId });
            }

            // Find the Investigation Filters notebook by its name "~~MAIN~~"
            var investigationFiltersNotebook = _dbService.Database.Notebooks.Find(investigationId, "~~MAIN~~");
            // The filters notebook is found only by the reserved name ~~MAIN~~, the same name the
            // count endpoints leave out; this reads the database only, never the cache.
            if (investigationFiltersNotebook == null)
            {
                return NotFound(new { error = "Investigation filters notebook not found for investigation", investigationId });
            }

            // Unlike the cached notebook list, every audit field is filled from the stored row.
            // LastExecutionDuration is always 0, and BlockCount comes from a separate block query.
            var result = new NotebookReturn
            {
                NotebookId = investigationFiltersNotebook.NotebookId,
                InvestigationId = investigationFiltersNotebook.InvestigationId,
                Name = investigationFiltersNotebook.Name,
                Description = investigationFiltersNotebook.Description,
                NotebookType = investigationFiltersNotebook.NotebookType,
                NotebookOrder = investigationFiltersNotebook.NotebookOrder,
                DateCreated = investigationFiltersNotebook.DateCreated,
                DateModified = investigationFiltersNotebook.DateModified,
                CreatedBy = investigationFiltersNotebook.CreatedBy,
                ModifiedBy = investigationFiltersNotebook.ModifiedBy,
                LastExecutionDuration = 0, // Not available in current data model
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(investigationFiltersNotebook.NotebookId).Count()
            };

            return Ok(result);
        }
        catch (Exception error)
        {
            Log.Error(error, $"An exception occurred in '{MethodBase.GetCurrentMethod()?.Name}'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }
}
