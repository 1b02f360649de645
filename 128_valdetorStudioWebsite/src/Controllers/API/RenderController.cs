/*
 * Turns blocks, dashboards and notebooks into base64-encoded PNG images for HTTP callers by
 * handing them to IBlockImageRendererService. Every render action runs the same steps in the same
 * order: check that the caller may access the tenant and project, load the target and confirm it
 * belongs to the route's project, settle the image size, call the renderer, then copy the result
 * into a response object. An id that exists but sits under another project returns 404, just like
 * an id that does not exist. A null result from the renderer, or any exception thrown after the
 * authorization check, becomes a 500 response with Success set to false.
 */
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Helpers;
using valdetor.DatabaseRepository;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using valdetor.Studio.Website.Services;

namespace valdetor.Studio.Website.Controllers.API;

/// <summary>
/// API controller for rendering blocks and dashboards as images.
/// Provides headless rendering capabilities for visualization without browser interaction.
/// </summary>
[Route("api/{tenantId}/{projectId}/[controller]")]
[RequestSizeLimit(100 * 1024 * 1024)]  // 100MB for large render responses
public class RenderController : PublicApiControllerBase
{
    /// <summary>
    /// Shared by every action for both the authorization check and the entity lookups. It is
    /// configured once in the constructor rather than per request.
    /// </summary>
    private readonly ValdetorDbService _dbService;
    /// <summary>
    /// Produces the actual image payloads. Its IsReady flag is the only renderer state that Ping
    /// reports.
    /// </summary>
    private readonly IBlockImageRendererService _rendererService;

    public RenderController(
        ValdetorDbService dbService,
        IBlockImageRendererService rendererService)
    {
        // Rejecting null here makes a missing dependency fail when the controller is built,
        // instead of as a NullReferenceException inside an action.
        ArgumentNullException.ThrowIfNull(dbService);
        ArgumentNullException.ThrowIfNull(rendererService);

        _dbService = dbService;
        // Runs once per controller instance, before any action reads through _dbService. Access
        // control per request comes from the AuthenticationHelper check and the project
        // comparisons inside each action, not from this call.
        _dbService.InitFullPermissions(null);
        _rendererService = rendererService;
    }

    /// <summary>
    /// Render a block to a base64-encoded PNG image.
    /// </summary>
    /// <param name="tenantId">The tenant ID from the URL route.</param>
    /// <param name="projectId">The project ID from the URL route.</param>
    /// <param name="request">The render request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A response containing the base64-encoded PNG image.</returns>
    [HttpPost("block")]
    [ProducesResponseType(typeof(RenderBlockResponse), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<RenderBlockResponse>> RenderBlock(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromBody] RenderBlockRequest request,
        CancellationToken cancellationToken = default)
    {
        // Validate authentication
        var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(
            _dbService,
            User,
            tenantId,
            projectId);

        // The authorization check runs before the try block. An exception thrown by the helper is
        // therefore not turned into the RenderBlockResponse 500 body below.
        if (!authCheck.IsAuthorized)
        {
            // The 401 body is the helper's plain error message, not a RenderBlockResponse, so
            // callers must not expect the JSON shape here.
            return Unauthorized(authCheck.ErrorMessage);
        }

        // Everything from the lookups to the render is inside this try. Any exception lands in the
        // catch below and becomes a 500 with the exception message in Details.
        try
        {
            // Validate block exists
            var block = _dbService.Database.Blocks.Find(request.BlockId);
            // Find looks the block up by primary key. A missing block gives 404 with the requested
            // BlockId echoed back.
            if (block == null)
            {
                return NotFound(new RenderBlockResponse
                {
                    Success = false,
                    Error = "Block not found",
                    BlockId = request.BlockId
                });
            }

            // Get the notebook to validate ownership
            var notebook = _dbService.Database.Notebooks.Find(block.NotebookId);
            // A block whose notebook is missing reports the same "Block not found" text as a
            // missing block, so the caller cannot tell the two cases apart.
            if (notebook == null)
            {
                return NotFound(new RenderBlockResponse
                {
                    Success = false,
                    Error = "Block not found",
                    BlockId = request.BlockId
                });
            }

            // Get the investigation to validate project ownership
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            // This check ties the block to the route's project through notebook and investigation.
            // Example: a block whose investigation has ProjectId A, requested with projectId B in
            // the URL, returns 404 with the ownership message rather than rendering.
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new RenderBlockResponse
                {
                    Success = false,
                    Error = "Block does not belong to the specified project",
                    BlockId = request.BlockId
                });
            }

            // Validate render dimensions
            int renderWidth;
            int renderHeight;
            // GetDimensions derives the final width and height from the block's operator name and
            // the optional requested values. Any ArgumentException it throws is returned as a 400
            // carrying the exception's message. Because this runs before the display-type check, a
            // rejected size gives 400 even for a block that would also fail that check.
            try
            {
                (renderWidth, renderHeight) = BlockRenderDimensions.GetDimensions(
                    block.BlockOperatorName, request.Width, request.Height);
            }
            catch (ArgumentException ex)
            {
                return BadRequest(new RenderBlockResponse
                {
                    Success = false,
                    Error = ex.Message,
                    BlockId = request.BlockId
                });
            }

            // Validate the block is Graphical (unless ForceRender is set)
            var displayType = BlockRenderDimensions.GetDisplayType(block.BlockOperatorName);
            // Only blocks that BlockRenderDimensions classifies as Graphical are rendered unless
            // the caller sets ForceRender. Example: a block classified as Data with forceRender
            // false gets a 400 that names the operator and display type. The same block with
            // forceRender true continues to the renderer.
            if (displayType != BlockDisplayType.Graphical && !request.ForceRender)
            {
                Log.Information("[RenderController] Rejected render request for non-graphical block {BlockId} ({Operator}, {DisplayType})",
                    request.BlockId, block.BlockOperatorName, displayType);

                return BadRequest(new RenderBlockResponse
                {
                    Success = false,
                    Error = $"Block type '{block.BlockOperatorName}' is {displayType}, not Graphical. " +
                            "Image rendering is designed for charts, process maps, and visual content. " +
                            "For data tables and single values, use the data API (valdetor_get_block_results) instead. " +
                            "Set forceRender=true to override this check.",
                    BlockId = request.BlockId,
                    OperatorName = block.BlockOperatorName,
                    DisplayType = displayType.ToString()
                });
            }

            // The logged size is the resolved one from GetDimensions, which may differ from the
            // Width and Height the caller sent.
            Log.Information("[RenderController] Rendering block {BlockId} ({Operator}) at {Width}x{Height}",
                request.BlockId, block.BlockOperatorName, renderWidth, renderHeight);

            // Render the block
            var result = await _rendererService.RenderBlockAsync(
                tenantId,
                projectId,
                request.BlockId,
                renderWidth,
                renderHeight,
                cancellationToken);

            // A null result means the renderer failed without throwing. The caller gets a fixed
            // 500 message, and the detail is only in the server log.
            if (result == null)
            {
                Log.Warning("[RenderController] Failed to render block {BlockId}", request.BlockId);
                return StatusCode(500, new RenderBlockResponse
                {
                    Success = false,
                    Error = "Failed to render block",
                    Details = "The block could not be rendered. Check server logs for details.",
                    BlockId = request.BlockId
                });
            }

            Log.Information("[RenderController] Successfully rendered block {BlockId}: {SizeBytes} bytes",
                request.BlockId, result.SizeBytes);

            // The image fields come from the renderer result. OperatorName and DisplayType come
            // from the block lookup and the local classification, because the result does not
            // supply them.
            return Ok(new RenderBlockResponse
            {
                Success = true,
                ImageBase64 = result.ImageBase64,
                Width = result.Width,
                Height = result.Height,
                ContentType = result.ContentType,
                BlockId = result.BlockId,
                OperatorName = block.BlockOperatorName,
                SizeBytes = result.SizeBytes,
                DisplayType = displayType.ToString()
            });
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, but only ex.Message is sent to the caller, in
            // Details.
            Log.Error(ex, "[RenderController] Error rendering block {BlockId}", request.BlockId);
            return StatusCode(500, new RenderBlockResponse
            {
                Success = false,
                Error = "Internal server error",
                Details = ex.Message,
                BlockId = request.BlockId
            });
        }
    }

    /// <summary>
    /// Render a dashboard to a base64-encoded PNG image.
    /// </summary>
    /// <param name="tenantId">The tenant ID from the URL route.</param>
    /// <param name="projectId">The project ID from the URL route.</param>
    /// <param name="request">The render request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A response containing the base64-encoded PNG image.</returns>
    [HttpPost("dashboard")]
    [ProducesResponseType(typeof(RenderDashboardResponse), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<RenderDashboardResponse>> RenderDashboard(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromBody] RenderDashboardRequest request,
        CancellationToken cancellationToken = default)
    {
        // Validate authentication
        var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(
            _dbService,
            User,
            tenantId,
            projectId);

        // Same authorization step as in RenderBlock. It also runs outside the try, and a failure
        // returns a plain-text 401.
        if (!authCheck.IsAuthorized)
        {
            return Unauthorized(authCheck.ErrorMessage);
        }

        try
        {
            // Validate dashboard exists
            var dashboard = _dbService.Database.Dashboards.Find(request.DashboardId);
            // Dashboards carry ProjectId directly, so one lookup is enough to check ownership.
            // Blocks and notebooks instead need the chain through their investigation.
            if (dashboard == null)
            {
                return NotFound(new RenderDashboardResponse
                {
                    Success = false,
                    Error = "Dashboard not found",
                    DashboardId = request.DashboardId
                });
            }

            // Verify dashboard belongs to the project
            if (dashboard.ProjectId != projectId)
            {
                // A dashboard from another project is reported as 404, not 403, matching how the
                // block and notebook actions treat ownership mismatches.
                return NotFound(new RenderDashboardResponse
                {
                    Success = false,
                    Error = "Dashboard does not belong to the specified project",
                    DashboardId = request.DashboardId
                });
            }

            // Each missing dimension falls back to its own default on its own. Example: Width 1280
            // with Height omitted renders at 1280x1080. Unlike the block path, these values are
            // not validated here and go straight to the renderer.
            var width = request.Width ?? 1920;
            var height = request.Height ?? 1080;

            Log.Information("[RenderController] Rendering dashboard {DashboardId} ({Name}) at {Width}x{Height}",
                request.DashboardId, dashboard.Name, width, height);

            // Render the dashboard
            var result = await _rendererService.RenderDashboardAsync(
                tenantId,
                projectId,
                request.DashboardId,
                width,
                height,
                cancellationToken);

            // A null result means the renderer failed without throwing. The caller gets a fixed
            // 500 message, and the detail is only in the server log.
            if (result == null)
            {
                Log.Warning("[RenderController] Failed to render dashboard {DashboardId}", request.DashboardId);
                return StatusCode(500, new RenderDashboardResponse
                {
                    Success = false,
                    Error = "Failed to render dashboard",
                    Details = "The dashboard could not be rendered. Check server logs for details.",
                    DashboardId = request.DashboardId
                });
            }

            // PanelCount comes from the renderer result, not from the dashboard record.
            Log.Information("[RenderController] Successfully rendered dashboard {DashboardId}: {SizeBytes} bytes, {PanelCount} panels",
                request.DashboardId, result.SizeBytes, result.PanelCount);

            // DashboardName is taken from the database record loaded above. The other fields all
            // come from the render result.
            return Ok(new RenderDashboardResponse
            {
                Success = true,
                ImageBase64 = result.ImageBase64,
                Width = result.Width,
                Height = result.Height,
                ContentType = result.ContentType,
                DashboardId = result.DashboardId,
                DashboardName = dashboard.Name,
                SizeBytes = result.SizeBytes,
                PanelCount = result.PanelCount
            });
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, but only ex.Message is sent to the caller, in
            // Details.
            Log.Error(ex, "[RenderController] Error rendering dashboard {DashboardId}", request.DashboardId);
            return StatusCode(500, new RenderDashboardResponse
            {
                Success = false,
                Error = "Internal server error",
                Details = ex.Message,
                DashboardId = request.DashboardId
            });
        }
    }

    /// <summary>
    /// Render a notebook with its blocks to base64-encoded PNG images.
    /// </summary>
    /// <param name="tenantId">The tenant ID from the URL route.</param>
    /// <param name="projectId">The project ID from the URL route.</param>
    /// <param name="request">The render request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A response containing the base64-encoded PNG images for each block.</returns>
    [HttpPost("notebook")]
    [ProducesResponseType(typeof(RenderNotebookResponse), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<RenderNotebookResponse>> RenderNotebook(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId,
        [FromBody] RenderNotebookRequest request,
        CancellationToken cancellationToken = default)
    {
        // Validate authentication
        var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(
            _dbService,
            User,
            tenantId,
            projectId);

        // Same authorization step as the other actions. A failure returns a plain-text 401 before
        // any lookup runs.
        if (!authCheck.IsAuthorized)
        {
            return Unauthorized(authCheck.ErrorMessage);
        }

        try
        {
            // Validate notebook exists
            var notebook = _dbService.Database.Notebooks.Find(request.NotebookId);
            // A missing notebook gives 404 with the requested NotebookId echoed back.
            if (notebook == null)
            {
                return NotFound(new RenderNotebookResponse
                {
                    Success = false,
                    Error = "Notebook not found",
                    NotebookId = request.NotebookId
                });
            }

            // Get the investigation to validate project ownership
            var investigation = _dbService.Database.Investigations.Find(notebook.InvestigationId);
            // Notebook ownership is checked through its investigation, as in RenderBlock. A
            // missing investigation and a project mismatch both give the same 404.
            if (investigation == null || investigation.ProjectId != projectId)
            {
                return NotFound(new RenderNotebookResponse
                {
                    Success = false,
                    Error = "Notebook does not belong to the specified project",
                    NotebookId = request.NotebookId
                });
            }

            // The defaults apply to each block image, not to the whole notebook. Example:
            // BlockWidth 1024 with BlockHeight omitted renders each block at 1024x600. No
            // display-type filter or size validation is applied here; IncludeBlocks is passed
            // through unchanged.
            var blockWidth = request.BlockWidth ?? 800;
            var blockHeight = request.BlockHeight ?? 600;

            Log.Information("[RenderController] Rendering notebook {NotebookId} ({Name}) with block dimensions {Width}x{Height}",
                request.NotebookId, notebook.Name, blockWidth, blockHeight);

            // Render the notebook
            var result = await _rendererService.RenderNotebookAsync(
                tenantId,
                projectId,
                request.NotebookId,
                request.IncludeBlocks,
                blockWidth,
                blockHeight,
                cancellationToken);

            // A null result means the whole notebook render failed without throwing. Partial
            // failures instead show up as SuccessfulBlocks being lower than TotalBlocks.
            if (result == null)
            {
                Log.Warning("[RenderController] Failed to render notebook {NotebookId}", request.NotebookId);
                return StatusCode(500, new RenderNotebookResponse
                {
                    Success = false,
                    Error = "Failed to render notebook",
                    Details = "The notebook could not be rendered. Check server logs for details.",
                    NotebookId = request.NotebookId
                });
            }

            // Logs how many blocks rendered out of the total. Example: 3/5 means two blocks have
            // no entry in BlockResults.
            Log.Information("[RenderController] Successfully rendered notebook {NotebookId}: {SuccessCount}/{TotalCount} blocks",
                request.NotebookId, result.SuccessfulBlocks, result.TotalBlocks);

            // BlockResults holds only the entries the renderer returned, each marked Success true.
            // OperatorName and DisplayType stay null on these entries because they are not copied
            // from the result.
            return Ok(new RenderNotebookResponse
            {
                Success = true,
                BlockResults = result.BlockResults.Select(b => new RenderBlockResponse
                {
                    Success = true,
                    ImageBase64 = b.ImageBase64,
                    Width = b.Width,
                    Height = b.Height,
                    ContentType = b.ContentType,
                    BlockId = b.BlockId,
                    SizeBytes = b.SizeBytes
                }).ToArray(),
                TotalBlocks = result.TotalBlocks,
                SuccessfulBlocks = result.SuccessfulBlocks,
                NotebookId = result.NotebookId,
                NotebookName = notebook.Name
            });
        }
        catch (Exception ex)
        {
            // The full exception goes to the log, but only ex.Message is sent to the caller, in
            // Details.
            Log.Error(ex, "[RenderController] Error rendering notebook {NotebookId}", request.NotebookId);
            return StatusCode(500, new RenderNotebookResponse
            {
                Success = false,
                Error = "Internal server error",
                Details = ex.Message,
                NotebookId = request.NotebookId
            });
        }
    }

    /// <summary>
    /// Check if the render API is accessible.
    /// </summary>
    /// <param name="tenantId">The tenant ID.</param>
    /// <param name="projectId">The project ID.</param>
    /// <returns>Success if authorized.</returns>
    [HttpGet("ping")]
    public ActionResult<object> Ping(
        [FromRoute] Guid tenantId,
        [FromRoute] Guid projectId)
    {
        // Validate authentication
        var authCheck = AuthenticationHelper.IsAuthorizedToAccessTheArea(
            _dbService,
            User,
            tenantId,
            projectId);

        // Ping uses the same tenant and project authorization as the render actions. A 200
        // therefore also confirms the caller's access to that area.
        if (!authCheck.IsAuthorized)
        {
            return Unauthorized(authCheck.ErrorMessage);
        }

        // The property names here are lowercase in the anonymous object. rendererReady reflects
        // the renderer's IsReady at the moment of the call, and no render is attempted.
        return Ok(new
        {
            success = true,
            message = "Render API is accessible",
            rendererReady = _rendererService.IsReady,
            tenantId = tenantId,
            projectId = projectId
        });
    }
}

/// <summary>
/// Request to render a block.
/// </summary>
public class RenderBlockRequest
{
    /// <summary>
    /// The ID of the block to render.
    /// </summary>
    public Guid BlockId { get; set; }

    /// <summary>
    /// Optional width in pixels. Null uses default/calculated width.
    /// </summary>
    public int? Width { get; set; }

    /// <summary>
    /// Optional height in pixels. Null uses default/calculated height.
    /// </summary>
    public int? Height { get; set; }

    /// <summary>
    /// If true, bypass the Graphical display-type precheck and render any block type.
    /// Default is false (guards against wasteful renders of non-visual blocks).
    /// </summary>
    public bool ForceRender { get; set; } = false;
}

/// <summary>
/// Response containing a rendered block image.
/// </summary>
public class RenderBlockResponse
{
    /// <summary>
    /// Whether the render was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Base64-encoded PNG image data.
    /// </summary>
    public string? ImageBase64 { get; set; }

    /// <summary>
    /// The content type of the image (always image/png).
    /// </summary>
    public string ContentType { get; set; } = "image/png";

    /// <summary>
    /// The width of the rendered image in pixels.
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// The height of the rendered image in pixels.
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// The ID of the rendered block.
    /// </summary>
    public Guid BlockId { get; set; }

    /// <summary>
    /// The operator name of the rendered block.
    /// </summary>
    public string? OperatorName { get; set; }

    /// <summary>
    /// The size of the PNG data in bytes.
    /// </summary>
    public int SizeBytes { get; set; }

    /// <summary>
    /// The block's display type (Data, Graphical, or Single).
    /// Only Graphical blocks are rendered by default.
    /// </summary>
    public string? DisplayType { get; set; }

    /// <summary>
    /// Error message if the render failed.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Additional error details.
    /// </summary>
    public string? Details { get; set; }
}

/// <summary>
/// Request to render a dashboard.
/// </summary>
public class RenderDashboardRequest
{
    /// <summary>
    /// The ID of the dashboard to render.
    /// </summary>
    public Guid DashboardId { get; set; }

    /// <summary>
    /// Optional width in pixels. Null uses default width of 1920.
    /// </summary>
    public int? Width { get; set; }

    /// <summary>
    /// Optional height in pixels. Null uses default height of 1080.
    /// </summary>
    public int? Height { get; set; }
}

/// <summary>
/// Response containing a rendered dashboard image.
/// </summary>
public class RenderDashboardResponse
{
    /// <summary>
    /// Whether the render was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Base64-encoded PNG image data.
    /// </summary>
    public string? ImageBase64 { get; set; }

    /// <summary>
    /// The content type of the image (always image/png).
    /// </summary>
    public string ContentType { get; set; } = "image/png";

    /// <summary>
    /// The width of the rendered image in pixels.
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// The height of the rendered image in pixels.
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// The ID of the rendered dashboard.
    /// </summary>
    public Guid DashboardId { get; set; }

    /// <summary>
    /// The name of the rendered dashboard.
    /// </summary>
    public string? DashboardName { get; set; }

    /// <summary>
    /// The size of the PNG data in bytes.
    /// </summary>
    public int SizeBytes { get; set; }

    /// <summary>
    /// Number of panels rendered in the dashboard.
    /// </summary>
    public int PanelCount { get; set; }

    /// <summary>
    /// Error message if the render failed.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Additional error details.
    /// </summary>
    public string? Details { get; set; }
}

/// <summary>
/// Request to render a notebook.
/// </summary>
public class RenderNotebookRequest
{
    /// <summary>
    /// The ID of the notebook to render.
    /// </summary>
    public Guid NotebookId { get; set; }

    /// <summary>
    /// Optional list of block IDs to render. If null, renders all blocks.
    /// </summary>
    public Guid[]? IncludeBlocks { get; set; }

    /// <summary>
    /// Optional width for each block image. Null uses default width of 800.
    /// </summary>
    public int? BlockWidth { get; set; }

    /// <summary>
    /// Optional height for each block image. Null uses default height of 600.
    /// </summary>
    public int? BlockHeight { get; set; }
}

/// <summary>
/// Response containing rendered notebook images.
/// </summary>
public class RenderNotebookResponse
{
    /// <summary>
    /// Whether the overall render was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Array of rendered block results.
    /// </summary>
    public RenderBlockResponse[] BlockResults { get; set; } = Array.Empty<RenderBlockResponse>();

    /// <summary>
    /// Total number of blocks in the notebook.
    /// </summary>
    public int TotalBlocks { get; set; }

    /// <summary>
    /// Number of blocks that rendered successfully.
    /// </summary>
    public int SuccessfulBlocks { get; set; }

    /// <summary>
    /// The notebook ID.
    /// </summary>
    public Guid NotebookId { get; set; }

    /// <summary>
    /// The notebook name.
    /// </summary>
    public string? NotebookName { get; set; }

    /// <summary>
    /// Error message if the overall render failed.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// Additional error details.
    /// </summary>
    public string? Details { get; set; }
}
