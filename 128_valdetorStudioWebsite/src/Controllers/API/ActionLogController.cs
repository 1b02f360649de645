/*
 * Serves tenant-scoped read endpoints over the action log: a filtered, paged list, summary counts
 * over the same filters, and a single entry by integer id. Each endpoint first checks tenant
 * access through AuthenticationHelper using only the user and tenant id, and returns 401 with an
 * Error object on failure. The database work sits in a try/catch, so any exception is logged with
 * the method name and turned into a 500 with a fixed message, and exception details never reach
 * the client. The list and single-entry endpoints both build their results through MapToDto, so
 * they share one response shape.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.ActionLog;
using valdetor.Studio.Api.Helpers;
using valdetor.SuperLogging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.Studio.Website.Controllers.API
{
  /// <summary>
  /// API controller for querying action log entries.
  /// Provides endpoints to search, filter, and paginate activity log data for a tenant.
  /// </summary>
  [Route("api/{tenantId}/[controller]")]
  public class ActionLogController : PublicApiControllerBase
  {
    /// <summary>
    /// Readonly, injected once, and shared by all three endpoints for queries.
    /// </summary>
    private readonly ValdetorDbService _dbService;

    /// <summary>
    /// Initializes the ActionLogController.
    /// </summary>
    /// <param name="dbService">Database service instance.</param>
    public ActionLogController(ValdetorDbService dbService)
    {
      // Construction fails with ArgumentNullException when no database service is supplied.
      ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
      _dbService = dbService;
      // Called before any endpoint runs; caller access is checked per request against the tenant
      // instead.
      _dbService.InitFullPermissions();
    }

    /// <summary>
    /// Queries action log entries for a tenant with optional filters and pagination.
    /// </summary>
    /// <param name="tenantId">Tenant identifier.</param>
    /// <param name="startDate">Start date (inclusive).</param>
    /// <param name="endDate">End date (inclusive).</param>
    /// <param name="page">Page number (1-based, default 1).</param>
    /// <param name="pageSize">Page size (1-1000, default 50).</param>
    /// <param name="activityName">Filter by activity name (partial match).</param>
    /// <param name="entityType">Filter by entity type (Dataset, Action, Dashboard, Project).</param>
    /// <param name="userEmail">Filter by user email (partial match).</param>
    /// <param name="outcome">Filter by outcome (Success, Error, Cancelled).</param>
    /// <param name="source">Filter by source (HTTP, BACKGROUND_JOB, SCHEDULED).</param>
    /// <param name="applicationLayer">Filter by application layer.</param>
    /// <param name="projectId">Filter by project identifier.</param>
    /// <param name="entityId">Filter by entity identifier.</param>
    /// <param name="minDurationMs">Minimum duration in milliseconds.</param>
    /// <returns>Paginated list of action log entries.</returns>
    /// <response code="200">Returns the paginated list of action logs.</response>
    /// <response code="401">User is not authorized to access this tenant.</response>
    /// <response code="500">Internal server error.</response>
    [HttpGet]
    [ProducesResponseType(typeof(ActionLogListReturn), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<ActionLogListReturn>> QueryActionLogs(
        [FromRoute] Guid tenantId,
        [FromQuery] DateOnly startDate,
        [FromQuery] DateOnly endDate,
        [FromQuery] int page = 1,
        [FromQuery] int pageSize = 50,
        [FromQuery] string activityName = null,
        [FromQuery] string entityType = null,
        [FromQuery] string userEmail = null,
        [FromQuery] string outcome = null,
        [FromQuery] string source = null,
        [FromQuery] string applicationLayer = null,
        [FromQuery] Guid? projectId = null,
        [FromQuery] Guid? entityId = null,
        [FromQuery] int? minDurationMs = null)
    {
      // Access is checked at tenant level only; projectId in the query acts purely as a filter,
      // not as an access check.
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(new { Error = authorization.ErrorMessage });
      }

      // Enforce reasonable page size limit
      page = Math.Max(1, page);
      // The page is raised to at least 1 and pageSize is clamped into 1..1000 before querying, so
      // page=0 with pageSize=5000 becomes page 1 of up to 1000 rows. These adjusted values, not
      // the requested ones, are echoed in the result.
      pageSize = Math.Clamp(pageSize, 1, 1000);

      // The try covers both the query and the mapping, so a failure in either ends in the same
      // 500.
      try
      {
        // The filters are passed by position, and several share the string type, so reordering
        // them against the repository signature would shift filters silently without a compile
        // error. The returned totalCount lets a client compute the page count, for example 2345
        // with pageSize 50 gives 47 pages.
        var (logs, totalCount) = await _dbService.Database.ActionLogs.QueryByTenantAsync(
            tenantId, startDate, endDate, activityName, entityType, userEmail,
            outcome, source, applicationLayer, projectId, entityId,
            minDurationMs, page, pageSize);

        // Each row goes through MapToDto, and paging values are echoed so the client can request
        // the next page.
        var result = new ActionLogListReturn
        {
          Logs = logs.Select(MapToDto).ToList(),
          TotalCount = totalCount,
          Page = page,
          PageSize = pageSize
        };
        return Ok(result);
      }
      catch (Exception exception)
      {
        // The full exception goes only to the log; the client receives a generic message.
        Log.Error(exception, "API: Error querying action logs in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
        return StatusCode(500, new { Error = "Internal server error occurred while querying action logs" });
      }
    }

    /// <summary>
    /// Gets summary statistics for action logs within a tenant.
    /// </summary>
    /// <param name="tenantId">Tenant identifier.</param>
    /// <param name="startDate">Start date (inclusive).</param>
    /// <param name="endDate">End date (inclusive).</param>
    /// <param name="activityName">Filter by activity name (partial match).</param>
    /// <param name="entityType">Filter by entity type (Dataset, Action, Dashboard, Project).</param>
    /// <param name="userEmail">Filter by user email (partial match).</param>
    /// <param name="outcome">Filter by outcome (Success, Error, Cancelled).</param>
    /// <param name="source">Filter by source (HTTP, BACKGROUND_JOB, SCHEDULED).</param>
    /// <param name="applicationLayer">Filter by application layer.</param>
    /// <param name="projectId">Filter by project identifier.</param>
    /// <param name="entityId">Filter by entity identifier.</param>
    /// <param name="minDurationMs">Minimum duration in milliseconds.</param>
    /// <returns>Summary statistics.</returns>
    /// <response code="200">Returns the summary statistics.</response>
    /// <response code="401">User is not authorized to access this tenant.</response>
    /// <response code="500">Internal server error.</response>
    [HttpGet("summary")]
    [ProducesResponseType(typeof(ActionLogSummaryReturn), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<ActionLogSummaryReturn>> GetSummary(
        [FromRoute] Guid tenantId,
        [FromQuery] DateOnly startDate,
        [FromQuery] DateOnly endDate,
        [FromQuery] string activityName = null,
        [FromQuery] string entityType = null,
        [FromQuery] string userEmail = null,
        [FromQuery] string outcome = null,
        [FromQuery] string source = null,
        [FromQuery] string applicationLayer = null,
        [FromQuery] Guid? projectId = null,
        [FromQuery] Guid? entityId = null,
        [FromQuery] int? minDurationMs = null)
    {
      // The same tenant-only check as the list endpoint; there is no paging here, so the counts
      // cover every matching row.
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(new { Error = authorization.ErrorMessage });
      }

      try
      {
        // Takes the same filter list, in the same order, as QueryActionLogs minus page and
        // pageSize, so a summary matches the list it describes.
        var summary = await _dbService.Database.ActionLogs.GetSummaryByTenantAsync(
            tenantId, startDate, endDate, activityName, entityType, userEmail,
            outcome, source, applicationLayer, projectId, entityId, minDurationMs);

        // The TopActivities pairs are reshaped into ActivityCount objects in their enumeration
        // order, while the three breakdown collections are passed through unchanged.
        var result = new ActionLogSummaryReturn
        {
          TotalCount = summary.TotalCount,
          SuccessCount = summary.SuccessCount,
          ErrorCount = summary.ErrorCount,
          CancelledCount = summary.CancelledCount,
          TopActivities = summary.TopActivities
                .Select(kv => new ActivityCount { ActivityName = kv.Key, Count = kv.Value })
                .ToList(),
          CountByEntityType = summary.EntityTypeBreakdown,
          CountBySource = summary.SourceBreakdown,
          CountByApplicationLayer = summary.ApplicationLayerBreakdown
        };
        return Ok(result);
      }
      catch (Exception exception)
      {
        Log.Error(exception, "API: Error getting action log summary in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
        return StatusCode(500, new { Error = "Internal server error occurred while getting summary" });
      }
    }

    /// <summary>
    /// Gets a specific action log entry by ID.
    /// </summary>
    /// <param name="tenantId">Tenant identifier.</param>
    /// <param name="actionLogId">Action log identifier.</param>
    /// <returns>The action log entry.</returns>
    /// <response code="200">Returns the action log entry.</response>
    /// <response code="401">User is not authorized to access this tenant.</response>
    /// <response code="404">Action log not found.</response>
    /// <response code="500">Internal server error.</response>
    [HttpGet("{actionLogId:int}")]
    [ProducesResponseType(typeof(ActionLogReturn), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(500)]
    public ActionResult<ActionLogReturn> GetActionLog(
        [FromRoute] Guid tenantId,
        [FromRoute] int actionLogId)
    {
      // The :int route constraint means only integer segments reach this endpoint; other segments
      // do not match this route.
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTenant(User, tenantId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(new { Error = authorization.ErrorMessage });
      }

      try
      {
        // Get all logs and find by ID with tenant check
        var allLogs = _dbService.Database.ActionLogs.GetAll();
        // Both the id and the TenantId must match, so an id that belongs to another tenant returns
        // the same 404 as an id that does not exist.
        var log = allLogs.FirstOrDefault(l => l.ActionlogId == actionLogId && l.TenantId == tenantId);

        if (log == null)
        {
          return NotFound(new { Error = $"Action log with ID '{actionLogId}' not found for this tenant" });
        }

        // Mapped with the same MapToDto as the list, so a single entry and a list item have
        // identical shapes.
        return Ok(MapToDto(log));
      }
      catch (Exception exception)
      {
        // The log message includes the requested id to help trace the failing lookup.
        Log.Error(exception, $"API: Error getting action log {actionLogId} in '" + System.Reflection.MethodBase.GetCurrentMethod()?.Name + "'");
        return StatusCode(500, new { Error = "Internal server error occurred while retrieving action log" });
      }
    }

    /// <summary>
    /// Maps a database entity to the API DTO.
    /// </summary>
    /// <param name="log">The database entity.</param>
    /// <returns>The API DTO.</returns>
    private static ActionLogReturn MapToDto(TblActionlog log)
    {
      // A static field-by-field copy with no instance state; a TblActionlog column reaches API
      // callers only if it is added here.
      return new ActionLogReturn
      {
        ActionLogId = log.ActionlogId,
        SessionId = log.SessionId,
        ActivityName = log.ActivityName,
        StartDate = log.StartDate,
        StartTime = log.StartTime,
        DurationMilliseconds = log.DurationMilliseconds,
        UserEmail = log.UserEmail,
        EntityType = log.EntityType,
        EntityId = log.EntityId,
        EntityName = log.EntityName,
        ParentEntityId = log.ParentEntityId,
        ParentEntityName = log.ParentEntityName,
        ProjectId = log.ProjectId,
        ProjectName = log.ProjectName,
        Outcome = log.Outcome,
        ErrorMessage = log.ErrorMessage,
        Source = log.Source,
        ApplicationLayer = log.ApplicationLayer,
        MachineName = log.MachineName,
        ActivityDetails = log.ActivityDetails,
        ExecutionId = log.ExecutionId,
        CaseCount = log.CaseCount,
        EventCount = log.EventCount
      };
    }
  }
}
