using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.EntityFrameworkCore;
using valdetor.Studio.Api.Dto.Block;
using valdetor.Studio.Api.Dto.Common;
using valdetor.Studio.Api.Dto.EnrichmentBlock;
using valdetor.Studio.Api.Helpers;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Shared.Services;
using valdetor.Studio.Website.Services;
using valdetor.BlockViews;
using valdetor.Blocks.Attributes;
using valdetor.Studio.Types;
using valdetor.Engine.Project;
using valdetor.Studio.TenantCache;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// Every action takes tenantId and projectId from this route and passes both to
    /// AuthenticationHelper before it does anything else, so any new action here must run the same
    /// check first.
    /// </summary>
    [Route("api/{tenantId}/{projectId}/[controller]")]
    [RequestSizeLimit(1073741824)]  // 1GB limit for large dataset uploads
    public class BlockController : valdetor.Studio.Api.Controllers.PublicApiControllerBase
    {
        private readonly ValdetorDbService _dbService;
        private readonly BlockService _blockService;
        private readonly ValdetorViewFactory _viewFactory;
        private readonly EnrichmentOperatorService _enrichmentOperatorService;

        /// <summary>
        /// All four dependencies are required. Constructing the controller throws
        /// ArgumentNullException if any of them is missing, rather than failing later inside an
        /// action.
        /// </summary>
        public BlockController(
            ValdetorDbService dbService,
            BlockService blockService,
            ValdetorViewFactory viewFactory,
            EnrichmentOperatorService enrichmentOperatorService)
        {
            ArgumentNullException.ThrowIfNull(dbService);
            ArgumentNullException.ThrowIfNull(blockService);
            ArgumentNullException.ThrowIfNull(viewFactory);
            ArgumentNullException.ThrowIfNull(enrichmentOperatorService);

            _dbService = dbService;
            // The database service gets full permissions for the whole request, so the only
            // per-request access gate in this controller is the IsAuthorizedToAccessTheArea call
            // at the top of each action.
            _dbService.InitFullPermissions(null);  // Enable all permissions including SafetyWrite
            _blockService = blockService;
            _viewFactory = viewFactory;
            _enrichmentOperatorService = enrichmentOperatorService;
        }

        /// <summary>
        /// Simple unauthorized endpoint to verify API access with API key.
        /// </summary>
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            // This action is marked AllowAnonymous and does no tenant check, so it answers even
            // without credentials. It never reads the route ids.
            return Ok("Ping Successful");
        }

        /// <summary>
        /// Simple ping endpoint to verify API access with API key.
        /// </summary>
        /// <param name="tenantId">The tenant ID from the route.</param>
        /// <param name="projectId">The project ID from the route.</param>
        /// <returns>A simple ping response with tenant ID.</returns>
        [HttpGet("ping")]
        public ActionResult<string> Ping(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            // This is reached only after the tenant and project check succeeds, so the echoed
            // tenant id confirms that the key is valid for this area.
            return Ok($"Ping Successful (tenant id: {tenantId})");
        }


        /// <summary>
        /// Get a block by ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID.</param>
        /// <returns>Block details.</returns>
        [HttpGet("{blockId}")]
        public ActionResult<BlockReturn> GetBlock(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // The block is found by id alone. It is tied to the requested project only by the
                // notebook and investigation lookups that follow.
                TblBlock? block = _blockService.GetBlockById(blockId);
                if (block == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(block.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                // A missing notebook, a missing investigation and a block in another project all
                // return the same 404 body. A caller therefore cannot tell a block in a foreign
                // project from one that does not exist, and new checks here should keep that
                // identical response.
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Get last execution info
                var (dateExecuted, status) = _blockService.GetLastExecutionInfo(blockId);

                // Map to return DTO
                var returnObject = new BlockReturn
                {
                    BlockId = block.BlockId,
                    NotebookId = block.NotebookId,
                    BlockType = _blockService.GetBlockTypeName(block.BlocktypeId),
                    BlockTitle = block.BlockTitle,
                    BlockDescription = block.BlockDescription,
                    BlockOrder = 0,
                    Configuration = block.BlockSettings,
                    IsDisabled = block.Disabled,
                    DateCreated = block.DateCreated,
                    DateModified = block.DateModified,
                    CreatedBy = block.CreatedBy,
                    ModifiedBy = block.ModifiedBy,
                    LastExecutionDate = dateExecuted,
                    LastExecutionStatus = status,
                    ExecutionCount = _blockService.GetExecutionCount(blockId)
                };

                return Ok(returnObject);
            }
            catch (Exception ex)
            {
                // Every failure is logged with its exception but returns a generic 500 with no
                // details, so the client never sees internal messages.
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Update a block by ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID.</param>
        /// <param name="request">Block update parameters with optional DateModified for optimistic locking.</param>
        /// <returns>Updated block details.</returns>
        [HttpPut("{blockId}")]
        [ProducesResponseType(typeof(BlockReturn), 200)]
        [ProducesResponseType(typeof(ConflictResponse), 409)]
        public async Task<ActionResult<BlockReturn>> UpdateBlock(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId,
            [FromBody] UpdateBlockRequest request)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                TblBlock? existingBlock = _blockService.GetBlockById(blockId);
                if (existingBlock == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(existingBlock.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Optimistic locking check: if DateModified provided, verify it matches
                if (request.DateModified.HasValue && existingBlock.DateModified != request.DateModified.Value)
                {
                    Log.Warning($"API: Optimistic lock conflict for block {blockId}. " +
                        $"Client has: {request.DateModified}, Server has: {existingBlock.DateModified}");

                    // The 409 body includes the server's current DateModified and who modified it.
                    // With these, a client can refetch the block and retry with the value it just
                    // received.
                    return Conflict(new ConflictResponse
                    {
                        Error = "CONFLICT",
                        Message = "Block was modified by another user since you last fetched it",
                        YourDateModified = request.DateModified,
                        CurrentDateModified = existingBlock.DateModified,
                        ModifiedBy = existingBlock.ModifiedBy,
                        Resolution = $"GET /api/{tenantId}/{projectId}/block/{blockId} to fetch current state, then retry"
                    });
                }

                // Load project into cache before update (consistent with other mutations)
                var valdetorProject = await ValdetorCache.LoadProjectForApi(projectId, User, false);
                // A failed cache load is only logged, and the update still goes ahead against the
                // database.
                if (valdetorProject == null)
                {
                    Log.Warning($"API: Could not load project {projectId} into cache for block update");
                }

                // Get user ID from JWT claims
                var userIdString = User.FindFirst("user_id")?.Value;
                // A missing user_id claim gives a null userId. A claim that is present but not a
                // valid GUID makes Guid.Parse throw a FormatException, which the catch below turns
                // into a 500.
                Guid? userId = userIdString != null ? Guid.Parse(userIdString) : null;

                // Update the block
                var updatedBlock = _blockService.UpdateBlock(
                    blockId,
                    request.BlockTitle,
                    request.BlockDescription,
                    null, // BlocktypeId cannot be changed
                    request.IsDisabled,
                    userId,
                    request.Configuration);

                // A null result from the service becomes a 400, not a 404, because the block was
                // found just above.
                if (updatedBlock == null)
                {
                    return BadRequest("Failed to update block.");
                }

                // Get last execution info
                var (dateExecuted, status) = _blockService.GetLastExecutionInfo(blockId);

                // Map to return DTO
                var returnObject = new BlockReturn
                {
                    BlockId = updatedBlock.BlockId,
                    NotebookId = updatedBlock.NotebookId,
                    BlockType = _blockService.GetBlockTypeName(updatedBlock.BlocktypeId),
                    BlockTitle = updatedBlock.BlockTitle,
                    BlockDescription = updatedBlock.BlockDescription,
                    BlockOrder = 0,
                    Configuration = updatedBlock.BlockSettings,
                    IsDisabled = updatedBlock.Disabled,
                    DateCreated = updatedBlock.DateCreated,
                    DateModified = updatedBlock.DateModified,
                    CreatedBy = updatedBlock.CreatedBy,
                    ModifiedBy = updatedBlock.ModifiedBy,
                    LastExecutionDate = dateExecuted,
                    LastExecutionStatus = status,
                    ExecutionCount = _blockService.GetExecutionCount(blockId)
                };

                return Ok(returnObject);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Delete a block by ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID to delete.</param>
        /// <returns>No content on success.</returns>
        [HttpDelete("{blockId}")]
        public async Task<ActionResult> DeleteBlock(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                TblBlock? existingBlock = _blockService.GetBlockById(blockId);
                if (existingBlock == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(existingBlock.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Load project into cache before delete (consistent with other mutations)
                var valdetorProject = await ValdetorCache.LoadProjectForApi(projectId, User, false);
                if (valdetorProject == null)
                {
                    Log.Warning($"API: Could not load project {projectId} into cache for block delete");
                }

                // Delete the block (includes layout cleanup)
                bool deleted = _blockService.DeleteBlock(blockId);
                if (!deleted)
                {
                    return BadRequest("Failed to delete block.");
                }

                // The notebook id logged here comes from the lookup done before the delete,
                // because the block row no longer exists at this point.
                Log.Information($"API: Deleted block {blockId} from notebook {notebook.NotebookId}");

                return NoContent();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Move a block to a new position in the notebook.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID to move.</param>
        /// <param name="request">Move request with Position ("first" or null) or InsertAfterBlockId.</param>
        /// <returns>Move response with new order and affected blocks.</returns>
        [HttpPut("{blockId}/move")]
        public async Task<ActionResult<MoveBlockResponse>> MoveBlock(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId,
            [FromBody] MoveBlockRequest request)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                TblBlock? existingBlock = _blockService.GetBlockById(blockId);
                if (existingBlock == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(existingBlock.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Validate request has either position or insert after
                if (string.IsNullOrEmpty(request.Position) && !request.InsertAfterBlockId.HasValue)
                {
                    return BadRequest(new { Error = "Either Position or InsertAfterBlockId must be specified" });
                }

                // Load project into cache before move (consistent with other mutations)
                var valdetorProject = await ValdetorCache.LoadProjectForApi(projectId, User, false);
                if (valdetorProject == null)
                {
                    Log.Warning($"API: Could not load project {projectId} into cache for block move");
                }

                // Get user ID from JWT claims
                var userIdString = User.FindFirst("user_id")?.Value;
                // The same user_id parsing rule applies as in UpdateBlock: a missing claim gives
                // null, and a claim that is not a GUID gives a 500.
                Guid? userId = userIdString != null ? Guid.Parse(userIdString) : null;

                // Perform the move
                var reorderService = new BlockReorderService(_dbService);
                // Position and InsertAfterBlockId are both passed through. The reorder service
                // decides which one takes effect when both are set.
                var response = reorderService.MoveBlock(
                    blockId,
                    request.Position,
                    request.InsertAfterBlockId,
                    userId
                );

                // A null response from the reorder service is reported as a 400. The controller
                // has no finer reason to give.
                if (response == null)
                {
                    return BadRequest(new { Error = "Failed to move block" });
                }

                // When Position is null, the log shows "after <id>" instead. An empty Position
                // string is logged as empty and does not fall back.
                Log.Information($"API: Moved block {blockId} to position {request.Position ?? $"after {request.InsertAfterBlockId}"}");

                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Execute a block by ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID.</param>
        /// <param name="request">Execute block parameters.</param>
        /// <returns>Execution result.</returns>
        [HttpPost("{blockId}/execute")]
        public ActionResult<ExecuteBlockReturn> ExecuteBlock(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId,
            [FromBody] ExecuteBlockRequest request)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                TblBlock? block = _blockService.GetBlockById(blockId);
                if (block == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(block.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Get user ID from JWT claims
                var userIdString = User.FindFirst("user_id")?.Value;
                // The same user_id parsing rule applies: a missing claim gives null, and a
                // malformed claim gives a 500.
                Guid? userId = userIdString != null ? Guid.Parse(userIdString) : null;

                // Execute the block (queues it for execution)
                var executionId = _blockService.ExecuteBlock(
                    blockId,
                    request?.Parameters,
                    userId);

                // Return queued response
                var returnObject = new ExecuteBlockReturn
                {
                    BlockId = blockId,
                    ExecutionId = executionId,
                    Status = "Queued",
                    DateQueued = DateTime.UtcNow,
                    DateStarted = null,
                    DateEnded = null,
                    Result = null,
                    ErrorMessage = null,
                    Message = "Block execution has been queued"
                };

                // The 202 status signals that the work is still pending, so clients must not treat
                // Status "Queued" as completion.
                return Accepted(returnObject);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get execution results for a block.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID.</param>
        /// <returns>Block execution history and results.</returns>
        [HttpGet("{blockId}/results")]
        public ActionResult<object> GetBlockResults(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                TblBlock? block = _blockService.GetBlockById(blockId);
                if (block == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(block.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Note: Execution history tracking would be needed for this feature
                // For now, return a placeholder indicating this is not implemented
                return Ok(new
                {
                    BlockId = blockId,
                    Message = "Block execution history not yet implemented",
                    Results = new object[0]
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get block output data (cases/events CSV) for a Block source.
        /// This is the Block equivalent of OpenDataFile for Notebook source.
        /// Note: Block output data is stored separately from SourceGetData cache.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockId">The block ID.</param>
        /// <returns>Block output data as CSV or 404 if not found.</returns>
        [HttpGet("{blockId}/output-data")]
        public ActionResult<object> GetBlockOutputData(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid blockId)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                TblBlock? block = _blockService.GetBlockById(blockId);
                if (block == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Verify block belongs to project
                var notebook = _dbService.Database.Notebooks.Find(block.NotebookId);
                if (notebook == null)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
                if (investigation == null || investigation.ProjectId != projectId)
                {
                    return NotFound(new { Error = "Block not found", BlockId = blockId });
                }

                // Return 501 Not Implemented with guidance
                return StatusCode(501, new
                {
                    Error = "Block output data retrieval not implemented via database API",
                    BlockId = blockId,
                    Help = "To retrieve block output data, use the ExecutionController workflow: 1. Load project into cache via ProjectController.LoadProject, 2. Execute notebook via ExecutionController.ExecuteNotebook, 3. Retrieve results via ExecutionController.GetNotebookResults",
                    RelatedEndpoint = $"GET /api/{tenantId}/{projectId}/execution/notebook/{notebook.NotebookId}/results"
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get all available block types (unified across Filter, Calculator, and Enrichment).
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="includeSchemas">Whether to include parameter schemas in response.</param>
        /// <returns>Complete list of block types grouped by type.</returns>
        [HttpGet("types/all")]
        public ActionResult<BlockTypeListReturn> GetAllBlockTypesUnified(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] bool includeSchemas = false)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // Each category is collected twice: once in a flat list for sorting and once keyed
                // by block kind. Both come from the same three sources, so TotalCount always
                // equals the sum of the group sizes.
                var allBlockTypes = new List<BlockTypeReturn>();
                var byCategory = new Dictionary<string, List<BlockTypeReturn>>();

                // 1. Get Filter operators (EBlockType.FilterBlockType)
                var filters = _viewFactory.ViewMapperList
                    .Where(m => m.BlockType == EBlockType.FilterBlockType && !m.Hidden)
                    .Select(MapToBlockTypeDto)
                    .ToList();

                // A kind with no visible operators gets no key in ByBlockCategory at all, rather
                // than an empty list. Clients must therefore handle missing keys.
                if (filters.Any())
                {
                    byCategory["Filter"] = filters;
                    allBlockTypes.AddRange(filters);
                }

                // 2. Get Calculator operators (EBlockType.CalculatorBlockType)
                var calculators = _viewFactory.ViewMapperList
                    .Where(m => m.BlockType == EBlockType.CalculatorBlockType && !m.Hidden)
                    .Select(MapToBlockTypeDto)
                    .ToList();

                if (calculators.Any())
                {
                    byCategory["Calculator"] = calculators;
                    allBlockTypes.AddRange(calculators);
                }

                // 3. Get Enrichment operators
                var enrichmentResult = _enrichmentOperatorService.GetAllOperators();
                // Enrichment operators come from their own service, not from the view mappers. The
                // Hidden filter therefore does not apply to them, and they never pass through
                // MapToBlockTypeDto.
                var enrichmentBlockTypes = enrichmentResult.Operators
                    .Select(e => new BlockTypeReturn
                    {
                        OperatorName = e.OperatorName,
                        DisplayName = e.DisplayName,
                        Description = e.Description,
                        Category = e.Category ?? e.BlockType,
                        BlockType = "Enrichment",
                        DocumentationUrl = null,
                        UsageFrequency = 0,
                        ExcludeFromOrFilter = true, // Enrichment blocks create new columns, can't be OR-ed
                        AutoTitleEnabled = false,
                        RenderDisplayType = BlockRenderDimensions.GetDisplayType(e.OperatorName).ToString()
                    })
                    .ToList();

                if (enrichmentBlockTypes.Any())
                {
                    byCategory["Enrichment"] = enrichmentBlockTypes;
                    allBlockTypes.AddRange(enrichmentBlockTypes);
                }

                // Get unique categories
                var categories = allBlockTypes
                    .Select(b => b.Category ?? "Other")
                    .Distinct()
                    .OrderBy(c => c)
                    .ToList();

                // Sort all block types by BlockType, Category, then DisplayName
                var sortedAllBlockTypes = allBlockTypes
                    .OrderBy(b => b.BlockType)
                    .ThenBy(b => b.Category)
                    .ThenBy(b => b.DisplayName)
                    .ToList();

                // Unlike the per-kind endpoints, this response also fills ByBlockCategory.
                var returnObject = new BlockTypeListReturn
                {
                    BlockTypes = sortedAllBlockTypes,
                    Categories = categories,
                    TotalCount = sortedAllBlockTypes.Count,
                    ByBlockCategory = byCategory
                };

                return Ok(returnObject);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get available filter operators (EBlockType.FilterBlockType).
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="category">Optional category filter.</param>
        /// <returns>List of available filter operators.</returns>
        [HttpGet("types/filters")]
        public ActionResult<BlockTypeListReturn> GetAvailableFilters(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] string? category = null)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // Get filters from view mappers (UI metadata)
                var mappers = _viewFactory.ViewMapperList
                    .Where(m => m.BlockType == EBlockType.FilterBlockType && !m.Hidden)
                    .ToList();

                // Filter by category if specified
                if (!string.IsNullOrWhiteSpace(category))
                {
                    // Matching ignores case. Mappers with a null Category never match, so asking
                    // for "Other" returns none even though "Other" is listed as a category.
                    mappers = mappers.Where(f => f.Category?.Equals(category, StringComparison.OrdinalIgnoreCase) ?? false).ToList();
                }

                // Get unique categories
                var categories = mappers
                    .Select(f => f.Category ?? "Other")
                    .Distinct()
                    .OrderBy(c => c)
                    .ToList();

                // The sort runs on the mappers before mapping, and uses the raw Category (null
                // first), then DisplayName.
                var blockTypes = mappers
                    .OrderBy(f => f.Category)
                    .ThenBy(f => f.DisplayName)
                    .Select(MapToBlockTypeDto)
                    .ToList();

                var returnObject = new BlockTypeListReturn
                {
                    BlockTypes = blockTypes,
                    Categories = categories,
                    TotalCount = blockTypes.Count
                };

                return Ok(returnObject);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get available calculator operators (EBlockType.CalculatorBlockType).
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="category">Optional category filter.</param>
        /// <returns>List of available calculator operators.</returns>
        [HttpGet("types/calculators")]
        public ActionResult<BlockTypeListReturn> GetAvailableCalculators(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] string? category = null)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // Get calculators from view mappers (UI metadata)
                var mappers = _viewFactory.ViewMapperList
                    .Where(m => m.BlockType == EBlockType.CalculatorBlockType && !m.Hidden)
                    .ToList();

                // Filter by category if specified
                if (!string.IsNullOrWhiteSpace(category))
                {
                    // Matching ignores case and null categories never match, the same as in
                    // GetAvailableFilters.
                    mappers = mappers.Where(c => c.Category?.Equals(category, StringComparison.OrdinalIgnoreCase) ?? false).ToList();
                }

                // Get unique categories
                var categories = mappers
                    .Select(c => c.Category ?? "Other")
                    .Distinct()
                    .OrderBy(c => c)
                    .ToList();

                // The ordering is the same as for filters: raw Category with null first, then
                // DisplayName.
                var blockTypes = mappers
                    .OrderBy(c => c.Category)
                    .ThenBy(c => c.DisplayName)
                    .Select(MapToBlockTypeDto)
                    .ToList();

                var returnObject = new BlockTypeListReturn
                {
                    BlockTypes = blockTypes,
                    Categories = categories,
                    TotalCount = blockTypes.Count
                };

                return Ok(returnObject);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get all available block types.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="blockType">Optional filter by block type category (Filter, Calculator, Enrichment, etc).</param>
        /// <returns>List of available block types.</returns>
        [HttpGet("types")]
        public ActionResult<BlockTypeListReturn> GetAllBlockTypes(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] string? blockType = null)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // Get all operators from view mappers (UI metadata)
                var operators = _viewFactory.ViewMapperList.Where(m => !m.Hidden).ToList();

                // Filter by BlockType if specified
                if (!string.IsNullOrWhiteSpace(blockType))
                {
                    // Parse user input: "filter", "calculator", "enrichment", etc.
                    if (Enum.TryParse<EBlockType>((blockType + "BlockType"), true, out var parsedType))
                    {
                        operators = operators.Where(b => b.BlockType == parsedType).ToList();
                    }
                }

                // Get unique categories
                var categories = operators
                    .Select(b => b.Category ?? "Other")
                    .Distinct()
                    .OrderBy(c => c)
                    .ToList();

                // Kinds are sorted by the enum name string, not by the enum's numeric value.
                var blockTypes = operators
                    .OrderBy(b => b.BlockType.ToString())
                    .ThenBy(b => b.Category)
                    .ThenBy(b => b.DisplayName)
                    .Select(MapToBlockTypeDto)
                    .ToList();

                var returnObject = new BlockTypeListReturn
                {
                    BlockTypes = blockTypes,
                    Categories = categories,
                    TotalCount = blockTypes.Count
                };

                return Ok(returnObject);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get details for a specific block type.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="operatorName">The operator name.</param>
        /// <returns>Block type details including required parameters.</returns>
        [HttpGet("types/{operatorName}")]
        public ActionResult<BlockTypeReturn> GetBlockType(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] string operatorName)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // Find operator by name in view mappers
                var mapper = _viewFactory.ViewMapperList.FirstOrDefault(m => m.OperatorName?.Equals(operatorName, StringComparison.OrdinalIgnoreCase) ?? false);
                if (mapper == null)
                {
                    return NotFound(new { Error = $"Block type '{operatorName}' not found" });
                }

                return Ok(MapToBlockTypeDto(mapper));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'"); 
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Maps a ViewMapper directly to BlockTypeReturn DTO.
        /// </summary>
        private BlockTypeReturn MapToBlockTypeDto(ValdetorViewMapper mapper)
        {
            // Null names become empty strings so the DTO always carries non-null OperatorName and
            // DisplayName. Description and Category may stay null.
            var returnObject = new BlockTypeReturn
            {
                OperatorName = mapper.OperatorName ?? string.Empty,
                DisplayName = mapper.DisplayName ?? string.Empty,
                Description = mapper.Description,
                Category = mapper.Category,
                BlockType = mapper.BlockType.ToString().Replace("BlockType", ""),
                DocumentationUrl = mapper.Documentation,
                UsageFrequency = mapper.UsageFrequencyPercent,
                ExcludeFromOrFilter = mapper.ExcludeFromOrFilter,
                AutoTitleEnabled = mapper.AutoTitleEnabled
            };

            // Add documentation attribute info if available
            if (mapper.OperatorType != null)
            {
                // Any failure while reading attributes or display types is swallowed. The DTO is
                // still returned with whatever fields were already set, so documentation fields
                // may be partly filled.
                try
                {
                    // Passing false means only attributes declared on the operator type itself are
                    // read, not ones inherited from a base type.
                    var docAttribute = mapper.OperatorType.GetCustomAttribute<valdetor.Blocks.Attributes.OperatorDocumentationAttribute>(false);
                    if (docAttribute != null)
                    {
                        returnObject.UsageNotes = docAttribute.WhenToUse;
                        returnObject.RelatedBlocks = docAttribute.RelatedOperators?.ToList();
                        returnObject.CommonUseCases = docAttribute.CommonUseCases?.ToList();
                    }

                    // Add supported display types for calculators
                    if (mapper.BlockType == EBlockType.CalculatorBlockType)
                    {
                        // A schema service is created for each calculator mapped, so listing many
                        // calculators builds many instances.
                        var schemaService = new DisplayTypeSchemaService(_viewFactory);
                        returnObject.SupportedDisplayTypes = schemaService.GetSupportedDisplayTypes(mapper.OperatorName ?? string.Empty);
                    }
                }
                catch
                {
                    // Ignore errors getting documentation attributes
                }
            }

            // Add render display type for frontend block positioning
            returnObject.RenderDisplayType = BlockRenderDimensions.GetDisplayType(mapper.OperatorName).ToString();

            return returnObject;
        }

        /// <summary>
        /// Get the JSON schema for configuring an operator block.
        /// Returns a JSON Schema (draft-07) that defines all parameters for the operator.
        /// Use this schema to validate user input and generate configuration UIs.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="operatorName">Operator name (e.g., "Filter.CaseFilter", "Calculator.BoxPlot").</param>
        /// <returns>JSON Schema for operator configuration.</returns>
        [HttpGet("types/{operatorName}/schema")]
        public ActionResult<OperatorSchemaReturn> GetOperatorSchema(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] string operatorName)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                var schemaService = new OperatorSchemaService(_viewFactory);
                var schema = schemaService.GenerateSchema(operatorName);

                // A null schema means the operator name was not recognised, which is reported as a
                // 404.
                if (schema == null)
                {
                    return NotFound(new { Error = $"Operator '{operatorName}' not found" });
                }

                return Ok(schema);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, "An internal server error occurred.");
            }
        }

        /// <summary>
        /// Get JSON schemas for multiple operators in a single call.
        /// Efficient for prefetching schemas needed by a palette or modal.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="request">Request containing list of operator names.</param>
        /// <returns>Dictionary of operator names to their JSON schemas.</returns>
        [HttpPost("types/schemas")]
        public ActionResult<BatchSchemaReturn> GetOperatorSchemasBatch(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromBody] BatchSchemaRequest request)
        {
            // Check API key authorization
            var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authCheck.IsAuthorized)
            {
                return Unauthorized(authCheck.ErrorMessage);
            }

            try
            {
                // A missing list and an empty list are both rejected before any schema work
                // starts.
                if (request.OperatorNames == null || request.OperatorNames.Count == 0)
                {
                    return BadRequest(new { Error = "OperatorNames is required and must contain at least one operator name" });
                }

                // The request is capped at 50 names, so one call cannot generate an unbounded
                // number of schemas. Exactly 50 names is still accepted.
                if (request.OperatorNames.Count > 50)
                {
                    return BadRequest(new { Error = "Maximum of 50 operator names per request" });
                }

                var schemaService = new OperatorSchemaService(_viewFactory);
                // Handling of duplicate or unknown names is left to GenerateBatchSchemas. This
                // action does not remove duplicates or reject any individual names.
                var result = schemaService.GenerateBatchSchemas(request.OperatorNames);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An exception occurred in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, "An internal server error occurred.");
            }
        }
    }
}
