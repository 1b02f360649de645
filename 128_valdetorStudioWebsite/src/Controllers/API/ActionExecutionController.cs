using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Storage;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.ActionExecution;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Shared.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace valdetor.Studio.Website.Controllers.API
{
  /// <summary>
  /// ActionExecutionController is the responsible for HTTP API commands related to the Action Executor.
  /// </summary>
  [Route("api/{tenantId}/{projectId}/[controller]")]
  [RequestSizeLimit(1024 * 1024 * 1024)] // 1GB request size limit for execution package uploads
  public class ActionExecutionController : PublicApiControllerBase
  {
    private ValdetorDbService _dbService;

    /// <summary>
    /// Initializes the ActionExecutionController
    /// </summary>
    /// <param name="dbService">An instance of the ValdetorDBService class for database access.</param>
    /// <param name="datasetUploadService">An instance of the DatasetUploadService.</param>
    /// <param name="datasetService">An instance of the DatasetService.</param>
    public ActionExecutionController(ValdetorDbService dbService, DatasetUploadService datasetUploadService, DatasetService datasetService)
    {
      ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
      ArgumentNullException.ThrowIfNull(datasetUploadService, nameof(datasetUploadService));
      _dbService = dbService;
      _dbService.InitFullPermissions();
    }

    /// <summary>
    /// Checks if the ActionExecution API is accessible and authentication is correct.
    /// </summary>
    /// <returns>a 200 response if all passed.</returns>
    [HttpGet("unauthorized-ping")]
    [AllowAnonymous]
    public ActionResult<string> UnauthorizedPing()
    {
      return Ok("Ping Successful");
    }

    /// <summary>
    /// Checks if the ActionExecution API is accessible and the user is authorized for the project.
    /// </summary>
    /// <returns>a success status with a ping message.</returns>
    /// <response code="200">The ping was successful.</response>
    /// <response code="401">The user is not authorized to access the project</response>
    /// <response code="500">If an internal server error occurs during processing.</response>
    [HttpGet("ping")]
    public ActionResult<string> Ping([FromRoute] Guid tenantId, [FromRoute] Guid projectId)
    {
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(authorization.ErrorMessage);
      }

      return Ok($"Ping Successful (tenant id: {tenantId})");
    }

    /// <summary>
    /// Returns a list of packages that were executed as a part of this aciton .
    /// </summary>
    /// <param name="actionId">Unique identifier of the action to return executions for.</param>
    /// <returns>a sucess status with a list of execution results.</returns>
    /// <response code="200">Returns the list of the executions of the specified action.</response>
    /// <response code="401">The user is not authorized to access the project</response>
    /// <response code="404">The action was not found in the project.</response>
    /// <response code="500">If an internal server error occurs during processing.</response>
    [HttpGet("action/{actionId}")]
    public ActionResult<ActionExecutionsReturn> GetActionExecutions([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromRoute] Guid actionId)
    {
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(authorization.ErrorMessage);
      }

      var foundAction = _dbService.Database.Actions.Find(actionId);
      if (foundAction == null || foundAction.ProjectId != projectId)
      {
        return NotFound(new { Reason = "Can't find action", ActionId = actionId });
      }

      var actions = new List<ActionExecutionItem>();

      var executions = _dbService.Database.ActionExecutionQueues.GetByAction(actionId);

      foreach (var result in executions)
      {
        var actionExecution = new ActionExecutionItem()
        {
          ActionId = result.ActionId,
          ActionExecutionId = result.ActionExecutionId,
          DateStarted = result.DateStarted,
          DateEnded = result.DateEnded,
          Status = result.Status,
          Notes = result.Notes
        };

        actions.Add(actionExecution);
      }

      var returnStatus = new ActionExecutionsReturn(actions);

      return Ok(returnStatus);
    }

    /// <summary>
    /// Fetches an execution result for the latest execution of a particular action.
    /// </summary>
    /// <param name="actionId">Unique identifier of the action to return.</param>
    /// <returns>a sucess status and the requested action.</returns>
    /// <response code="200">Returns the latest execution of the specified action.</response>
    /// <response code="401">The user is not authorized to access the project</response>
    /// <response code="404">No execution was found for the specified action.</response>
    /// <response code="500">If an internal server error occurs during processing.</response>
    [HttpGet("lastaction/{actionId}")]
    public ActionResult<ActionExecutionItem> GetLastActionExecution([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromRoute] Guid actionId)
    {
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(authorization.ErrorMessage);
      }

      var result = _dbService.Database.ActionExecutionQueues.GetLastByAction(actionId);
      if (result == null || _dbService.Database.Actions.Find(actionId)?.ProjectId != projectId)
      {
        var reason = new
        {
          Reason="Can't find action",
          ActionId = actionId
        };
        return NotFound(reason);
      }

      // Convert it to the object we return to the user.
      var action = new ActionExecutionItem()
      {
        ActionId = result.ActionId,
        ActionExecutionId = result.ActionExecutionId,
        DateStarted = result.DateStarted,
        DateEnded = result.DateEnded,
        Status = result.Status,
        Notes = result.Notes
      };
      return Ok(action);
    }

    /// <summary>
    /// Fetches an execution result for a particular execution id.
    /// </summary>
    /// <param name="executionId">Unique identifier of the execution to return.</param>
    /// <returns>a sucess status and the requested execution.</returns>
    /// <response code="200">Returns the requested execution.</response>
    /// <response code="401">The user is not authorized to access the project</response>
    /// <response code="404">The execution was not found.</response>
    /// <response code="500">If an internal server error occurs during processing.</response>
    [HttpGet("{ExecutionId}")]
    public ActionResult<ActionExecutionItem> GetActionExecution([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromRoute] Guid executionId)
    {
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(authorization.ErrorMessage);
      }

      var execution = _dbService.Database.ActionExecutionQueues.GetByExecutionId(executionId);

      if (execution == null || _dbService.Database.Actions.Find(execution.ActionId)?.ProjectId != projectId)
      {
        var reason = new
        {
          Reason = "Can't find action",
          ExecutionId = executionId
        };
        return NotFound(reason);
      }

      // Convert it to the object we return to the user.
      var action = new ActionExecutionItem()
      {
        ActionId = execution.ActionId,
        ActionExecutionId = execution.ActionExecutionId,
        DateStarted = execution.DateStarted,
        DateEnded = execution.DateEnded,
        Status = execution.Status,
        Notes = execution.Notes
      };
      return Ok(action);
    }

    /// <summary>
    /// Downloads the execution package zip file for a specific execution.
    /// </summary>
    /// <param name="executionId">Unique identifier of the execution to download.</param>
    /// <returns>The zip file containing the execution package.</returns>
    /// <response code="200">Returns the execution package zip file.</response>
    /// <response code="401">The user is not authorized to access the project.</response>
    /// <response code="404">The tenant, execution or zip file was not found.</response>
    /// <response code="500">If an internal server error occurs during processing.</response>
    [HttpGet("downloadpackage/{ExecutionId}")]
    public IActionResult DownloadPackage([FromRoute] Guid tenantId, [FromRoute] Guid projectId, [FromRoute] Guid executionId)
    {
      var authorization = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
      if (!authorization.IsAuthorized)
      {
        return Unauthorized(authorization.ErrorMessage);
      }

      // Get tenant info
      var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
      if (tenant == null)
      {
        return NotFound(new { Reason = "Tenant not found", ExecutionId = executionId });
      }

      // Get the execution
      var execution = _dbService.Database.ActionExecutionQueues.GetByExecutionId(executionId);
      if (execution == null || _dbService.Database.Actions.Find(execution.ActionId)?.ProjectId != projectId)
      {
        return NotFound(new { Reason = "Execution not found", ExecutionId = executionId });
      }

      // Try to read the zip file from TenantStorage
      var zipBytes = LoadExecutionPackageFromStorage(execution.ActionId, executionId, tenant.Name, _dbService);
      if (zipBytes == null)
      {
        return NotFound(new { Reason = "Zip file not found", ExecutionId = executionId });
      }

      return File(zipBytes, "application/zip", $"{executionId}.zip");
    }

    /// <summary>
    /// Reads an execution package from TenantStorage.
    /// </summary>
    /// <param name="actionId">The action ID.</param>
    /// <param name="executionId">The execution ID.</param>
    /// <param name="tenantName">The tenant name.</param>
    /// <param name="dbService">Database service.</param>
    /// <returns>The zip file bytes or null if not found.</returns>
    private byte[]? LoadExecutionPackageFromStorage(Guid actionId, Guid executionId, string tenantName, ValdetorDbService dbService)
    {
      var path = $"ExecutionPackages\\Actions\\{actionId}\\Executions\\{executionId}.zip";
      var tenantStorage = ValdetorStorageHelper.GetTenantStorage();
      return tenantStorage.ReadAllBytes(tenantName, path);
    }

  }

}
