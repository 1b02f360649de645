using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Dto.Notebook;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Api.Controllers;
using valdetor.Authorization;
using valdetor.SuperLogging;
using valdetor.Engine.Project;
using valdetor.SolutionIO;
using valdetor.Engine.Blocks;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Shared.Services;

namespace valdetor.Studio.Website.Controllers.API;

/// <summary>
/// Public API controller for notebook management.
/// Provides endpoints for managing notebooks within investigations.
/// </summary>
[Route("api/{tenantId}/{projectId}/notebook")]
[RequestSizeLimit(1073741824)] // 1GB
public class NotebookController : PublicApiControllerBase
{
	private readonly ValdetorDbService _dbService;
	private readonly NotebookService _notebookService;

	/// <summary>
	/// Constructor with dependency injection.
    /// ValdetorDbService must be injected - uses base class with mandatory repository initialization.
    /// </summary>
    /// <param name="dbService">The database service instance</param>
    /// <param name="notebookService">The notebook service instance</param>
    public NotebookController(
        ValdetorDbService dbService,
        NotebookService notebookService) : base()
    {
        ArgumentNullException.ThrowIfNull(dbService);
        ArgumentNullException.ThrowIfNull(notebookService);

        _dbService = dbService;
        // InitFullPermissions(null) lifts repository-level permission checks for this instance, so
        // every endpoint must gate access itself through IsAuthorizedToAccessTheArea and the
        // project ownership checks before touching data.
        _dbService.InitFullPermissions(null);
		_notebookService = notebookService;
    }

    #region Unauthorized Endpoints

    /// <summary>
    /// Ping endpoint without authorization (for unauthorized testing).
    /// Simple GET endpoint that returns "Ping Successful" string.
    /// </summary>
    /// <returns>String response indicating success.</returns>
    [HttpGet("unauthorized-ping")]
    [AllowAnonymous]
    public ActionResult<string> UnauthorizedPing()
    {
        // Anonymous, and returns a fixed string without touching the database.
        return Ok("Ping Successful");
    }

    #endregion

    #region Ping

    /// <summary>
    /// Ping endpoint with authorization.
    /// Simple GET endpoint that returns "Ping Successful" string.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <returns>String response with tenant and project IDs if authorized.</returns>
    [HttpGet("ping")]
    public ActionResult<string> Ping(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId)
    {
        // Returns 401 with the helper's message when the caller may not access this tenant and
        // project; every endpoint below starts with the same gate.
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        return Ok($"Ping Successful (tenant id: {tenantId}, project id: {projectId})");
    }

    #endregion

    #region Get Notebooks

    /// <summary>
    /// Gets all notebooks in an investigation.
    /// GET /api/{tenantId}/{projectId}/notebook/investigation/{investigationId}
    ///
    /// Returns a list of notebooks ordered by NotebookOrder then Name.
    /// Includes block count for each notebook.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="investigationId">GUID of the investigation.</param>
    /// <returns>Result containing List of NotebookReturn.</returns>
    [HttpGet("investigation/{investigationId}")]
    public ActionResult<List<NotebookReturn>> GetNotebooks(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the investigation exists and belongs to this project
            var investigation = _dbService.Database.Investigations.Find(investigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Investigation not found",
                    InvestigationId = investigationId
                });
            }

            // Use NotebookService to get notebooks ordered by NotebookOrder
            var notebooks = _notebookService.GetNotebooksForInvestigation(investigationId);

            // Convert to DTOs
            var notebookDtos = notebooks.Select(notebook => new NotebookReturn
            {
                NotebookId = notebook.NotebookId,
                InvestigationId = notebook.InvestigationId,
                Name = notebook.Name,
                Description = notebook.Description,
                DateCreated = notebook.DateCreated,
                DateModified = notebook.DateModified,
                CreatedBy = notebook.CreatedBy,
                ModifiedBy = notebook.ModifiedBy,
                NotebookType = notebook.NotebookType,
                NotebookOrder = notebook.NotebookOrder,
                LastExecutionDuration = notebook.LastExecutionDuration,
                // Get block count
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(notebook.NotebookId).Length
            }).ToList();

            return Ok(notebookDtos);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Create Notebook

       /// <summary>
       /// Creates a new notebook in an investigation.
       /// POST /api/{tenantId}/{projectId}/notebook/investigation/{investigationId}
       ///
       /// Requires Name (unique within investigation).
       /// Description, NotebookType, and CreatedBy are optional.
       /// Supports special chars, auto-refreshes project cache.
       /// </summary>
       /// <param name="tenantId">GUID of tenant.</param>
       /// <param name="projectId">GUID of project.</param>
       /// <param name="investigationId">GUID of the investigation.</param>
       /// <param name="request">The notebook creation request.</param>
       /// <returns>Result containing the created NotebookReturn.</returns>
       [HttpPost("investigation/{investigationId:guid}")]
       public async Task<ActionResult<NotebookReturn>> CreateNotebook(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId,
        [FromBody] CreateNotebookRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the investigation exists and belongs to this project
            var investigation = _dbService.Database.Investigations.Find(investigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Investigation not found",
                    InvestigationId = investigationId
                });
            }

            // Load project for cache refresh after notebook create
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for notebook creation");
            }

            // Get current user ID from claims
            Guid? userId = User.GetValdetorUserId();

            // Use NotebookService to create the notebook (properly handles special chars)
            var notebook = _notebookService.CreateNotebook(
                investigationId: investigationId,
                name: request.Name,
                description: request.Description,
                notebookType: request.NotebookType,
                createdBy: userId);

            // The service returns null for any failure; the message assumes a duplicate name,
            // which may not be the real cause.
            if (notebook == null)
            {
                return BadRequest(new
                {
                    Message = "Failed to create notebook. The name may already exist in this investigation."
                });
            }

            Log.Information($"Notebook {notebook.NotebookId} created in investigation {investigationId} by user {userId}");

            // Add notebook to the in-memory cache
            if (project != null)
            {
                // Failures while patching the cache are logged and swallowed, so the caller still
                // gets 201 for a notebook that exists in the database.
                try
                {
                    var cachedInvestigation = project.Investigations.FirstOrDefault(i => i.InvestigationId == investigationId);
                    if (cachedInvestigation != null)
                    {
                        var notebookIO = new NotebookIO(projectId, _dbService.Database);
                        var valdetorNotebook = notebookIO.LoadNotebook(notebook, cachedInvestigation.OutputBlock, cachedInvestigation);
                        // Guards against adding a second copy when the cache already picked up the
                        // notebook, for example through its own reload.
                        if (valdetorNotebook != null && !cachedInvestigation.NotebookList.Any(n => n.NotebookId == valdetorNotebook.NotebookId))
                        {
                            cachedInvestigation.NotebookList.Add(valdetorNotebook);
                            Log.Debug($"API-6: Added notebook {notebook.NotebookId} to in-memory investigation {investigationId}");
                        }
                    }
                    else
                    {
                        Log.Warning($"API-6: Could not find investigation {investigationId} in cached project {projectId}");
                    }
                }
                catch (Exception updateEx)
                {
                    Log.Warning($"API-6: Failed to add notebook to in-memory investigation. Notebook exists in database. Error: {updateEx.Message}");
                }
            }

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = notebook.NotebookId,
                InvestigationId = notebook.InvestigationId,
                Name = notebook.Name,
                Description = notebook.Description,
                DateCreated = notebook.DateCreated,
                DateModified = notebook.DateModified,
                CreatedBy = notebook.CreatedBy,
                ModifiedBy = notebook.ModifiedBy,
                NotebookType = notebook.NotebookType,
                NotebookOrder = notebook.NotebookOrder,
                LastExecutionDuration = notebook.LastExecutionDuration,
                BlockCount = 0 // New notebook has no blocks
            };

            return Created($"/api/{tenantId}/{projectId}/notebook/{notebook.NotebookId}", notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Create Notebook From Template

    /// <summary>
    /// Creates a new notebook from a predefined template.
    /// POST /api/{tenantId}/{projectId}/notebook/investigation/{investigationId}/from-template
    ///
    /// Templates provide pre-configured notebook structures without requiring solution files.
    /// Completes the cache update like the regular CreateNotebook endpoint.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="investigationId">GUID of the investigation.</param>
    /// <param name="request">The template notebook creation request.</param>
    /// <returns>Result containing the created NotebookReturn.</returns>
    [HttpPost("investigation/{investigationId:guid}/from-template")]
    public async Task<ActionResult<NotebookReturn>> CreateNotebookFromTemplate(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId,
        [FromBody] CreateNotebookFromTemplateRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the investigation exists and belongs to this project
            var investigation = _dbService.Database.Investigations.Find(investigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Investigation not found",
                    InvestigationId = investigationId
                });
            }

            // Load project for cache refresh after notebook create
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for notebook creation from template");
            }

            // Get current user ID from claims
            Guid? userId = User.GetValdetorUserId();

            // Create notebook from template
            var result = _notebookService.CreateNotebookFromTemplate(
                investigationId: investigationId,
                templateId: request.TemplateId,
                name: request.Name,
                description: request.Description,
                createdBy: userId);

            if (!result.IsSuccess)
            {
                // Maps errors to 404 by matching the text "not found" in the service message;
                // changing that wording in the service turns these into 400.
                if (result.ErrorMessage?.Contains("not found") == true)
                {
                    return NotFound(new { Message = result.ErrorMessage });
                }
                else
                {
                    return BadRequest(new { Message = result.ErrorMessage });
                }
            }

            // Safe to dereference only because IsSuccess was checked above; the service is
            // expected to set Notebook whenever it reports success.
            var notebook = result.Notebook!;
            Log.Information($"Notebook {notebook.NotebookId} created from template '{result.TemplateName}' in investigation {investigationId} by user {userId}");

            // Add notebook to the in-memory cache (same as regular CreateNotebook endpoint)
            if (project != null)
            {
                try
                {
                    var cachedInvestigation = project.Investigations.FirstOrDefault(i => i.InvestigationId == investigationId);
                    if (cachedInvestigation != null)
                    {
                        var notebookIO = new NotebookIO(projectId, _dbService.Database);
                        var valdetorNotebook = notebookIO.LoadNotebook(notebook, cachedInvestigation.OutputBlock, cachedInvestigation);
                        if (valdetorNotebook != null && !cachedInvestigation.NotebookList.Any(n => n.NotebookId == valdetorNotebook.NotebookId))
                        {
                            cachedInvestigation.NotebookList.Add(valdetorNotebook);
                            Log.Debug($"API-6: Added notebook {notebook.NotebookId} from template to in-memory investigation");
                        }
                    }
                }
                catch (Exception updateEx)
                {
                    Log.Warning($"API-6: Failed to add template notebook to in-memory investigation. Error: {updateEx.Message}");
                }
            }

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = notebook.NotebookId,
                InvestigationId = notebook.InvestigationId,
                Name = notebook.Name,
                Description = notebook.Description,
                DateCreated = notebook.DateCreated,
                DateModified = notebook.DateModified,
                CreatedBy = notebook.CreatedBy,
                ModifiedBy = notebook.ModifiedBy,
                NotebookType = notebook.NotebookType,
                NotebookOrder = notebook.NotebookOrder,
                LastExecutionDuration = notebook.LastExecutionDuration,
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(notebook.NotebookId).Length
            };

            return Created($"/api/{tenantId}/{projectId}/notebook/{notebook.NotebookId}", notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Creates a new notebook from a predefined template using the template name.
    /// POST /api/{tenantId}/{projectId}/notebook/investigation/{investigationId}/from-template-name
    ///
    /// This endpoint allows creating notebooks from templates by their display name,
    /// which is more convenient for API consumers than needing to know the exact file name.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="investigationId">GUID of the investigation.</param>
    /// <param name="request">The request containing the template name and options.</param>
    /// <returns>Result containing the created NotebookReturn.</returns>
    [HttpPost("investigation/{investigationId:guid}/from-template-name")]
    public async Task<ActionResult<NotebookReturn>> CreateNotebookFromTemplateName(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid investigationId,
        [FromBody] CreateNotebookFromTemplateByNameRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the investigation exists and belongs to this project
            var investigation = _dbService.Database.Investigations.Find(investigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Investigation not found",
                    InvestigationId = investigationId
                });
            }

            // Load project for cache refresh after notebook create
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for notebook creation from template by name");
            }

            // Get current user ID from claims
            Guid? userId = User.GetValdetorUserId();

            // Create notebook from template by name
            var result = _notebookService.CreateNotebookFromTemplateByName(
                investigationId: investigationId,
                templateName: request.TemplateName,
                tenantId: tenantId,
                isGlobal: request.IsGlobal,
                name: request.Name,
                description: request.Description,
                createdBy: userId);

            if (!result.IsSuccess)
            {
                // Same text match as the template-by-ID endpoint: a service message containing
                // "not found" yields 404, anything else 400.
                if (result.ErrorMessage?.Contains("not found") == true)
                {
                    return NotFound(new
                    {
                        Message = result.ErrorMessage,
                        TemplateName = request.TemplateName,
                        IsGlobal = request.IsGlobal
                    });
                }
                else
                {
                    return BadRequest(new { Message = result.ErrorMessage });
                }
            }

            var notebook = result.Notebook!;
            Log.Information($"Notebook {notebook.NotebookId} created from template '{request.TemplateName}' in investigation {investigationId} by user {userId}");

            // Add notebook to the in-memory cache (same as regular CreateNotebook endpoint)
            if (project != null)
            {
                try
                {
                    var cachedInvestigation = project.Investigations.FirstOrDefault(i => i.InvestigationId == investigationId);
                    if (cachedInvestigation != null)
                    {
                        var notebookIO = new NotebookIO(projectId, _dbService.Database);
                        var valdetorNotebook = notebookIO.LoadNotebook(notebook, cachedInvestigation.OutputBlock, cachedInvestigation);
                        if (valdetorNotebook != null && !cachedInvestigation.NotebookList.Any(n => n.NotebookId == valdetorNotebook.NotebookId))
                        {
                            cachedInvestigation.NotebookList.Add(valdetorNotebook);
                            Log.Debug($"API-6: Added notebook {notebook.NotebookId} from template name to in-memory investigation");
                        }
                    }
                }
                catch (Exception updateEx)
                {
                    Log.Warning($"API-6: Failed to add template-by-name notebook to in-memory investigation. Error: {updateEx.Message}");
                }
            }

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = notebook.NotebookId,
                InvestigationId = notebook.InvestigationId,
                Name = notebook.Name,
                Description = notebook.Description,
                DateCreated = notebook.DateCreated,
                DateModified = notebook.DateModified,
                CreatedBy = notebook.CreatedBy,
                ModifiedBy = notebook.ModifiedBy,
                NotebookType = notebook.NotebookType,
                NotebookOrder = notebook.NotebookOrder,
                LastExecutionDuration = notebook.LastExecutionDuration,
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(notebook.NotebookId).Length
            };

            return Created($"/api/{tenantId}/{projectId}/notebook/{notebook.NotebookId}", notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Get Single Notebook

    /// <summary>
    /// Gets a single notebook by ID.
    /// GET /api/{tenantId}/{projectId}/notebook/{notebookId}
    ///
    /// Returns notebook metadata including block count.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the notebook.</param>
    /// <returns>Result containing NotebookReturn.</returns>
    [HttpGet("{notebookId:guid}")]
    public ActionResult<NotebookReturn> GetNotebook(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Get notebook using service
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = notebook.NotebookId,
                InvestigationId = notebook.InvestigationId,
                Name = notebook.Name,
                Description = notebook.Description,
                DateCreated = notebook.DateCreated,
                DateModified = notebook.DateModified,
                CreatedBy = notebook.CreatedBy,
                ModifiedBy = notebook.ModifiedBy,
                NotebookType = notebook.NotebookType,
                NotebookOrder = notebook.NotebookOrder,
                LastExecutionDuration = notebook.LastExecutionDuration,
                // Get block count
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(notebook.NotebookId).Length
            };

            return Ok(notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Update Notebook

       /// <summary>
       /// Updates a notebook's metadata.
       /// PUT /api/{tenantId}/{projectId}/notebook/{notebookId}
       ///
       /// Updates the notebook's Name and Description.
       /// Name must remain unique within the parent investigation.
       /// Supports special chars, optimistic lock, auto-refreshes project cache.
       /// </summary>
       /// <param name="tenantId">GUID of tenant.</param>
       /// <param name="projectId">GUID of project.</param>
       /// <param name="notebookId">GUID of the notebook to update.</param>
       /// <param name="request">The notebook update request.</param>
       /// <returns>Result containing the updated NotebookReturn.</returns>
       [HttpPut("{notebookId:guid}")]
       public async Task<ActionResult<NotebookReturn>> UpdateNotebook(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] UpdateNotebookRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Get notebook to verify it exists and belongs to this project
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Optimistic lock - reject if notebook was modified (if DateModified provided)
            if (request.DateModified.HasValue && notebook.DateModified != request.DateModified.Value)
            {
                Log.Warning($"API: Optimistic lock conflict for notebook {notebookId}. " +
                    $"Client has: {request.DateModified}, Server has: {notebook.DateModified}");

                return Conflict(new Api.Dto.Common.ConflictResponse
                {
                    Error = "CONFLICT",
                    Message = "Notebook was modified by another user since you last fetched it",
                    YourDateModified = request.DateModified,
                    CurrentDateModified = notebook.DateModified,
                    ModifiedBy = notebook.ModifiedBy,
                    Resolution = $"GET /api/{tenantId}/{projectId}/notebook/{notebookId} to fetch current state, then retry"
                });
            }

            // Load project for cache refresh after notebook update
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for notebook update {notebookId}");
            }

            // Get current user ID from claims
            var currentUserIdStr = User.FindFirst("user_id")?.Value;
            // Guid.Parse throws FormatException on a malformed "user_id" claim; that lands in the
            // catch below and becomes a 500, not a 401. Other endpoints read the user through
            // GetValdetorUserId instead, so the two paths may disagree on the same principal.
            Guid? currentUserId = currentUserIdStr != null ? Guid.Parse(currentUserIdStr) : null;

            // Update notebook properties
            notebook.Name = request.Name;
            notebook.Description = request.Description;
            if (request.NotebookOrder.HasValue)
            {
                notebook.NotebookOrder = request.NotebookOrder.Value;
            }
            notebook.ModifiedBy = currentUserId;

            // Use service to update (handles special chars and creates proper data model)
            var success = _notebookService.UpdateNotebook(notebook);
            if (!success)
            {
                return BadRequest("Failed to update notebook. Please check the notebook name is unique within the investigation.");
            }

            // Fetch updated notebook for response (without cache refresh - faster)
            notebook = _notebookService.FindNotebookById(notebookId);

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = notebook!.NotebookId,
                InvestigationId = notebook.InvestigationId,
                Name = notebook.Name,
                Description = notebook.Description,
                DateCreated = notebook.DateCreated,
                DateModified = notebook.DateModified,
                CreatedBy = notebook.CreatedBy,
                ModifiedBy = notebook.ModifiedBy,
                NotebookType = notebook.NotebookType,
                NotebookOrder = notebook.NotebookOrder,
                LastExecutionDuration = notebook.LastExecutionDuration,
                // Get block count
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(notebook.NotebookId).Length
            };

            return Ok(notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Delete Notebook

       /// <summary>
       /// Deletes a notebook and all its blocks.
       /// DELETE /api/{tenantId}/{projectId}/notebook/{notebookId}
       ///
       /// This will cascade delete all blocks within the notebook.
       /// Supports special chars, auto-refreshes project cache.
       /// </summary>
       /// <param name="tenantId">GUID of tenant.</param>
       /// <param name="projectId">GUID of project.</param>
       /// <param name="notebookId">GUID of the notebook to delete.</param>
       /// <returns>Result containing success/failure message.</returns>
       [HttpDelete("{notebookId:guid}")]
       public async Task<ActionResult> DeleteNotebook(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Get notebook to verify it exists and belongs to this project
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Load project for cache refresh after notebook delete
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for notebook deletion {notebookId}");
            }

            // Use service to delete notebook (cascades to blocks, handles properly)
            var success = _notebookService.DeleteNotebook(notebookId);
            if (!success)
            {
                return BadRequest(new
                {
                    Message = "Failed to delete notebook",
                    NotebookId = notebookId
                });
            }

            // Remove notebook from the in-memory cache
            if (project != null)
            {
                // Find the notebook in the project and remove from investigation's notebook list
                foreach (var inv in project.Investigations)
                {
                    var cachedNotebook = inv.NotebookList.FirstOrDefault(n => n.NotebookId == notebookId);
                    if (cachedNotebook != null)
                    {
                        inv.NotebookList.Remove(cachedNotebook);
                        Log.Debug($"API: Removed notebook {notebookId} from in-memory investigation {inv.InvestigationId}");
                        break;
                    }
                }
            }

            return Ok(new { Message = "Notebook successfully deleted", NotebookId = notebookId });
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Copy Notebook

    /// <summary>
    /// Copies a notebook.
    /// POST /api/{tenantId}/{projectId}/notebook/{notebookId}/copy
    ///
    /// If DestinationInvestigationId is provided, copies to that investigation.
    /// Otherwise, clones within the same investigation.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the source notebook.</param>
    /// <param name="request">The copy request containing new name and optional destination.</param>
    /// <returns>Result containing the copied NotebookReturn.</returns>
    [HttpPost("{notebookId:guid}/copy")]
    public async Task<ActionResult<NotebookReturn>> CopyNotebook(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] CopyNotebookRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify source notebook exists and belongs to this project
            var sourceNotebook = _notebookService.FindNotebookById(notebookId);
            if (sourceNotebook == null)
            {
                return NotFound(new
                {
                    Message = "Source notebook not found",
                    NotebookId = notebookId
                });
            }

            var sourceInvestigation = _dbService.Database.Investigations.Find(sourceNotebook.InvestigationId);
            if (sourceInvestigation == null || sourceInvestigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Source notebook not found",
                    NotebookId = notebookId
                });
            }

            // Load project for cache refresh after notebook copy
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for notebook copy {notebookId}");
            }

            // Get current user ID from claims
            Guid? userId = User.GetValdetorUserId();

            // Copy and clone results are returned but not added to the cached project, unlike the
            // create endpoints.
            TblNotebook? copiedNotebook;

            if (request.DestinationInvestigationId.HasValue)
            {
                // Copy to different investigation
                var destinationInvestigation = _dbService.Database.Investigations.Find(request.DestinationInvestigationId.Value);
                if (destinationInvestigation == null || destinationInvestigation.ProjectId != projectId)
                {
                    return NotFound(new
                    {
                        Message = "Destination investigation not found",
                        DestinationInvestigationId = request.DestinationInvestigationId.Value
                    });
                }

                copiedNotebook = _notebookService.CopyNotebook(
                    sourceNotebookId: notebookId,
                    destinationInvestigationId: request.DestinationInvestigationId.Value,
                    newName: request.Name,
                    createdBy: userId);
            }
            else
            {
                // Clone within same investigation
                copiedNotebook = _notebookService.CloneNotebook(
                    sourceNotebookId: notebookId,
                    newName: request.Name,
                    createdBy: userId);
            }

            if (copiedNotebook == null)
            {
                return BadRequest(new
                {
                    Message = "Failed to copy notebook",
                    NotebookId = notebookId
                });
            }

            Log.Information($"Notebook {notebookId} copied to {copiedNotebook.NotebookId} by user {userId}");

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = copiedNotebook.NotebookId,
                InvestigationId = copiedNotebook.InvestigationId,
                Name = copiedNotebook.Name,
                Description = copiedNotebook.Description,
                DateCreated = copiedNotebook.DateCreated,
                DateModified = copiedNotebook.DateModified,
                CreatedBy = copiedNotebook.CreatedBy,
                ModifiedBy = copiedNotebook.ModifiedBy,
                NotebookType = copiedNotebook.NotebookType,
                NotebookOrder = copiedNotebook.NotebookOrder,
                LastExecutionDuration = copiedNotebook.LastExecutionDuration,
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(copiedNotebook.NotebookId).Length
            };

            return Created($"/api/{tenantId}/{projectId}/notebook/{copiedNotebook.NotebookId}", notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Create Cohort Notebook From Filter

    /// <summary>
    /// Creates a new cohort notebook from a filter configuration.
    /// POST /api/{tenantId}/{projectId}/notebook/{notebookId}/create-cohort
    ///
    /// Use this when you need to create a focused analysis on a specific subset of cases
    /// or activities while preserving the context and structure of the original notebook.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the source notebook to copy blocks from.</param>
    /// <param name="request">The cohort notebook creation request with filter configuration.</param>
    /// <returns>Result containing the created NotebookReturn.</returns>
    [HttpPost("{notebookId:guid}/create-cohort")]
    public async Task<ActionResult<NotebookReturn>> CreateCohortFromFilter(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] CreateCohortNotebookFromFilterRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify source notebook exists and belongs to this project
            var sourceNotebook = _notebookService.FindNotebookById(notebookId);
            if (sourceNotebook == null)
            {
                return NotFound(new
                {
                    Message = "Source notebook not found",
                    NotebookId = notebookId
                });
            }

            var sourceInvestigation = _dbService.Database.Investigations.Find(sourceNotebook.InvestigationId);
            if (sourceInvestigation == null || sourceInvestigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Source notebook not found",
                    NotebookId = notebookId
                });
            }

            // Load project for cache refresh
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for cohort split from notebook {notebookId}");
            }

            // Get current user ID from claims
            Guid? userId = User.GetValdetorUserId();

            // Create cohort notebook from filter
            var cohortNotebook = _notebookService.CreateCohortNotebookFromFilter(
                sourceNotebookId: notebookId,
                cohortName: request.CohortName,
                filterOperatorName: request.FilterOperatorName,
                filterConfiguration: request.FilterConfiguration,
                createdBy: userId);

            if (cohortNotebook == null)
            {
                return BadRequest(new
                {
                    Message = "Failed to create cohort notebook",
                    NotebookId = notebookId,
                    CohortName = request.CohortName
                });
            }

            Log.Information($"Cohort notebook {cohortNotebook.NotebookId} ('{request.CohortName}') created from source {notebookId} by user {userId}");

            // Convert to DTO
            var notebookDto = new NotebookReturn
            {
                NotebookId = cohortNotebook.NotebookId,
                InvestigationId = cohortNotebook.InvestigationId,
                Name = cohortNotebook.Name,
                Description = cohortNotebook.Description,
                DateCreated = cohortNotebook.DateCreated,
                DateModified = cohortNotebook.DateModified,
                CreatedBy = cohortNotebook.CreatedBy,
                ModifiedBy = cohortNotebook.ModifiedBy,
                NotebookType = cohortNotebook.NotebookType,
                NotebookOrder = cohortNotebook.NotebookOrder,
                LastExecutionDuration = cohortNotebook.LastExecutionDuration,
                BlockCount = _dbService.Database.Blocks.GetNotebookBlocks(cohortNotebook.NotebookId).Length
            };

            return Created($"/api/{tenantId}/{projectId}/notebook/{cohortNotebook.NotebookId}", notebookDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Block Management Endpoints

    /// <summary>
    /// Gets all blocks in a notebook.
    /// GET /api/{tenantId}/{projectId}/notebook/{notebookId}/blocks
    ///
    /// Includes block metadata (name, type, operator, configuration).
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the notebook.</param>
    /// <returns>Result containing NotebookBlocksReturn.</returns>
    [HttpGet("{notebookId:guid}/blocks")]
    public ActionResult<NotebookBlocksReturn> GetNotebookBlocks(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the notebook exists
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Get blocks using service
            var blocks = _notebookService.GetNotebookBlocks(notebookId);

            // Convert blocks to DTOs
            var blockDtos = blocks.Select(block => new BlockItemDto
            {
                BlockId = block.BlockId,
                BlockType = MapBlockTypeIdToName(block.BlocktypeId),
                OperatorName = block.BlockOperatorName,
                Name = block.BlockTitle ?? string.Empty,
                Description = block.BlockDescription,
                ParentId = block.ParentId,
                Order = 0, // Blocks don't have a global order field, use 0 as default
                Configuration = block.BlockSettings,
                DateCreated = block.DateCreated,
                CreatedBy = block.CreatedBy,
                DateModified = block.DateModified,
                IsActive = !block.Disabled
            }).ToList();

            var result = new NotebookBlocksReturn
            {
                NotebookId = notebookId,
                Blocks = blockDtos,
                TotalCount = blockDtos.Count
            };

            return Ok(result);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Creates a new block in the notebook.
    /// POST /api/{tenantId}/{projectId}/notebook/{notebookId}/blocks
    ///
    /// Refreshes the project cache after block creation,
    /// ensuring the block appears immediately in UI.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the notebook.</param>
    /// <param name="request">The block creation request.</param>
    /// <returns>Result containing the created BlockItemDto.</returns>
    [HttpPost("{notebookId:guid}/blocks")]
    public async Task<ActionResult<BlockItemDto>> CreateNotebookBlock(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] CreateBlockRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the notebook exists
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Load project BEFORE creating block
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for block creation in notebook {notebookId}");
            }

            // Get current user ID from claims
            var currentUserIdStr = User.FindFirst("user_id")?.Value;
            // Same parsing rule as in UpdateNotebook: a non-GUID "user_id" claim ends as a 500.
            Guid? currentUserId = currentUserIdStr != null ? Guid.Parse(currentUserIdStr) : null;

            // Map block type name to block type ID
            int blockTypeId = request.BlockType?.ToLower() switch
            {
                "filter" => 1,
                "calculator" => 2,
                "opportunity" => 4,
                "insight" => 5,
                "dashboard" => 3,
                "alert" => 7,
                _ => 1
            };

            // Create the block using service
            var block = _notebookService.CreateBlock(
                notebookId: notebookId,
                blockTypeId: blockTypeId,
                blockOperatorName: request.OperatorName,
                title: request.Name,
                description: request.Description,
                configuration: request.Configuration,
                insertAfterBlockId: request.InsertAfterBlockId,
                createdBy: currentUserId);

            if (block == null)
            {
                return BadRequest("Failed to create block. Please check the input parameters.");
            }

            // Add block to in-memory notebook
            if (project != null)
            {
                // Cache update failures are swallowed so the client still gets 201; the database
                // row is the source of truth and the cache may lag until the project is reloaded.
                try
                {
                    // Find the notebook in the cached project
                    var cachedNotebook = project.Investigations
                        .SelectMany(i => i.NotebookList)
                        .FirstOrDefault(n => n.NotebookId == notebookId);

                    if (cachedNotebook != null)
                    {
                        // Convert database block to engine block
                        var engineBlock = valdetor.SolutionIO.BlockIO.CreateValdetorBlockFromDatabaseBlock(block);

                        // Add block to notebook
                        cachedNotebook.AddBlock(engineBlock, false);
                        Log.Debug($"API-10: Added block {block.BlockId} to in-memory notebook {notebookId}");
                    }
                    else
                    {
                        Log.Warning($"API-10: Could not find notebook {notebookId} in cached project {projectId}");
                    }
                }
                catch (Exception updateEx)
                {
                    Log.Warning($"API-10: Failed to add block to in-memory notebook. Block exists in database. Error: {updateEx.Message}");
                }
            }

            // Convert to DTO
            var blockDto = new BlockItemDto
            {
                BlockId = block.BlockId,
                BlockType = request.BlockType ?? string.Empty,
                OperatorName = block.BlockOperatorName,
                Name = block.BlockTitle ?? string.Empty,
                Description = block.BlockDescription,
                ParentId = block.ParentId,
                Order = 0,
                Configuration = block.BlockSettings,
                DateCreated = block.DateCreated,
                DateModified = block.DateModified,
                IsActive = !block.Disabled
            };

            return Created(
                $"/api/{tenantId}/{projectId}/notebook/{notebookId}/blocks/{block.BlockId}",
                blockDto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Notebook URL Endpoint

    /// <summary>
    /// Gets the URL to access and view the notebook.
    /// GET /api/{tenantId}/{projectId}/notebook/{notebookId}/url
    ///
    /// Returns URLs that can be used to navigate directly to the notebook view
    /// in the web application.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the notebook.</param>
    /// <returns>Result containing NotebookUrlReturn.</returns>
    [HttpGet("{notebookId:guid}/url")]
    public ActionResult<NotebookUrlReturn> GetNotebookUrl(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Get notebook to verify it exists and belongs to this project
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Generate base URL from request
            var baseUrl = $"{Request.Scheme}://{Request.Host}";

            // Generate notebook URL
            var notebookUrl = _notebookService.GenerateNotebookUrl(
                tenantId,
                projectId,
                notebook.InvestigationId,
                notebookId,
                baseUrl);

            var dto = new NotebookUrlReturn
            {
                NotebookId = notebookId,
                Url = notebookUrl,
                RelativePath = $"/investigation/{tenantId}/{projectId}/{notebook.InvestigationId}/notebook/{notebookId}",
                ExpiresAt = null // No expiration
            };

            return Ok(dto);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Reorder Blocks Endpoint

    /// <summary>
    /// Reorders the blocks in a notebook.
    /// PUT /api/{tenantId}/{projectId}/notebook/{notebookId}/blocks/order
    ///
    /// The endpoint accepts an ordered list of block GUIDs and updates their execution order.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the notebook.</param>
    /// <param name="request">The reorder blocks request.</param>
    /// <returns>Result containing ReorderBlocksResponse.</returns>
    [HttpPut("{notebookId:guid}/blocks/order")]
    public async Task<ActionResult<ReorderBlocksResponse>> ReorderBlocks(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId,
        [FromBody] ReorderBlocksRequest request)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the notebook exists
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Load project BEFORE reordering blocks
            var project = await ValdetorCache.LoadProjectForApi(projectId, User);
            if (project == null)
            {
                Log.Warning($"API: Failed to load project {projectId} for block reorder in notebook {notebookId}");
            }

            // Get current user ID from claims for ModifiedBy field
            var currentUserIdStr = User.FindFirst("user_id")?.Value;
            // Same parsing rule as in UpdateNotebook: a non-GUID "user_id" claim ends as a 500.
            var currentUserId = currentUserIdStr != null ? Guid.Parse(currentUserIdStr) : (Guid?)null;

            // Use the block reorder service to handle the reordering
            var blockReorderService = new BlockReorderService(_dbService);
            var response = blockReorderService.ReorderBlocks(notebookId, request.BlockIds, currentUserId);

            return Ok(response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    /// <summary>
    /// Gets the current block order for a notebook.
    /// GET /api/{tenantId}/{projectId}/notebook/{notebookId}/blocks/order
    ///
    /// Returns the current order of blocks in the notebook.
    /// </summary>
    /// <param name="tenantId">GUID of tenant.</param>
    /// <param name="projectId">GUID of project.</param>
    /// <param name="notebookId">GUID of the notebook.</param>
    /// <returns>Result containing ReorderBlocksResponse with current order.</returns>
    [HttpGet("{notebookId:guid}/blocks/order")]
    public ActionResult<ReorderBlocksResponse> GetBlockOrder(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromRoute] Guid notebookId)
    {
        var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
        if (!isAuthorized)
        {
            return Unauthorized(errorMessage);
        }

        try
        {
            // Verify the notebook exists
            var notebook = _notebookService.FindNotebookById(notebookId);
            if (notebook == null)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Verify the notebook's investigation belongs to this project
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new
                {
                    Message = "Notebook not found",
                    NotebookId = notebookId
                });
            }

            // Use the block reorder service to get current order
            var blockReorderService = new BlockReorderService(_dbService);
            var currentOrder = blockReorderService.GetCurrentBlockOrder(notebookId);

            var response = new ReorderBlocksResponse
            {
                NotebookId = notebookId,
                BlockCount = currentOrder.Count,
                BlockOrder = currentOrder
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
            return StatusCode(500, "An internal server error occurred.");
        }
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Maps a block type ID to a human-readable name.
    /// </summary>
    private static string MapBlockTypeIdToName(int blocktypeId)
    {
        // Must stay the inverse of the name-to-ID switch in CreateNotebookBlock for the shared
        // IDs; the enrichment IDs 100 to 104 can be read here but cannot be created through that
        // endpoint.
        return blocktypeId switch
        {
            1 => "Filter",
            2 => "Calculator",
            4 => "Opportunity",
            5 => "Insight",
            3 => "Dashboard",
            7 => "Alert",
            100 => "EnrichmentCleanUp",
            101 => "EnrichmentAttributes",
            102 => "EnrichmentActivities",
            103 => "EnrichmentConformance",
            104 => "EnrichmentPerformance",
            _ => "Unknown"
        };
    }

    #endregion

}
