/*
 * Exposes a REST interface for dashboards and their panels, scoped to a tenant and project taken
 * from the route. It covers listing, reading, creating, updating, copying and deleting dashboards,
 * including AI dashboards uploaded as zip packages. Every endpoint first asks AuthenticationHelper
 * whether the caller may access the tenant/project pair, then loads the dashboard (and panel)
 * through DashboardService and answers 404 when it is missing or belongs to another project.
 * Writes go through DashboardService, and several then patch the in-memory project from
 * ValdetorCache so a loaded project sees the change without a reload. AI dashboard create and
 * replace, and dashboard delete, also publish a DashboardChangedServerEvent on the server bus.
 * Errors are returned as ProblemDetails from shared builders, and creating a panel on a calculator
 * block also creates a selector block in that calculator's notebook and attaches the panel to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using valdetor.Authorization;
using valdetor.ComponentBus;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.SolutionIO;
using valdetor.SolutionIO.Helpers;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.Dashboard;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Shared.Services;
using Serilog;
using valdetor.Studio.TenantCache;
using valdetor.Shared.Events;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// REST API controller for dashboard management.
    /// Provides GET, POST, PUT, DELETE operations for dashboards and panels.
    /// Route: /api/{tenantId}/{projectId}/Dashboard
    /// </summary>
    [Route("api/{tenantId}/{projectId}/[controller]")]
    [RequestSizeLimit(1_073_741_824)] // 1 GB
    public class DashboardController : PublicApiControllerBase
    {
        /// <summary>
        /// Database service used by every endpoint for the authorization check and for direct table
        /// access to panels, blocks and investigations. The constructor calls
        /// InitFullPermissions(null) on it before any action runs, and each endpoint then applies
        /// its own IsAuthorizedToAccessTheArea check for the route's tenant and project.
        /// </summary>
        private ValdetorDbService _dbService;
        /// <summary>
        /// Handles dashboard and panel persistence: lookups, create, update, copy and delete, panel
        /// counts and the dashboard URL. The controller turns its entities and result objects into
        /// the response DTOs.
        /// </summary>
        private DashboardService _dashboardService;
        private NotebookService _notebookService;
        /// <summary>
        /// Receives a DashboardChangedServerEvent after an AI dashboard is created or its package
        /// replaced, and after a dashboard is deleted.
        /// </summary>
        private readonly valdetor.ComponentBus.IServerBus _serverBus;

        /// <summary>
        /// Resolves a JSON property by PascalCase name, falling back to lowercase (camelCase first char).
        /// The frontend TypeScript interfaces use PascalCase (e.g., "ColumnNames"), but some callers
        /// send camelCase ("columnNames"). This makes the endpoint
        /// accept both casings for the top-level settings object.
        /// </summary>
        private static bool TryGetJsonProperty(JsonElement root, string pascalCaseName, out JsonElement value)
        {
            // The exact name wins, so when both casings are present the PascalCase value is
            // returned. root must be a JSON object, because JsonElement.TryGetProperty throws for
            // any other value kind.
            if (root.TryGetProperty(pascalCaseName, out value))
            {
                return true;
            }
            // The length guard keeps pascalCaseName[0] in range; an empty name gets only the exact
            // lookup above and then fails.
            if (pascalCaseName.Length > 0)
            {
                // Only the first character is lowered: "ColumnNames" becomes "columnNames" and
                // "MaxRows" becomes "maxRows". Keys in any other form, such as all-lowercase
                // "columnnames", are not matched.
                var camel = char.ToLowerInvariant(pascalCaseName[0]) + pascalCaseName.Substring(1);
                if (root.TryGetProperty(camel, out value))
                {
                    return true;
                }
            }
            // The out parameter must be assigned on every path; callers see a default (Undefined)
            // element when neither casing exists.
            value = default;
            return false;
        }

        /// <summary>
        /// Initializes a new instance of the DashboardController class.
        /// </summary>
        public DashboardController(ValdetorDbService dbService, DashboardService dashboardService, NotebookService notebookService, valdetor.ComponentBus.IServerBus serverBus)
        {
            // Each dependency is checked here, so a container that cannot supply one fails when
            // the controller is built rather than with a NullReferenceException inside an
            // endpoint.
            ArgumentNullException.ThrowIfNull(dbService, "dbService");
            ArgumentNullException.ThrowIfNull(dashboardService, "dashboardService");
            ArgumentNullException.ThrowIfNull(notebookService, "notebookService");
            ArgumentNullException.ThrowIfNull(serverBus, "serverBus");
            _dbService = dbService;
            // ASP.NET Core creates a controller per request, so this call runs once per request,
            // before any action uses the database service.
            _dbService.InitFullPermissions(null);
            _dashboardService = dashboardService;
            _notebookService = notebookService;
            _serverBus = serverBus;
        }

        /// <summary>
        /// Logs the full exception server-side (with Serilog correlation properties drawn from the current HttpContext.TraceIdentifier)
        /// and returns a ProblemDetails 500 payload that only exposes the trace id to the client — never the exception message or inner details.
        /// </summary>
        private ProblemDetails LogAndBuild500(Exception ex, string operation, Guid? tenantId = null, Guid? projectId = null, Guid? dashboardId = null, Guid? panelId = null)
        {
            // The request's TraceIdentifier is preferred so the id in the response matches the one
            // in the log entry; with no HttpContext a new GUID is used, and the log and the
            // response still share that one value.
            var traceId = HttpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();
            // The full exception, with its stack trace, goes only to the log. The named properties
            // let the entry be found by operation, trace id, tenant, project, dashboard or panel;
            // the last four may be null when the caller does not pass them.
            Log.Error(ex,
                "Dashboard API 500. Operation={Operation} TraceId={TraceId} TenantId={TenantId} ProjectId={ProjectId} DashboardId={DashboardId} PanelId={PanelId}",
                operation, traceId, tenantId, projectId, dashboardId, panelId);

            // Detail and Extensions carry only the trace id and the operation name, so no
            // exception text or type reaches the client.
            var problem = new ProblemDetails
            {
                Status = 500,
                Title = "Internal server error",
                Detail = $"See server logs. traceId={traceId}",
                Instance = HttpContext?.Request.Path
            };
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["operation"] = operation;

            return problem;
        }

        /// <summary>
        /// Builds the 404 body for a dashboard or panel that is missing or sits under another
        /// project or dashboard; both cases produce the same body. Unlike the 500 builder, the
        /// trace id is an empty string when there is no HttpContext.
        /// </summary>
        private ProblemDetails Build404(string entity, Guid id)
        {
            var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
            var problem = new ProblemDetails
            {
                Status = 404,
                Title = $"{entity} not found",
                Detail = $"{entity} with id {id} does not exist or is not accessible under this project.",
                Instance = HttpContext?.Request.Path
            };
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["entity"] = entity;
            problem.Extensions["id"] = id;
            return problem;
        }

        /// <summary>
        /// Builds 400 bodies. code is an optional machine-readable value such as INVALID_NAME and
        /// is added to Extensions only when non-null, so generic service failures carry no code.
        /// </summary>
        private ProblemDetails Build400(string title, string detail, string code = null)
        {
            var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
            var problem = new ProblemDetails
            {
                Status = 400,
                Title = title,
                Detail = detail,
                Instance = HttpContext?.Request.Path
            };
            problem.Extensions["traceId"] = traceId;
            if (code != null) problem.Extensions["code"] = code;
            return problem;
        }

        /// <summary>
        /// Builds 409 bodies, used for the duplicate-name case of the AI zip upload, where the
        /// caller then adds the existing dashboard's id and type. The code extension is written
        /// even when null.
        /// </summary>
        private ProblemDetails Build409(string title, string detail, string code)
        {
            var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
            var problem = new ProblemDetails
            {
                Status = 409,
                Title = title,
                Detail = detail,
                Instance = HttpContext?.Request.Path
            };
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["code"] = code;
            return problem;
        }

        /// <summary>
        /// Builds 413 bodies for zips over the per-endpoint size limit; it has the same layout as
        /// Build409 with a different status.
        /// </summary>
        private ProblemDetails Build413(string title, string detail, string code)
        {
            var traceId = HttpContext?.TraceIdentifier ?? string.Empty;
            var problem = new ProblemDetails
            {
                Status = 413,
                Title = title,
                Detail = detail,
                Instance = HttpContext?.Request.Path
            };
            problem.Extensions["traceId"] = traceId;
            problem.Extensions["code"] = code;
            return problem;
        }

        /// <summary>
        /// Simple unauthorized ping test - returns 401 if not authenticated.
        /// </summary>
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            // The action carries [AllowAnonymous] and performs no check of its own, so any caller
            // who reaches the route gets 200 with this fixed text.
            return Ok("Ping Successful");
        }

        /// <summary>
        /// Authenticated ping that validates the user has access to the tenant.
        /// </summary>
        [HttpGet("ping")]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(401)]
        public ActionResult<string> Ping(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId)
        {
            // The same tenant/project gate used by every other endpoint, so a 200 here shows the
            // caller passes the check the rest of the controller applies for that pair.
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                // The helper's error text becomes the 401 body as a plain string, not as
                // ProblemDetails.
                return Unauthorized(authResult.ErrorMessage);
            }
            return Ok($"Ping Successful (tenant id: {tenantId})");
        }

        /// <summary>
        /// Gets all dashboards for a project with pagination.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(DashboardListReturn), 200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardListReturn> GetAllDashboards(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromQuery] int page = 1,
            [FromQuery] int pageSize = 50)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            // Everything after the authorization check is wrapped, so an exception from the
            // service or the mapping becomes a logged ProblemDetails 500.
            try
            {
                var allDashboards = _dashboardService.GetDashboardsForProject(projectId);
                // TotalCount is taken before paging, so clients can work out the number of pages.
                var totalCount = allDashboards.Length;
                // Scheme plus host, including any port, from the current request;
                // GenerateDashboardUrl uses it to build absolute links.
                var baseUrl = $"{Request.Scheme}://{Request.Host}";

                // Paging runs in memory over the full array. For 120 dashboards, page=3 and
                // pageSize=50 skip 100 and take the remaining 20, while TotalCount still reports
                // 120. GetPanelCount is called once for each dashboard on the returned page, not
                // for the whole set.
                var dashboards = allDashboards
                    .Skip((page - 1) * pageSize)
                    .Take(pageSize)
                    .Select(d => new DashboardReturn
                    {
                        DashboardId = d.DashboardId,
                        ProjectId = d.ProjectId,
                        Name = d.Name,
                        Description = d.Description,
                        PanelCount = _dashboardService.GetPanelCount(d.DashboardId),
                        Url = _dashboardService.GenerateDashboardUrl(tenantId, projectId, d.DashboardId, baseUrl),
                        DateCreated = d.DateCreated,
                        DateModified = d.DateModified,
                        CreatedBy = d.CreatedBy,
                        ModifiedBy = d.ModifiedBy
                    })
                    .ToList();

                // Page and PageSize are echoed back exactly as received.
                var response = new DashboardListReturn
                {
                    Dashboards = dashboards,
                    TotalCount = totalCount,
                    Page = page,
                    PageSize = pageSize
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Gets a specific dashboard by ID.
        /// </summary>
        [HttpGet("{dashboardId}")]
        [ProducesResponseType(typeof(DashboardReturn), 200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardReturn> GetDashboard(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                // A dashboard from another project is treated as missing, so a valid id cannot be
                // read through a different project's route. Every endpoint that loads a dashboard
                // by id applies this same check.
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                var baseUrl = $"{Request.Scheme}://{Request.Host}";

                var result = new DashboardReturn
                {
                    DashboardId = dashboard.DashboardId,
                    ProjectId = dashboard.ProjectId,
                    Name = dashboard.Name,
                    Description = dashboard.Description,
                    PanelCount = _dashboardService.GetPanelCount(dashboard.DashboardId),
                    Url = _dashboardService.GenerateDashboardUrl(tenantId, projectId, dashboard.DashboardId, baseUrl),
                    DateCreated = dashboard.DateCreated,
                    DateModified = dashboard.DateModified,
                    CreatedBy = dashboard.CreatedBy,
                    ModifiedBy = dashboard.ModifiedBy
                };

                return Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Gets panel overview for a dashboard (lightweight response for dropdowns/navigation).
        /// </summary>
        [HttpGet("{dashboardId}/panels")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<object> GetDashboardPanels(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                // Panel rows are read straight from the database repository instead of through
                // DashboardService. A null result becomes an empty array, so the response lists no
                // panels instead of failing.
                var panels = _dbService.Database.DashboardPanels.GetDashBoardsPanels(dashboardId) ?? Array.Empty<TblDashboardPanel>();

                // An anonymous object keeps this response light: each panel gets its id, title,
                // class name, a display string for its position, its size and its raw settings. A
                // panel at Row 2 and Column 3 gets the position "Row: 2, Col: 3".
                var response = new
                {
                    dashboardId = dashboardId,
                    panels = panels.Select(p => new
                    {
                        panelId = p.DashboardPanelId,
                        panelName = p.Title, // Using Title as panelName
                        panelType = p.DashboardPanelClassname,
                        position = $"Row: {p.Row}, Col: {p.Column}",
                        width = p.SizeX,
                        height = p.SizeY,
                        settings = p.SpecialSettings
                    }).ToList()
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Gets iframe route strings for embedding the dashboard via path-based iframe.
        /// </summary>
        [HttpGet("{dashboardId}/url")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<object> GetDashboardUrl(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                var baseUrl = $"{Request.Scheme}://{Request.Host}";
                // iframeRoute comes from DashboardService, while publicUrl is built here as the
                // base URL followed by /embed/dashboard/ and the dashboard id. The two are
                // produced independently.
                var url = new
                {
                    dashboardId = dashboardId,
                    iframeRoute = _dashboardService.GenerateDashboardUrl(tenantId, projectId, dashboardId, baseUrl),
                    publicUrl = $"{baseUrl}/embed/dashboard/{dashboardId}"
                };
                return Ok(url);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Creates a new dashboard.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(DashboardReturn), 201)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardReturn> CreateDashboard(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromBody] CreateDashboardRequest request)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            // Model validation runs after the authorization check, so an unauthorized caller gets
            // 401 even when the body is invalid.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            try
            {
                // When the principal carries no user id, Guid.Empty is passed to the service as
                // the creator.
                var userId = User.GetValdetorUserId() ?? Guid.Empty;
                var result = _dashboardService.CreateDashboard(
                    projectId,
                    request.Name,
                    request.Description,
                    request.DashboardOrder,
                    request.IsOperationCenter,
                    userId);

                // The service reports its own failures as a result object rather than an
                // exception; they are returned as 400 with the service's message, or a generic one
                // when the message is null.
                if (!result.IsSuccess)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                // Add dashboard to cached project so notebook link buttons work immediately
                var cachedProject = ValdetorCache.GetProjectIfLoaded(projectId);
                // Only a project already loaded in the cache is patched; otherwise nothing happens
                // here. The new dashboard is loaded back from the database through DashboardIO and
                // added to the cached project.
                if (cachedProject != null)
                {
                    var newDashboardIO = new DashboardIO(projectId, _dbService.Database);
                    var newValdetorDashboard = newDashboardIO.LoadDashboard(projectId, result.Dashboard.DashboardId);
                    cachedProject.AddDashboard(newValdetorDashboard);
                    Log.Debug("API: Added dashboard to cached project. DashboardName={DashboardName} ProjectId={ProjectId}",
                        result.Dashboard.Name, projectId);
                }

                var baseUrl = $"{Request.Scheme}://{Request.Host}";

                // PanelCount is set to 0 without a query, because the dashboard has just been
                // created.
                var dashboardResponse = new DashboardReturn
                {
                    DashboardId = result.Dashboard.DashboardId,
                    ProjectId = result.Dashboard.ProjectId,
                    Name = result.Dashboard.Name,
                    Description = result.Dashboard.Description,
                    PanelCount = 0,
                    Url = _dashboardService.GenerateDashboardUrl(tenantId, projectId, result.Dashboard.DashboardId, baseUrl),
                    DateCreated = result.Dashboard.DateCreated,
                    DateModified = result.Dashboard.DateModified,
                    CreatedBy = result.Dashboard.CreatedBy,
                    ModifiedBy = result.Dashboard.ModifiedBy
                };

                Log.Information("API: Created dashboard. DashboardName={DashboardName} DashboardId={DashboardId} ProjectId={ProjectId}",
                    request.Name, dashboardResponse.DashboardId, projectId);
                // Returns 201 with a Location header that points at GetDashboard for the new id
                // under the same tenant and project.
                return CreatedAtAction(
                    nameof(GetDashboard),
                    new { tenantId, projectId, dashboardId = dashboardResponse.DashboardId },
                    dashboardResponse);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Creates an AI Dashboard (dashboard_type = 2) from an uploaded zip of agent-generated
        /// React panel files. The frontend AiDashboardRenderer
        /// extracts and displays the panels client-side from dashboard_package.
        /// </summary>
        [HttpPost("ai/upload-zip")]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(CreateAiDashboardResponseDto), 201)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 409)]
        [ProducesResponseType(typeof(ProblemDetails), 413)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<CreateAiDashboardResponseDto>> CreateAiDashboardFromZip(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromForm] IFormFile zipFile,
            [FromForm] string name,
            [FromForm] string description)
        {
            // Authorization comes first, before any input is inspected or the upload is read.
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            // Input validation — cheap checks before we buffer anything.
            if (zipFile == null || zipFile.Length == 0)
            {
                // A missing form field and a zero-byte file both count as no file.
                return BadRequest(Build400("Missing file", "A zip file is required.", "MISSING_FILE"));
            }

            // A null, empty or whitespace-only name is rejected here, so the length check below
            // never sees null.
            if (string.IsNullOrWhiteSpace(name))
            {
                return BadRequest(Build400("Invalid name", "A dashboard name is required.", "INVALID_NAME"));
            }

            // The 100-character limit counts UTF-16 code units of the name as sent, including any
            // leading or trailing spaces.
            if (name.Length > 100)
            {
                return BadRequest(Build400("Invalid name", "Name must be 100 characters or fewer.", "INVALID_NAME"));
            }

            // 25 × 1024 × 1024 = 26,214,400 bytes; the message divides this by 1,048,576 and
            // prints 25. The check uses the upload's declared Length, so an oversized file is
            // refused before any of it is read, well under the 1 GB request limit set on the
            // class.
            const long MaxZipBytes = 25L * 1024 * 1024; // 25 MB
            if (zipFile.Length > MaxZipBytes)
            {
                return StatusCode(StatusCodes.Status413PayloadTooLarge,
                    Build413("Zip too large", $"The zip is larger than the {MaxZipBytes / (1024 * 1024)} MB limit.", "ZIP_TOO_LARGE"));
            }

            // Check for existing dashboard with same name
            var existingDashboards = _dashboardService.GetDashboardsForProject(projectId);
            // Any dashboard in the project blocks the name, whatever its type, when the names
            // match ignoring case: "Sales" conflicts with "SALES". This runs before the upload is
            // read.
            var duplicate = existingDashboards.FirstOrDefault(d =>
                string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            if (duplicate != null)
            {
                var duplicateProblem = Build409("Dashboard name already in use",
                    $"An AI Dashboard named '{duplicate.Name}' already exists in this project. " +
                    $"Use PUT /Dashboard/ai/{{id}}/upload-zip to replace its contents, DELETE it first, or POST with a different name.",
                    "DUPLICATE_NAME");
                // The existing dashboard's id and type are attached so a client can go straight to
                // the replace or delete endpoint.
                duplicateProblem.Extensions["existingDashboardId"] = duplicate.DashboardId;
                duplicateProblem.Extensions["existingDashboardType"] = duplicate.DashboardType;
                return Conflict(duplicateProblem);
            }

            try
            {
                // Stream-copy the upload into memory so we can both validate and store it.
                // Bounded at 25 MB above, so a MemoryStream is fine here.
                byte[] zipBytes;
                // The whole upload is copied into one byte array, so the same bytes are validated,
                // stored as the package and counted for PackageBytes.
                using (var incoming = zipFile.OpenReadStream())
                using (var buffer = new MemoryStream())
                {
                    await incoming.CopyToAsync(buffer);
                    zipBytes = buffer.ToArray();
                }

                // Deep structural validation — rejects anything that isn't contained agent output.
                var validation = AiDashboardZipValidator.Validate(zipBytes);
                // A failed validation keeps the validator's own error code in the 400 body; a null
                // message falls back to a generic one.
                if (!validation.IsValid)
                {
                    return BadRequest(Build400("Invalid zip",
                        validation.Message ?? "The uploaded zip failed validation.",
                        validation.ErrorCode));
                }

                // With no user id on the principal, Guid.Empty is passed as the creator.
                var userId = User.GetValdetorUserId() ?? Guid.Empty;
                // dashboardType 2 marks the row as an AI dashboard, and the raw zip bytes are
                // stored as its package. No order is given and the dashboard is never flagged as
                // an operation center.
                var result = _dashboardService.CreateDashboard(
                    projectId,
                    name,
                    description,
                    order: null,
                    isOperationCenter: false,
                    createdBy: userId,
                    dashboardType: 2, // AI Dashboard
                    dashboardPackage: zipBytes);

                // A success result without a Dashboard is also treated as a failure, because the
                // cache update and the response below both read from it.
                if (!result.IsSuccess || result.Dashboard == null)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                // Mirror the cache update done in CreateDashboard so the notebook link button works immediately
                var cachedProject = ValdetorCache.GetProjectIfLoaded(projectId);
                // The same cache patch as in CreateDashboard: only a project that is already
                // loaded gets the new dashboard.
                if (cachedProject != null)
                {
                    var newDashboardIO = new DashboardIO(projectId, _dbService.Database);
                    var newValdetorDashboard = newDashboardIO.LoadDashboard(projectId, result.Dashboard.DashboardId);
                    cachedProject.AddDashboard(newValdetorDashboard);
                    Log.Debug("API: Added AI dashboard to cached project. DashboardName={DashboardName} ProjectId={ProjectId}",
                        result.Dashboard.Name, projectId);
                }

                // ViewUrl is a relative navigation path built from the tenant id and the new
                // dashboard id, not an absolute link like the ones GenerateDashboardUrl returns.
                var response = new CreateAiDashboardResponseDto
                {
                    DashboardId = result.Dashboard.DashboardId,
                    ProjectId = result.Dashboard.ProjectId,
                    Name = result.Dashboard.Name,
                    Description = result.Dashboard.Description,
                    DashboardType = 2,
                    PackageBytes = zipBytes.Length,
                    ViewUrl = $"/navigate?type=dashboard&sourcetag=studiogenerated&tenantid={tenantId}&dashboardid={result.Dashboard.DashboardId}",
                    DateCreated = result.Dashboard.DateCreated
                };

                Log.Information("API: Created AI dashboard. DashboardName={DashboardName} DashboardId={DashboardId} ProjectId={ProjectId} PackageBytes={PackageBytes}",
                    name, response.DashboardId, projectId, (long)zipBytes.Length);

                // The event is sent only once the row exists and any cache patch is done; every
                // failure path above returns before it, so no event goes out for a rejected
                // upload.
                _serverBus.Publish(new DashboardChangedServerEvent
                {
                    TenantId = tenantId,
                    ProjectId = projectId,
                    DashboardId = response.DashboardId,
                    Action = DashboardChangeAction.Created
                });

                // 201 with a Location header for GetDashboard and the new id; the body is the
                // AI-specific response DTO, not DashboardReturn.
                return CreatedAtAction(
                    nameof(GetDashboard),
                    new { tenantId, projectId, dashboardId = response.DashboardId },
                    response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Replaces the package of an existing AI Dashboard (dashboard_type = 2) with a new zip.
        /// Rejects attempts to update non-AI dashboards (BlockOperator) — use the standard
        /// PUT /Dashboard/{id} for those.
        /// </summary>
        [HttpPut("ai/{dashboardId}/upload-zip")]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(CreateAiDashboardResponseDto), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 413)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult<CreateAiDashboardResponseDto>> UpdateAiDashboardFromZip(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId,
            [FromForm] IFormFile zipFile)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            // Same file checks as the create endpoint; this route takes no name or description.
            if (zipFile == null || zipFile.Length == 0)
            {
                return BadRequest(Build400("Missing file", "A zip file is required.", "MISSING_FILE"));
            }

            // The size is checked before the database lookup, so an oversized upload is refused
            // without touching the dashboard.
            const long MaxZipBytes = 25L * 1024 * 1024; // 25 MB
            if (zipFile.Length > MaxZipBytes)
            {
                return StatusCode(StatusCodes.Status413PayloadTooLarge,
                    Build413("Zip too large", $"The zip is larger than the {MaxZipBytes / (1024 * 1024)} MB limit.", "ZIP_TOO_LARGE"));
            }

            try
            {
                var existing = _dashboardService.GetDashboardById(dashboardId);
                // Missing dashboards and those under another project both get 404.
                if (existing == null || existing.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                // Only type 2 dashboards can have their package replaced. Any other type gets 400
                // NOT_AI_DASHBOARD rather than 404, since the dashboard exists.
                if (existing.DashboardType != 2)
                {
                    return BadRequest(Build400("Not an AI Dashboard",
                        "This endpoint can only update dashboards with dashboard_type = 2 (AI Dashboard). " +
                        "Use POST /Dashboard/ai/upload-zip to create a new one.",
                        "NOT_AI_DASHBOARD"));
                }

                byte[] zipBytes;
                // Buffered the same way as in the create endpoint, so validation, storage and
                // PackageBytes all use one array.
                using (var incoming = zipFile.OpenReadStream())
                using (var buffer = new MemoryStream())
                {
                    await incoming.CopyToAsync(buffer);
                    zipBytes = buffer.ToArray();
                }

                var validation = AiDashboardZipValidator.Validate(zipBytes);
                if (!validation.IsValid)
                {
                    return BadRequest(Build400("Invalid zip",
                        validation.Message ?? "The uploaded zip failed validation.",
                        validation.ErrorCode));
                }

                var userId = User.GetValdetorUserId() ?? Guid.Empty;
                // Only the package and the modifier are supplied; name, description, order and the
                // operation-center flag are passed as null.
                var result = _dashboardService.UpdateDashboard(
                    dashboardId,
                    name: null,
                    description: null,
                    order: null,
                    isOperationCenter: null,
                    modifiedBy: userId,
                    dashboardPackage: zipBytes);

                if (!result.IsSuccess || result.Dashboard == null)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                // Unlike the create response, DateModified is filled in from the updated row.
                var response = new CreateAiDashboardResponseDto
                {
                    DashboardId = result.Dashboard.DashboardId,
                    ProjectId = result.Dashboard.ProjectId,
                    Name = result.Dashboard.Name,
                    Description = result.Dashboard.Description,
                    DashboardType = 2,
                    PackageBytes = zipBytes.Length,
                    ViewUrl = $"/navigate?type=dashboard&sourcetag=studiogenerated&tenantid={tenantId}&dashboardid={result.Dashboard.DashboardId}",
                    DateCreated = result.Dashboard.DateCreated,
                    DateModified = result.Dashboard.DateModified
                };

                Log.Information("API: Replaced AI dashboard package. DashboardId={DashboardId} ProjectId={ProjectId} PackageBytes={PackageBytes}",
                    dashboardId, projectId, (long)zipBytes.Length);

                // Published with Action Updated and the route's dashboard id, only after a
                // successful save.
                _serverBus.Publish(new DashboardChangedServerEvent
                {
                    TenantId = tenantId,
                    ProjectId = projectId,
                    DashboardId = dashboardId,
                    Action = DashboardChangeAction.Updated
                });

                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId, dashboardId));
            }
        }

        /// <summary>
        /// Updates an existing dashboard.
        /// </summary>
        [HttpPut("{dashboardId}")]
        [ProducesResponseType(typeof(DashboardReturn), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardReturn> UpdateDashboard(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId,
            [FromBody] UpdateDashboardRequest request)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                // The existence and project check runs before the service call, so a missing or
                // foreign id gets 404 before any update is attempted.
                var existingDashboard = _dashboardService.GetDashboardById(dashboardId);
                if (existingDashboard == null || existingDashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                var userId = User.GetValdetorUserId() ?? Guid.Empty;
                // Request fields are forwarded as received; the service decides how null fields
                // are handled.
                var result = _dashboardService.UpdateDashboard(
                    dashboardId,
                    request.Name,
                    request.Description,
                    request.DashboardOrder,
                    request.IsOperationCenter,
                    userId);

                if (!result.IsSuccess)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                var baseUrl = $"{Request.Scheme}://{Request.Host}";

                // PanelCount and Url are computed again from the route's dashboardId rather than
                // taken from the result.
                var dashboardResponse = new DashboardReturn
                {
                    DashboardId = result.Dashboard.DashboardId,
                    ProjectId = result.Dashboard.ProjectId,
                    Name = result.Dashboard.Name,
                    Description = result.Dashboard.Description,
                    PanelCount = _dashboardService.GetPanelCount(dashboardId),
                    Url = _dashboardService.GenerateDashboardUrl(tenantId, projectId, dashboardId, baseUrl),
                    DateCreated = result.Dashboard.DateCreated,
                    DateModified = result.Dashboard.DateModified,
                    CreatedBy = result.Dashboard.CreatedBy,
                    ModifiedBy = result.Dashboard.ModifiedBy
                };

                Log.Information("API: Updated dashboard. DashboardName={DashboardName} DashboardId={DashboardId} ProjectId={ProjectId}",
                    dashboardResponse.Name, dashboardId, projectId);
                return Ok(dashboardResponse);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Deletes a dashboard and all its panels.
        /// </summary>
        [HttpDelete("{dashboardId}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult DeleteDashboard(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                // No lookup happens here. The service receives both ids and reports a missing
                // dashboard itself with the NOT_FOUND code, which becomes 404; any other failure
                // becomes 400.
                var result = _dashboardService.DeleteDashboard(projectId, dashboardId);

                if (!result.IsSuccess)
                {
                    if (result.ErrorCode == "NOT_FOUND")
                    {
                        return NotFound(Build404("Dashboard", dashboardId));
                    }
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                Log.Information("API: Deleted dashboard. DashboardId={DashboardId} ProjectId={ProjectId}",
                    dashboardId, projectId);
                // Published with Action Deleted, only after the service reports success.
                _serverBus.Publish(new DashboardChangedServerEvent
                {
                    TenantId = tenantId,
                    ProjectId = projectId,
                    DashboardId = dashboardId,
                    Action = DashboardChangeAction.Deleted
                });
                // 204 with an empty body.
                return NoContent();
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Copies a dashboard with all its panels to create a new independent copy.
        /// </summary>
        [HttpPost("{dashboardId}/copy")]
        [ProducesResponseType(typeof(DashboardReturn), 201)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardReturn> CopyDashboard(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                // The source must exist and belong to the route's project before anything is
                // copied.
                var existingDashboard = _dashboardService.GetDashboardById(dashboardId);
                if (existingDashboard == null || existingDashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                var userId = User.GetValdetorUserId() ?? Guid.Empty;
                // The copy is created in the same project; the caller's id, or Guid.Empty, is
                // passed as the user.
                var copiedDashboard = _dashboardService.CopyDashboard(dashboardId, projectId, userId);

                // A null copy carries no exception, so one is built here to reuse LogAndBuild500.
                // This path also logs the source dashboardId, which the catch block below does
                // not.
                if (copiedDashboard == null)
                {
                    return StatusCode(StatusCodes.Status500InternalServerError,
                        LogAndBuild500(new InvalidOperationException("CopyDashboard returned null"), "CopyDashboard", tenantId, projectId, dashboardId));
                }

                var baseUrl = $"{Request.Scheme}://{Request.Host}";

                // PanelCount is queried for the new dashboard's id, not taken from the source.
                var dashboardResponse = new DashboardReturn
                {
                    DashboardId = copiedDashboard.DashboardId,
                    ProjectId = copiedDashboard.ProjectId,
                    Name = copiedDashboard.Name,
                    Description = copiedDashboard.Description,
                    PanelCount = _dashboardService.GetPanelCount(copiedDashboard.DashboardId),
                    Url = _dashboardService.GenerateDashboardUrl(tenantId, projectId, copiedDashboard.DashboardId, baseUrl),
                    DateCreated = copiedDashboard.DateCreated,
                    DateModified = copiedDashboard.DateModified,
                    CreatedBy = copiedDashboard.CreatedBy,
                    ModifiedBy = copiedDashboard.ModifiedBy
                };

                Log.Information("API: Copied dashboard. SourceDashboardId={SourceDashboardId} NewDashboardId={NewDashboardId} ProjectId={ProjectId}",
                    dashboardId, dashboardResponse.DashboardId, projectId);
                // 201 with a Location header for GetDashboard and the copy's id.
                return CreatedAtAction(
                    nameof(GetDashboard),
                    new { tenantId, projectId, dashboardId = dashboardResponse.DashboardId },
                    dashboardResponse);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        #region Panel Endpoints

        /// <summary>
        /// Gets all panels for a dashboard.
        /// </summary>
        [HttpGet("{dashboardId}/panels/details")]
        [ProducesResponseType(typeof(DashboardPanelListReturn), 200)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardPanelListReturn> GetDashboardPanelsDetailed(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                // Panels come from DashboardService, unlike the lighter /panels endpoint, which
                // reads the repository directly. TotalCount is the length of that same array.
                var panels = _dashboardService.GetPanels(dashboardId);

                var response = new DashboardPanelListReturn
                {
                    DashboardId = dashboardId,
                    Panels = panels.Select(p => new DashboardPanelReturn
                    {
                        PanelId = p.DashboardPanelId,
                        DashboardId = p.DashboardId,
                        Title = p.Title,
                        Description = p.Descrition,
                        PanelType = p.DashboardPanelClassname,
                        BlockId = p.BlockId,
                        Row = p.Row,
                        Column = p.Column,
                        Width = p.SizeX,
                        Height = p.SizeY,
                        Settings = p.SpecialSettings,
                        DateCreated = p.DateCreated,
                        DateModified = p.DateModified
                    }).ToList(),
                    TotalCount = panels.Length
                };

                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Creates a new panel on a dashboard.
        /// </summary>
        [HttpPost("{dashboardId}/panels")]
        [ProducesResponseType(typeof(DashboardPanelReturn), 201)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardPanelReturn> CreatePanel(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId,
            [FromBody] CreateDashboardPanelRequest request)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            if (!ModelState.IsValid)
            {
                // Model validation runs after authorization and before any panel-type or block
                // checks.
                return BadRequest(ModelState);
            }

            // Validate panel type
            if (!ValidPanelTypes.Contains(request.PanelType))
            {
                // HashSet lookup is ordinal and case-sensitive, so the type must match a name in
                // ValidPanelTypes exactly: "DashboardPanelDataTable" passes,
                // "dashboardpaneldatatable" does not. A null type is rejected here as well.
                var invalidTypeProblem = Build400("Invalid panel type", $"Invalid panel type '{request.PanelType}'.", "INVALID_PANEL_TYPE");
                // The whole allowed set is attached, and serializes as an array, so a client can
                // correct the request from the error alone.
                invalidTypeProblem.Extensions["validTypes"] = ValidPanelTypes;
                return BadRequest(invalidTypeProblem);
            }

            // For calculator and data table panels, auto-create the selector block
            // (SelectorFullCalculator or SelectorMultiColumns) — consumers don't manage these manually
            var resolvedBlockId = request.BlockId;
            // Every allowed type except DashboardPanelDashboardNote needs a block. resolvedBlockId
            // starts as the requested block and, for calculators, is replaced by the new
            // selector's id below; for a note it stays whatever was sent.
            if (PanelTypesRequiringBlock.Contains(request.PanelType))
            {
                // A missing id and Guid.Empty both count as no block.
                if (!request.BlockId.HasValue || request.BlockId == Guid.Empty)
                {
                    return BadRequest(Build400("Block required", $"Panel type '{request.PanelType}' requires a BlockId.", "BLOCK_REQUIRED"));
                }

                var calculatorBlockId = request.BlockId.Value;
                // The block row is read directly from the database, and its project is found
                // through the investigation that owns it.
                var calculatorTblBlock = _dbService.Database.Blocks.Find(calculatorBlockId);
                // A block of another project is answered as one that does not exist
                if (calculatorTblBlock == null || _dbService.Database.Investigations.FindByBlock(calculatorBlockId)?.ProjectId != projectId)
                {
                    return BadRequest(Build400("Block not found", $"Block '{request.BlockId}' does not exist.", "BLOCK_NOT_FOUND"));
                }

                // Only auto-create selectors for calculator blocks; other block types
                // (Filter, Aggregator, Prepare Data, Started By/Conformance, Statement) don't need one
                if (!string.IsNullOrEmpty(calculatorTblBlock.BlockOperatorName)
                    && calculatorTblBlock.BlockOperatorName.StartsWith("Calculator", StringComparison.OrdinalIgnoreCase))
                {
                    // The selector kind is chosen in this order. A SingleValue panel always gets
                    // SelectorSingleValueFromLabel. Otherwise, settings text that contains
                    // "columnNames" in any casing gives SelectorMultiColumns. Anything else gets
                    // SelectorFullCalculator. Only blocks whose operator name starts with
                    // "Calculator", ignoring case, reach this point.
                    string selectorOperator;
                    object selectorConfig;

                    if (request.PanelType == "DashboardPanelSingleValue")
                    {
                        selectorOperator = "SelectorSingleValueFromLabel";
                        // These defaults are used when Settings is empty or cannot be parsed. The
                        // (string)null casts fix the property types so the parsed object below is
                        // the same anonymous type and can be assigned to this variable; C#
                        // requires identical names, types and order.
                        var svSettings = new { FormatText = (string)null, TableIndex = 0, LabelColumnName = "Name", LabelName = (string)null, ValueColumnName = "Value", TileIndex = 0, LastFrontendDashboardFilterType = "DashboardPanelSingleValue" };
                        if (!string.IsNullOrEmpty(request.Settings))
                        {
                            try
                            {
                                // Malformed JSON makes Parse throw a JsonException, which is
                                // logged below and leaves the defaults in place.
                                var parsed = JsonDocument.Parse(request.Settings);
                                var root = parsed.RootElement;
                                // Each key is read with TryGetJsonProperty, so PascalCase and
                                // camelCase both work, and a missing key keeps its default. For
                                // example, {"labelName":"Revenue"} gives LabelName Revenue,
                                // TableIndex 0, LabelColumnName Name and ValueColumnName Value.
                                // TileIndex and the filter type are always fixed.
                                svSettings = new
                                {
                                    FormatText = TryGetJsonProperty(root, "FormatText", out var ft) ? ft.GetString() : null,
                                    TableIndex = TryGetJsonProperty(root, "TableIndex", out var ti) ? ti.GetInt32() : 0,
                                    LabelColumnName = TryGetJsonProperty(root, "LabelColumnName", out var lc) ? lc.GetString() : "Name",
                                    LabelName = TryGetJsonProperty(root, "LabelName", out var ln) ? ln.GetString() : null,
                                    ValueColumnName = TryGetJsonProperty(root, "ValueColumnName", out var vc) ? vc.GetString() : "Value",
                                    TileIndex = 0,
                                    LastFrontendDashboardFilterType = "DashboardPanelSingleValue"
                                };
                            }
                            catch (JsonException ex)
                            {
                                Log.Warning(ex, "API: Failed to parse SingleValue settings, using defaults.");
                            }
                        }
                        // The anonymous object is serialized further down, with its PascalCase
                        // property names, as the selector's configuration.
                        selectorConfig = svSettings;

                        Log.Information("API: Creating SelectorSingleValueFromLabel. CalculatorTitle={CalculatorTitle} LabelName={LabelName}",
                            calculatorTblBlock.BlockTitle, svSettings.LabelName);
                    }
                    else if (!string.IsNullOrEmpty(request.Settings) && request.Settings.Contains("columnNames", StringComparison.OrdinalIgnoreCase))
                    {
                        // Accept both PascalCase and camelCase for the ColumnNames array.
                        selectorOperator = "SelectorMultiColumns";
                        // This branch is chosen by a plain substring test on the raw settings
                        // text, so the word appearing anywhere in it, even inside a value, selects
                        // it. The defaults are 10 rows, no sort column, descending order, not
                        // reversed, and the panel type recorded as the last filter type.
                        var mcSettings = new { FormatText = (string)null, PanelDataReversed = false, TableIndex = 0, ColumnNames = new List<string>(), MaxRows = 10, SortColumnName = (string)null, SortAscending = false, TileIndex = 0, LastFrontendDashboardFilterType = request.PanelType };
                        try
                        {
                            var parsed = JsonDocument.Parse(request.Settings);
                            var root = parsed.RootElement;
                            // A ColumnNames value that is not an array is ignored, and null or
                            // empty entries are dropped, so ["Case","","Activity"] yields [Case,
                            // Activity].
                            var columnNames = new List<string>();
                            if (TryGetJsonProperty(root, "ColumnNames", out var colArr) && colArr.ValueKind == JsonValueKind.Array)
                            {
                                foreach (var item in colArr.EnumerateArray())
                                {
                                    var colName = item.GetString();
                                    if (!string.IsNullOrEmpty(colName)) columnNames.Add(colName);
                                }
                            }
                            // The booleans use &&, so an absent key means false; MaxRows falls
                            // back to 10 and TableIndex to 0. For example,
                            // {"ColumnNames":["A","B"],"MaxRows":5} gives two columns, 5 rows and
                            // no sort column.
                            mcSettings = new
                            {
                                FormatText = TryGetJsonProperty(root, "FormatText", out var fmt) ? fmt.GetString() : null,
                                PanelDataReversed = TryGetJsonProperty(root, "PanelDataReversed", out var pdr) && pdr.GetBoolean(),
                                TableIndex = TryGetJsonProperty(root, "TableIndex", out var ti) ? ti.GetInt32() : 0,
                                ColumnNames = columnNames,
                                MaxRows = TryGetJsonProperty(root, "MaxRows", out var mr) ? mr.GetInt32() : 10,
                                SortColumnName = TryGetJsonProperty(root, "SortColumnName", out var scn) ? scn.GetString() : null,
                                SortAscending = TryGetJsonProperty(root, "SortAscending", out var sa) && sa.GetBoolean(),
                                TileIndex = 0,
                                LastFrontendDashboardFilterType = request.PanelType
                            };
                        }
                        catch (JsonException ex)
                        {
                            Log.Warning(ex, "API: Failed to parse MultiColumn settings, using defaults.");
                        }
                        selectorConfig = mcSettings;
                        Log.Information("API: Creating SelectorMultiColumns. CalculatorTitle={CalculatorTitle} ColumnCount={ColumnCount}",
                            calculatorTblBlock.BlockTitle, mcSettings.ColumnNames?.Count ?? 0);
                    }
                    else
                    {
                        // The full-calculator selector points at the calculator through
                        // PanelDataSource, with an empty table name and source type and table
                        // index 0; the request's settings are not read for this configuration.
                        selectorOperator = "SelectorFullCalculator";
                        selectorConfig = new
                        {
                            PanelDataSource = calculatorTblBlock.BlockId,
                            TableName = "",
                            TypeSource = "",
                            SpecialTableIndex = 0,
                            LastFrontendDashboardFilterType = request.PanelType
                        };
                        Log.Information("API: Creating SelectorFullCalculator. CalculatorTitle={CalculatorTitle}",
                            calculatorTblBlock.BlockTitle);
                    }

                    // The selector is created in the calculator's own notebook as block type 3
                    // with the serialized configuration. Its title falls back from the panel title
                    // to the calculator title to a fixed label. The user id may be null here,
                    // unlike the dashboard endpoints, which substitute Guid.Empty.
                    var selectorBlock = _notebookService.CreateBlock(
                        calculatorTblBlock.NotebookId,
                        3,       // Block type: Selector
                        selectorOperator,
                        request.Title ?? calculatorTblBlock.BlockTitle ?? "Dashboard Selector",
                        $"Auto-created {selectorOperator} for calculator {calculatorTblBlock.BlockTitle}",
                        JsonSerializer.Serialize(selectorConfig),
                        null,    // Root block
                        User.GetValdetorUserId());

                    // A null block means creation failed; the request stops with 400 and no panel
                    // is created.
                    if (selectorBlock == null)
                    {
                        return BadRequest(Build400("Selector creation failed", $"Failed to create {selectorOperator} block for calculator. Check server logs for details.", "SELECTOR_CREATION_FAILED"));
                    }

                    // Set parent to the calculator block
                    selectorBlock.ParentId = calculatorTblBlock.BlockId;
                    // The selector was created with no parent, so its link to the calculator is
                    // set afterwards and saved with a separate update.
                    _dbService.Database.Blocks.Update(selectorBlock);

                    Log.Information("API: Created selector block. SelectorOperator={SelectorOperator} SelectorBlockId={SelectorBlockId} ParentBlockId={ParentBlockId} CalculatorTitle={CalculatorTitle}",
                        selectorOperator, selectorBlock.BlockId, calculatorTblBlock.BlockId, calculatorTblBlock.BlockTitle);

                    // From here on, the panel is attached to the selector, not to the calculator
                    // block the client sent, and the response's BlockId shows the selector id.
                    resolvedBlockId = selectorBlock.BlockId;

                    // Add the SelectorBlock + its DashboardBlock to the cached notebook so
                    // executing the dashboard panel doesn't blow up on "Block not found".
                    // Without this the new selector lives only in the DB until the project
                    // reloads, and the notebook executor looks it up in the project cache.
                    AddDashboardBlockToNotebookCache(selectorBlock, calculatorTblBlock, projectId);
                }
            }

            // Position values must be zero or more, so 0,0 is allowed; width and height are not
            // checked here.
            if (request.Row < 0 || request.Column < 0)
            {
                return BadRequest(Build400("Invalid position", "Row and Column must be >= 0.", "INVALID_POSITION"));
            }

            try
            {
                // The dashboard must exist under the route's project, or the panel is not created.
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                // This may be null and is passed to CreatePanel as it stands.
                var userId = User.GetValdetorUserId();
                // resolvedBlockId is used instead of request.BlockId, and the settings string is
                // stored exactly as sent.
                var result = _dashboardService.CreatePanel(
                    dashboardId,
                    request.Title,
                    request.Description,
                    request.PanelType,
                    resolvedBlockId,
                    request.Row,
                    request.Column,
                    request.Width,
                    request.Height,
                    request.Settings,
                    userId);

                // Service failures return 400 with the service message or a generic one.
                if (!result.IsSuccess)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                var response = new DashboardPanelReturn
                {
                    PanelId = result.Panel.DashboardPanelId,
                    DashboardId = result.Panel.DashboardId,
                    Title = result.Panel.Title,
                    Description = result.Panel.Descrition,
                    PanelType = result.Panel.DashboardPanelClassname,
                    BlockId = result.Panel.BlockId,
                    Row = result.Panel.Row,
                    Column = result.Panel.Column,
                    Width = result.Panel.SizeX,
                    Height = result.Panel.SizeY,
                    Settings = result.Panel.SpecialSettings,
                    DateCreated = result.Panel.DateCreated,
                    DateModified = result.Panel.DateModified
                };

                Log.Information("API: Created panel. PanelTitle={PanelTitle} PanelId={PanelId} DashboardId={DashboardId} ProjectId={ProjectId}",
                    request.Title, response.PanelId, dashboardId, projectId);

                // Add panel to cached dashboard
                var cachedProject = ValdetorCache.GetProjectIfLoaded(projectId);
                // The cache update is best effort: when no project is loaded or no matching cached
                // dashboard is found, it is skipped and the request still succeeds.
                if (cachedProject != null)
                {
                    // If no cached dashboard has this id, a cached notebook with the same id is
                    // tried and its NotebookDashboard used instead.
                    var cachedDashboard = cachedProject.FindDashboardById(dashboardId)
                        ?? (cachedProject.FindNotebookById(dashboardId))?.NotebookDashboard;
                    if (cachedDashboard != null)
                    {
                        // The stored panel row is turned into a cached panel object; a null
                        // conversion is skipped without an error.
                        var dashboardPanel = DashboardIO.CreateDashboardPanelFromTbl(result.Panel);
                        if (dashboardPanel != null)
                        {
                            cachedDashboard.AddDashboardPanel(dashboardPanel, false);
                            Log.Debug("API: Added panel to cached dashboard. PanelTitle={PanelTitle} DashboardId={DashboardId}",
                                request.Title, dashboardId);
                        }
                    }
                }

                // The Location header points at the detailed panel list for the dashboard, because
                // this controller has no action that returns a single panel.
                return CreatedAtAction(
                    nameof(GetDashboardPanelsDetailed),
                    new { tenantId, projectId, dashboardId },
                    response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Updates an existing panel.
        /// </summary>
        [HttpPut("{dashboardId}/panels/{panelId}")]
        [ProducesResponseType(typeof(DashboardPanelReturn), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public ActionResult<DashboardPanelReturn> UpdatePanel(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId,
            [FromRoute] Guid panelId,
            [FromBody] UpdateDashboardPanelRequest request)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                // The panel must belong to the route's dashboard; a panel id from another
                // dashboard gets 404 as a missing Panel.
                var existingPanel = _dashboardService.GetPanelById(panelId);
                if (existingPanel == null || existingPanel.DashboardId != dashboardId)
                {
                    return NotFound(Build404("Panel", panelId));
                }

                var userId = User.GetValdetorUserId();
                // Every request field is forwarded as sent; unlike CreatePanel, this action does
                // no panel-type validation and creates no selector.
                var result = _dashboardService.UpdatePanel(
                    panelId,
                    request.Title,
                    request.Description,
                    request.PanelType,
                    request.BlockId,
                    request.Row,
                    request.Column,
                    request.Width,
                    request.Height,
                    request.Settings,
                    userId);

                if (!result.IsSuccess)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                var response = new DashboardPanelReturn
                {
                    PanelId = result.Panel.DashboardPanelId,
                    DashboardId = result.Panel.DashboardId,
                    Title = result.Panel.Title,
                    Description = result.Panel.Descrition,
                    PanelType = result.Panel.DashboardPanelClassname,
                    BlockId = result.Panel.BlockId,
                    Row = result.Panel.Row,
                    Column = result.Panel.Column,
                    Width = result.Panel.SizeX,
                    Height = result.Panel.SizeY,
                    Settings = result.Panel.SpecialSettings,
                    DateCreated = result.Panel.DateCreated,
                    DateModified = result.Panel.DateModified
                };

                Log.Information("API: Updated panel. PanelTitle={PanelTitle} PanelId={PanelId} DashboardId={DashboardId}",
                    response.Title, panelId, dashboardId);
                // 200 with the panel as saved, mapped the same way as in CreatePanel.
                return Ok(response);
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        /// <summary>
        /// Deletes a panel from a dashboard.
        /// </summary>
        [HttpDelete("{dashboardId}/panels/{panelId}")]
        [ProducesResponseType(204)]
        [ProducesResponseType(typeof(ProblemDetails), 400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 500)]
        public async Task<ActionResult> DeletePanel(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid dashboardId,
            [FromRoute] Guid panelId)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.IsAuthorized)
            {
                return Unauthorized(authResult.ErrorMessage);
            }

            try
            {
                var dashboard = _dashboardService.GetDashboardById(dashboardId);
                if (dashboard == null || dashboard.ProjectId != projectId)
                {
                    return NotFound(Build404("Dashboard", dashboardId));
                }

                var existingPanel = _dashboardService.GetPanelById(panelId);
                if (existingPanel == null || existingPanel.DashboardId != dashboardId)
                {
                    return NotFound(Build404("Panel", panelId));
                }

                // The checks above ensure the panel belongs to this dashboard and project before
                // the awaited delete runs.
                var result = await _dashboardService.DeletePanelAsync(panelId);

                if (!result.IsSuccess)
                {
                    return BadRequest(Build400("Operation failed", result.ErrorMessage ?? "The operation could not be completed.", null));
                }

                Log.Information("API: Deleted panel. PanelId={PanelId} DashboardId={DashboardId}",
                    panelId, dashboardId);
                // 204 with an empty body after a successful delete.
                return NoContent();
            }
            catch (Exception ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError,
                    LogAndBuild500(ex, System.Reflection.MethodInfo.GetCurrentMethod()?.Name ?? "Unknown", tenantId, projectId));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds the newly-created SelectorBlock and its paired DashboardBlock to the
        /// notebook cache. Without this step, the notebook executor can't find the selector
        /// by BlockId (it looks it up in the project cache) and execution fails with
        /// "Block not found in notebook".
        /// </summary>
        private void AddDashboardBlockToNotebookCache(TblBlock selectorTblBlock, TblBlock calculatorTblBlock, Guid projectId)
        {
            // Any exception is caught and logged as a warning, so panel creation still succeeds;
            // the selector is already in the database, and only the cache update is lost.
            try
            {
                var cachedProject = ValdetorCache.GetProjectIfLoaded(projectId);
                // A project or notebook that is not cached is logged at Debug level, since there
                // is nothing in memory to patch; a missing parent calculator is logged as a
                // Warning.
                if (cachedProject == null)
                {
                    Log.Debug("API: Project not in cache, skipping DashboardBlock cache update. ProjectId={ProjectId}", projectId);
                    return;
                }

                var cachedNotebook = cachedProject.FindNotebookById(selectorTblBlock.NotebookId);
                if (cachedNotebook == null)
                {
                    Log.Debug("API: Notebook not in cache, skipping DashboardBlock cache update. NotebookId={NotebookId}",
                        selectorTblBlock.NotebookId);
                    return;
                }

                // The parent must be the cached block object, not just its id, because the new
                // block's ParentBlock is set to this instance.
                var parentCachedBlock = cachedNotebook.Blocks.FirstOrDefault(b => b.BlockId == calculatorTblBlock.BlockId);
                if (parentCachedBlock == null)
                {
                    Log.Warning("API: Parent calculator block not found in notebook cache; DashboardBlock may not render until page refresh. CalculatorBlockId={CalculatorBlockId}",
                        calculatorTblBlock.BlockId);
                    return;
                }

                // Converts the database row into an engine block. The as-cast yields null for
                // anything that is not a DashboardBlock, which is logged as an error and skipped.
                var dashboardBlock = BlockIO.CreateValdetorBlockFromDatabaseBlock(selectorTblBlock) as DashboardBlock;
                if (dashboardBlock == null)
                {
                    Log.Error("API: Failed to create DashboardBlock from TblBlock. SelectorBlockId={SelectorBlockId}",
                        selectorTblBlock.BlockId);
                    return;
                }

                // The parent is linked before the block is added, so it enters the notebook
                // already attached to its calculator.
                dashboardBlock.ParentBlock = parentCachedBlock;
                cachedNotebook.AddBlock(dashboardBlock, false);

                Log.Information("API: Added DashboardBlock to notebook cache. DashboardBlockId={DashboardBlockId} NotebookId={NotebookId} ParentCalculatorBlockId={ParentCalculatorBlockId}",
                    dashboardBlock.BlockId, cachedNotebook.NotebookId, parentCachedBlock.BlockId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "API: Failed to add DashboardBlock to notebook cache. Panel may not render until page refresh.");
            }
        }

        // Valid panel types hashset
        private static readonly HashSet<string> ValidPanelTypes = new()
        {
            "DashboardPanelSingleValue",
            "DashboardPanelCalculator",
            "DashboardPanelDataTable",
            "DashboardPanelDashboardNote",
            "DashboardPanelProcessMap",
            "DashboardPanelRecommendationSentence",
            "DashboardPanelHorizontalBarChart"
        };

        // Panel types that require a block (note is standalone)
        private static readonly HashSet<string> PanelTypesRequiringBlock = new()
        {
            "DashboardPanelSingleValue",
            "DashboardPanelCalculator",
            "DashboardPanelDataTable",
            "DashboardPanelProcessMap",
            "DashboardPanelRecommendationSentence",
            "DashboardPanelHorizontalBarChart"
        };

        #endregion
    }
}
