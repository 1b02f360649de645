namespace valdetor.Studio.Website.Controllers.API;

using valdetor.Studio.Api.Dto.Url;
using valdetor.Studio.Api.Controllers;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Helpers.TinyUrl;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

/// <summary>
/// Provides server-generated internal URLs for navigation.
/// </summary>
/// <remarks>
/// <para>
/// The UrlController enables you to generate absolute URLs pointing to internal entities
/// (dashboards, analyses, blocks, enrichment notebooks, cases, investigations and project pages). This is useful for:
/// </para>
/// <list type="bullet">
/// <item>Building shareable navigation links</item>
/// <item>Creating email notifications with direct links</item>
/// <item>Generating deep links in external systems</item>
/// <item>Creating bookmarkable navigation paths</item>
/// </list>
/// <para><strong>Supported Entity Types:</strong></para>
/// <list type="bullet">
/// <item><strong>projects</strong> - Projects list page for a tenant (direct URL)</item>
/// <item><strong>apps</strong> - Apps page for a tenant (direct URL)</item>
/// <item><strong>investigations</strong> / <strong>investigation-list</strong> - Investigation list page for a project (requires project ID as parent)</item>
/// <item><strong>datasets</strong>, <strong>actions</strong>, <strong>bpmn</strong> - Project-level pages (require project ID as parent)</item>
/// <item><strong>tenant</strong> - Tenant link</item>
/// <item><strong>investigation</strong> - First analysis of an investigation by ID</item>
/// <item><strong>dashboards-list</strong> - First dashboard of a project (requires project ID as parent)</item>
/// <item><strong>dashboard</strong> - Specific dashboard by ID</item>
/// <item><strong>analysis</strong> - Specific notebook/analysis by ID</item>
/// <item><strong>block</strong> - Specific block within an analysis (requires analysis ID as parent)</item>
/// <item><strong>enrichment</strong> - Enrichment Manager notebook by ID</item>
/// <item><strong>case</strong> - Case entity by ID (requires investigation ID as parent)</item>
/// </list>
/// <para><strong>Example:</strong></para>
/// <code>
/// GET /api/{tenantId}/url/generate?type=dashboard&amp;entityId={dashboardId}
/// Response: { "url": "https://localhost:7001/...", "entityType": "dashboard", "entityId": "{guid}" }
/// </code>
/// </remarks>
[Microsoft.AspNetCore.Mvc.Route("api/{tenantId:guid}/url")]
public class UrlController : PublicApiControllerBase
{
    private readonly ValdetorDbService _dbService;
    private readonly ILogger<UrlController> _logger;

    // Entity types that produce static pages (no entityId required, URL built from base URL directly).
    private static readonly string[] DirectUrlEntityTypes = new[] { "projects", "apps", "investigations", "investigation-list", "datasets", "actions", "bpmn" };

    // Entity types that navigate to entity pages and require entityId (or parentId for nested entities).
    private static readonly string[] NavigateEntityTypes = new[] { "dashboard", "analysis", "block", "enrichment", "case", "tenant", "investigation", "dashboards-list" };

    // Combined list of all valid types for validation.
    private static readonly string[] ValidEntityTypes = NavigateEntityTypes.Concat(DirectUrlEntityTypes).ToArray();

    /// <summary>
    /// Initializes a new instance of the <see cref="UrlController"/> class.
    /// </summary>
    /// <param name="dbService">Database service for entity validation.</param>
    /// <param name="logger">Logger instance for diagnostics.</param>
    public UrlController(
        ValdetorDbService dbService,
        ILogger<UrlController> logger)
    {
        ArgumentNullException.ThrowIfNull(dbService);
        ArgumentNullException.ThrowIfNull(logger);

        _dbService = dbService;
        _dbService.InitFullPermissions(null);
        _logger = logger;
    }

    /// <summary>
    /// Generates an absolute URL pointing to an internal entity.
    /// </summary>
    /// <param name="tenantId">Tenant UUID for authorization validation.</param>
    /// <param name="type">The type of entity to generate a URL for: <code>dashboard</code>, <code>analysis</code>, <code>block</code>, <code>enrichment</code>, <code>case</code>, <code>tenant</code>, <code>investigation</code>, <code>dashboards-list</code>, <code>projects</code>, <code>apps</code>, <code>investigations</code>, <code>investigation-list</code>, <code>datasets</code>, <code>actions</code> or <code>bpmn</code>.</param>
    /// <param name="entityId">The ID of the entity. Required for <code>dashboard</code>, <code>analysis</code>, <code>block</code>, <code>enrichment</code>, <code>case</code> and <code>investigation</code> types.</param>
    /// <param name="parentId">Parent ID required for nested entities: <code>block</code> requires analysis/notebook ID, <code>case</code> requires investigation ID, <code>dashboards-list</code> and project-level pages require project ID.</param>
    /// <param name="baseUrl">Optional base URL override. If not provided, uses the current request URL as the base. This is useful for generating URLs that point to a different domain, subdomain, or port than the API is accessed from, e.g. "http://localhost:3000".</param>
    /// <returns>An HTTP response containing the generated absolute URL and entity information.</returns>
    /// <response code="200">Returns the generated URL.</response>
    /// <response code="400">If the type is invalid, entityId is required but missing, or parentId is missing where required.</response>
    /// <response code="401">If authorization fails.</response>
    /// <response code="404">If the specified entity does not exist.</response>
    /// <response code="500">If an internal server error occurs.</response>
    [Microsoft.AspNetCore.Mvc.HttpGet("generate")]
    public IActionResult GenerateUrl(
        Guid tenantId,
        [Microsoft.AspNetCore.Mvc.FromQuery] string type,
        [Microsoft.AspNetCore.Mvc.FromQuery] Guid? entityId = null,
        [Microsoft.AspNetCore.Mvc.FromQuery] Guid? parentId = null,
        [Microsoft.AspNetCore.Mvc.FromQuery] string? baseUrl = null)
    {
        try
        {
            _logger.LogDebug("GenerateUrl called for tenant: {TenantId}, type: {Type}, entityId: {EntityId}", tenantId, type, entityId);

            var (isAuthorized, errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
            if (!isAuthorized)
            {
                _logger.LogWarning("Unauthorized access attempt for tenant {TenantId}: {ErrorMessage}", tenantId, errorMessage);
                return Unauthorized(new ErrorResponse(errorMessage));
            }

            // Validate entity type
            var normalizedType = type?.ToLowerInvariant();
            if (string.IsNullOrEmpty(normalizedType) || !ValidEntityTypes.Contains(normalizedType))
            {
                _logger.LogWarning("Invalid entity type requested: {Type}", type);
                return BadRequest(new ErrorResponse($"Invalid type '{type}'. Must be one of: {string.Join(", ", ValidEntityTypes)}"));
            }

            // Build query parameters for TinyUrl generation
            var parameters = new Dictionary<string, string>
            {
                { "tenantid", tenantId.ToString() }
            };

            // Check if this is a direct URL type (static page, no entityId required)
            var isDirectUrlType = DirectUrlEntityTypes.Contains(normalizedType);

            // Determine base URL
            var actualBaseUrl = baseUrl ?? $"{Request.Scheme}://{Request.Host}";

            var routableType = normalizedType;
            string url;

            if (isDirectUrlType)
            {
                // For direct URL types, generate the URL directly without TinyUrl
                url = GenerateDirectUrl(actualBaseUrl, normalizedType, tenantId, parentId);

                // Check if parent was required but not provided
                if (string.IsNullOrEmpty(url))
                {
                    return BadRequest(new ErrorResponse($"parentId (project ID) is required for {normalizedType} type"));
                }
            }
            else
            {
                // For entity types that require a specific entity, validate entityId
                if (normalizedType == "dashboard")
                {
                    if (entityId == null)
                    {
                        return BadRequest(new ErrorResponse("entityId is required for dashboard type"));
                    }
                    var dashboardExists = _dbService.Database.Dashboards.Find(entityId.Value);
                    if (dashboardExists == null || !_dbService.Database.Projects.IsProjectInTenant(tenantId, dashboardExists.ProjectId))
                    {
                        _logger.LogWarning("Dashboard not found: {DashboardId}", entityId);
                        return NotFound(new ErrorResponse($"Dashboard not found with ID '{entityId}'"));
                    }
                    parameters.Add("dashboardid", entityId.Value.ToString());
                }
                else if (normalizedType == "analysis")
                {
                    if (entityId == null)
                    {
                        return BadRequest(new ErrorResponse("entityId is required for analysis type"));
                    }
                    var notebookExists = _dbService.Database.Notebooks.Find(entityId.Value);
                    if (notebookExists == null || !_dbService.Database.Projects.IsProjectInTenant(tenantId, _dbService.Database.Investigations.FindFromNotebook(entityId.Value)?.ProjectId ?? Guid.Empty))
                    {
                        _logger.LogWarning("Notebook/Analysis not found: {NotebookId}", entityId);
                        return NotFound(new ErrorResponse($"Notebook/Analysis not found with ID '{entityId}'"));
                    }
                    parameters.Add("analysisid", entityId.Value.ToString());
                }
                else if (normalizedType == "block")
                {
                    if (entityId == null)
                    {
                        return BadRequest(new ErrorResponse("entityId is required for block type"));
                    }
                    // Block requires an analysis parent
                    if (parentId == null)
                    {
                        return BadRequest(new ErrorResponse("parentId (notebook/analysis ID) is required for block type"));
                    }
                    var blockExists = _dbService.Database.Blocks.Find(entityId.Value);
                    if (blockExists == null || !_dbService.Database.Projects.IsProjectInTenant(tenantId, _dbService.Database.Investigations.FindByBlock(entityId.Value)?.ProjectId ?? Guid.Empty))
                    {
                        _logger.LogWarning("Block not found: {BlockId}", entityId);
                        return NotFound(new ErrorResponse($"Block not found with ID '{entityId}'"));
                    }
                    parameters.Add("blockid", entityId.Value.ToString());
                    parameters.Add("analysisid", parentId.Value.ToString());
                }
                else if (normalizedType == "enrichment")
                {
                    if (entityId == null)
                    {
                        return BadRequest(new ErrorResponse("entityId is required for enrichment type"));
                    }
                    var notebook = _dbService.Database.EnrichmentNotebooks.Get(entityId.Value);
                    if (notebook == null || _dbService.Database.Enrichments.GetEnrichment(notebook.EnrichmentId)?.TenantId != tenantId)
                    {
                        _logger.LogWarning("Enrichment notebook not found: {EnrichmentNotebookId}", entityId);
                        return NotFound(new ErrorResponse($"Enrichment notebook not found with ID '{entityId}'"));
                    }
                    parameters.Add("enrichmentnotebookid", entityId.Value.ToString());
                    // Add the project ID only when a parent is given
                    if (parentId != null)
                    {
                        parameters.Add("projectid", parentId.Value.ToString());
                    }
                }
                else if (normalizedType == "case")
                {
                    if (entityId == null)
                    {
                        return BadRequest(new ErrorResponse("entityId is required for case type"));
                    }
                    // Case requires an investigation parent
                    if (parentId == null)
                    {
                        return BadRequest(new ErrorResponse("parentId (investigation ID) is required for case type"));
                    }
                    var investigationExists = _dbService.Database.Investigations.Find(parentId.Value);
                    if (investigationExists == null || !_dbService.Database.Projects.IsProjectInTenant(tenantId, investigationExists.ProjectId))
                    {
                        _logger.LogWarning("Investigation not found for case: {InvestigationId}", parentId);
                        return NotFound(new ErrorResponse($"Investigation not found with ID '{parentId}'"));
                    }
                    parameters.Add("caseid", entityId.Value.ToString());
                    parameters.Add("investigationid", parentId.Value.ToString());
                }
                else if (normalizedType == "investigation")
                {
                    // Investigation type: resolves to the first analysis of the investigation
                    if (entityId == null)
                    {
                        return BadRequest(new ErrorResponse("entityId (investigation ID) is required for investigation type"));
                    }
                    var investigationExists = _dbService.Database.Investigations.Find(entityId.Value);
                    if (investigationExists == null || !_dbService.Database.Projects.IsProjectInTenant(tenantId, investigationExists.ProjectId))
                    {
                        _logger.LogWarning("Investigation not found: {InvestigationId}", entityId);
                        return NotFound(new ErrorResponse($"Investigation not found with ID '{entityId}'"));
                    }

                    // Find the first analysis (notebook) in the investigation that can be opened
                    // Prefer: 1. First notebook by order, 2. First notebook by creation date
                    var firstNotebook = _dbService.Database.Notebooks.GetAll(entityId.Value)
                        .Where(n => !string.Equals(n.Name, "~~MAIN~~", StringComparison.OrdinalIgnoreCase)) // Exclude system notebooks
                        .OrderBy(n => n.NotebookOrder)
                        .ThenBy(n => n.DateCreated)
                        .FirstOrDefault();

                    if (firstNotebook == null)
                    {
                        _logger.LogWarning("Investigation {InvestigationId} has no user-facing notebooks", entityId);
                        return NotFound(new ErrorResponse($"Investigation '{entityId}' has no analyses to open"));
                    }

                    // Set analysis ID for direct navigation
                    parameters.Add("analysisid", firstNotebook.NotebookId.ToString());
                    routableType = "analysis";
                }
                else if (normalizedType == "dashboards-list")
                {
                    // dashboards-list type: automatically resolves to the first dashboard for the project
                    // Usage: GET /generate?type=dashboards-list&parentId={projectId}
                    // Returns URL to the first dashboard in the project (ordered by DashboardOrder, then DateCreated)
                    if (parentId == null)
                    {
                        return BadRequest(new ErrorResponse("parentId (project ID) is required for dashboards-list type"));
                    }

                    // Get all dashboards for this project
                    var dashboards = _dbService.Database.Dashboards.GetDashboardsWithPanels(parentId.Value);

                    // Apply OrderBy in memory to get the first dashboard (ordered and deterministic)
                    // Only include dashboards WITH panels (completed/valid dashboards)
                    var firstDashboard = dashboards
                        .Where(d => d.TblDashboardPanels != null && d.TblDashboardPanels.Count > 0)
                        .OrderBy(d => d.DashboardOrder)
                        .ThenBy(d => d.DateCreated)
                        .FirstOrDefault();

                    // If no dashboards with panels, try fallback to any dashboard
                    if (firstDashboard == null)
                    {
                        firstDashboard = dashboards
                            .OrderBy(d => d.DashboardOrder)
                            .ThenBy(d => d.DateCreated)
                            .FirstOrDefault();
                    }

                    if (firstDashboard == null || !_dbService.Database.Projects.IsProjectInTenant(tenantId, parentId.Value))
                    {
                        _logger.LogWarning("Project {ProjectId} has no dashboards", parentId);
                        return NotFound(new ErrorResponse($"Project '{parentId}' has no dashboards to open"));
                    }

                    // Set the dashboard ID for direct navigation
                    parameters.Add("dashboardid", firstDashboard.DashboardId.ToString());
                    routableType = "dashboard";
                }

                url = TinyUrlGenerator.GenerateInternalLink(actualBaseUrl, routableType, ETinyUrlSourceType.ApiController, parameters);
            }

            _logger.LogDebug("Generated URL for {Type}: {Url}", normalizedType, url);

            return Ok(new GenerateUrlResponse
            {
                Url = url,
                EntityType = normalizedType,
                EntityId = entityId?.ToString(),
                TenantId = tenantId.ToString()
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating URL for tenant {TenantId}, type {Type}, entityId {EntityId}", tenantId, type, entityId);
            return StatusCode(500, new ErrorResponse("An internal server error occurred while generating URL"));
        }
    }

    /// <summary>
    /// Generates a direct URL for entity types that produce static pages.
    /// </summary>
    /// <param name="baseUrl">The base URL (scheme + host).</param>
    /// <param name="type">The entity type (projects, apps, investigations, investigation-list, datasets, actions, bpmn).</param>
    /// <param name="tenantId">The tenant ID.</param>
    /// <param name="projectId">The project ID (required for project-level types).</param>
    /// <returns>The generated URL, or empty string if required parameters are missing or the type is unknown.</returns>
    private static string GenerateDirectUrl(string baseUrl, string type, Guid tenantId, Guid? projectId)
    {
        // Extract the base URL without path (scheme + authority)
        var uri = new Uri(baseUrl);
        var scheme = uri.GetLeftPart(UriPartial.Authority);

        return type switch
        {
            // Tenant-level pages (no parent entity required)
            "projects" => $"{scheme}/projects?tenantId={tenantId}",
            "apps" => $"{scheme}/apps?tenantId={tenantId}",

            // Project-based investigation list page
            "investigations" or "investigation-list" => projectId != null
                ? $"{scheme}/investigations?projectId={projectId.Value}"
                : string.Empty,

            // Project-level pages
            "datasets" => projectId != null
                ? $"{scheme}/manage-datasets?projectId={projectId.Value}"
                : string.Empty,
            "actions" => projectId != null
                ? $"{scheme}/actions?projectId={projectId.Value}"
                : string.Empty,
            "bpmn" => projectId != null
                ? $"{scheme}/bpmn-editor?projectId={projectId.Value}"
                : string.Empty,

            _ => string.Empty
        };
    }
}
