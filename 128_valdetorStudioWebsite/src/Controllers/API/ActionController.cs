using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.SuperLogging;
using valdetor.Studio.Api.Dto.Action;
using valdetor.Studio.Api.Helpers;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// API controller for managing actions. Provides endpoints for creating, updating, deleting, and managing actions.
    /// </summary>
    /// <remarks>
    /// This controller provides a complete API for action management operations.
    /// Actions are automated processes that can be triggered manually, on a schedule, or by events (e.g., Python scripts).
    /// Each action contains steps and triggers that define when and how it executes.
    /// All endpoints except the unauthorized ping validate that the user has access to the requested tenant and project.
    /// </remarks>
    [Route("api/{tenantId}/{projectId}/[controller]")]
    [RequestSizeLimit(1073741824)]
    public class ActionController : valdetor.Studio.Api.Controllers.PublicApiControllerBase
    {
        private readonly ValdetorDbService _dbService;
        private readonly ActionDomainService _actionService;

        /// <summary>
        /// Initializes a new instance of the ActionController class.
        /// </summary>
        /// <param name="dbService">The database service for accessing repositories.</param>
        /// <param name="actionService">The action domain service for business logic operations.</param>
        public ActionController(ValdetorDbService dbService, ActionDomainService actionService)
        {
            ArgumentNullException.ThrowIfNull(dbService);
            ArgumentNullException.ThrowIfNull(actionService);
            _dbService = dbService;
            _actionService = actionService;
            // Full permissions are initialised on the shared database service once per controller
            // instance. Access is restricted only by the per-request tenant and project check in
            // each endpoint.
            _dbService.InitFullPermissions(null);
        }

        /// <summary>
        /// Unauthorized ping endpoint for testing authentication.
        /// </summary>
        /// <returns>A success message.</returns>
        [HttpGet]
        [Route("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            return Ok("Ping Successful");
        }

        /// <summary>
        /// Ping endpoint for testing access to a specific tenant and project.
        /// </summary>
        /// <param name="tenantId">The tenant ID to ping.</param>
        /// <param name="projectId">The project ID to ping.</param>
        /// <returns>A success message if the user has access; otherwise, an unauthorized response.</returns>
        [HttpGet]
        [Route("ping")]
        public ActionResult<string> Ping([FromRoute] Guid tenantId,
                [FromRoute] Guid projectId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            return Ok($"Ping Successful (tenant id: {tenantId})");
        }

        /// <summary>
        /// Retrieves all actions for a project.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <returns>A list of actions with processing status.</returns>
        [HttpGet]
        public ActionResult<ActionListReturn> GetAllActions(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            try
            {
                var actionDtos = _actionService.GetActionsForProject(projectId);

                // TotalCount is the number of items returned, since this endpoint does not page.
                var actionReturns = actionDtos.Select(MapToActionReturn).ToList();

                var result = new ActionListReturn
                {
                    Actions = actionReturns,
                    TotalCount = actionReturns.Count
                };

                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Retrieves a specific action by ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID.</param>
        /// <returns>The action details.</returns>
        [HttpGet]
        [Route("{actionId}")]
        public ActionResult<ActionReturn> GetAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            try
            {
                var action = _actionService.Find(actionId, "UTC");

                // Actions from another project are reported as not found rather than forbidden.
                // This way a caller authorized for one project cannot tell that an ID exists
                // elsewhere. The same check guards every endpoint that takes an actionId.
                if (action == null || action.ProjectId != projectId)
                {
                    return NotFound(new { error = "Action not found", actionId });
                }

                return Ok(MapToActionReturn(action));
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Creates a new action.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="request">The action creation request.</param>
        /// <returns>The created action details.</returns>
        [HttpPost]
        public ActionResult<ActionReturn> CreateAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromBody] CreateActionRequest request)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            // Model validation runs only after authorization, so unauthorized callers always
            // receive 401 even when the body is invalid. UpdateAction does not check ModelState.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            try
            {
                var addActionDto = new AddActionDto
                {
                    ProjectId = projectId,
                    ActionName = request.Name,
                    Description = request.Description,
                    Disabled = !request.IsEnabled,
                    MaxRunTime = request.MaxRunTime,
                    ActionSteps = request.Steps.Select((s, i) => new ActionStepDto
                    {
                        ActionStepNumber = s.StepNumber > 0 ? s.StepNumber : i + 1,
                        ActionStepType = s.StepType,
                        Description = s.Description,
                        ActionStepSettings = s.Settings
                    }).ToArray(),
                    ActionTriggers = request.Triggers?.Select(t => new ActionTriggerDto
                    {
                        ActionTriggerType = Enum.TryParse<ActionTriggerType>(t.TriggerType, true, out var triggerType)
                            ? triggerType
                            : ActionTriggerType.Scheduled,
                        Settings = t.Settings,
                        Frequency = t.Frequency,
                        EventName = t.EventName,
                        StartDate = t.StartDate?.ToDateTime(TimeOnly.MinValue) ?? DateTime.UtcNow
                    }).ToArray()
                };

                var actionId = _actionService.Add(addActionDto);
                // The action is read back after insert so the response carries generated fields
                // such as IDs and dates. If it cannot be read back, the action still exists even
                // though the response is 500.
                var createdAction = _actionService.Find(actionId, "UTC");

                if (createdAction == null)
                {
                    return StatusCode(500, new { error = "Action was created but could not be retrieved" });
                }

                Log.Information($"API: Created action '{request.Name}' (ID: {actionId}) in project {projectId}");

                // The response is 201 with a Location header built from the GetAction route and
                // the new action ID.
                return CreatedAtAction(nameof(GetAction),
                    new { tenantId, projectId, actionId },
                    MapToActionReturn(createdAction));
            }
            catch (DuplicateActionNameException)
            {
                return Conflict(new { error = "An action with this name already exists in the project" });
            }
            catch (ArgumentNullException exception)
            {
                return BadRequest(new { error = exception.Message });
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Updates an existing action.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID.</param>
        /// <param name="request">The action update request.</param>
        /// <returns>The updated action details.</returns>
        [HttpPut]
        [Route("{actionId}")]
        public ActionResult<ActionReturn> UpdateAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId,
            [FromBody] UpdateActionRequest request)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            try
            {
                var existingAction = _actionService.Find(actionId, "UTC");
                if (existingAction == null || existingAction.ProjectId != projectId)
                {
                    return NotFound(new { error = "Action not found", actionId });
                }

                var updateActionDto = new UpdateActionDto
                {
                    ActionName = request.Name ?? existingAction.ActionName,
                    Description = request.Description ?? existingAction.Description,
                    Disabled = request.IsEnabled.HasValue ? !request.IsEnabled.Value : existingAction.Disabled,
                    MaxRunTime = request.MaxRunTime ?? existingAction.MaxRunTime,
                    ActionEntities = existingAction.ActionEntities,
                    ActionSteps = request.Steps?.Select((s, i) => new ActionStepDto
                    {
                        ActionStepId = s.StepId ?? Guid.Empty,
                        ActionStepNumber = s.StepNumber ?? (i + 1),
                        ActionStepType = s.StepType ?? "Python",
                        Description = s.Description,
                        ActionStepSettings = s.Settings ?? "{}"
                    }).ToArray() ?? existingAction.ActionSteps,
                    ActionTriggers = request.Triggers?.Select(t => new ActionTriggerDto
                    {
                        ActionTriggerId = t.TriggerId ?? Guid.Empty,
                        ActionTriggerType = Enum.TryParse<ActionTriggerType>(t.TriggerType, true, out var triggerType)
                            ? triggerType
                            : existingAction.ActionTriggers?.FirstOrDefault(e => e.ActionTriggerId == t.TriggerId)?.ActionTriggerType ?? ActionTriggerType.Scheduled,
                        Settings = t.Settings,
                        Frequency = t.Frequency,
                        EventName = t.EventName,
                        StartDate = t.StartDate?.ToDateTime(TimeOnly.MinValue)
                            ?? existingAction.ActionTriggers?.FirstOrDefault(e => e.ActionTriggerId == t.TriggerId)?.StartDate
                            ?? DateTime.UtcNow
                    }).ToArray() ?? existingAction.ActionTriggers
                };

                // A name clash with another action in the project raises
                // DuplicateActionNameException, which is mapped to 409.
                _actionService.Update(actionId, updateActionDto);

                // The action is re-fetched after the update so the response shows what was
                // actually persisted, including any normalisation done by the service. The
                // null-forgiving operator assumes it still exists.
                var updatedAction = _actionService.Find(actionId, "UTC");

                // The name is logged with the same fallback used for the update, so the log shows
                // the effective name.
                Log.Information($"API: Updated action '{request.Name ?? existingAction.ActionName}' (ID: {actionId})");

                return Ok(MapToActionReturn(updatedAction!));
            }
            catch (DuplicateActionNameException)
            {
                return Conflict(new { error = "An action with this name already exists in the project" });
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Deletes an action.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID.</param>
        /// <returns>No content on success.</returns>
        [HttpDelete]
        [Route("{actionId}")]
        public ActionResult DeleteAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            try
            {
                var action = _actionService.Find(actionId, "UTC");
                if (action == null || action.ProjectId != projectId)
                {
                    return NotFound(new { error = "Action not found", actionId });
                }

                _actionService.Delete(actionId);

                Log.Information($"API: Deleted action (ID: {actionId}) from project {projectId}");

                return NoContent();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Enables an action.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID.</param>
        /// <returns>The updated action details.</returns>
        [HttpPost]
        [Route("{actionId}/enable")]
        public ActionResult<ActionReturn> EnableAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            try
            {
                var action = _actionService.Find(actionId, "UTC");
                if (action == null || action.ProjectId != projectId)
                {
                    return NotFound(new { error = "Action not found", actionId });
                }

                // Enabling an already enabled action goes through the same path and returns the
                // current state with 200.
                _actionService.Enable(actionId);

                // Re-fetch to get the updated state
                var updatedAction = _actionService.Find(actionId, "UTC");

                return Ok(MapToActionReturn(updatedAction!));
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Disables an action.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID.</param>
        /// <returns>The updated action details.</returns>
        [HttpPost]
        [Route("{actionId}/disable")]
        public ActionResult<ActionReturn> DisableAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            try
            {
                var action = _actionService.Find(actionId, "UTC");
                if (action == null || action.ProjectId != projectId)
                {
                    return NotFound(new { error = "Action not found", actionId });
                }

                _actionService.Disable(actionId);

                // Re-fetch to get the updated state
                var updatedAction = _actionService.Find(actionId, "UTC");

                return Ok(MapToActionReturn(updatedAction!));
            }
            catch (Exception exception)
            {
                Log.Error(exception, "API: Error in '" + MethodBase.GetCurrentMethod()?.Name + "'");
                return StatusCode(500, new { error = "Internal server error occurred" });
            }
        }

        /// <summary>
        /// Executes an action manually by adding it to the execution queue.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID to execute.</param>
        /// <returns>The execution queue entry with tracking information.</returns>
        [HttpGet]
        [Route("execute/{actionId}")]
        public ActionResult<valdetor.Studio.Api.Dto.ActionExecution.ActionExecutionItem> ExecuteAction(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId)
        {
            (var authorized, var errorMessage) = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authorized)
                return Unauthorized(errorMessage);

            // Find the action to verify it exists and belongs to the project
            var action = _dbService.Database.Actions.Find(actionId);

            if (action == null || action.ProjectId != projectId)
            {
                return NotFound(new { error = "Action not found", actionId });
            }

            // A null result from the queue is treated as a failure to enqueue and returned as 500.
            var executionItem = _dbService.Database.ActionExecutionQueues.AddToExecutionQueue(action);

            if (executionItem == null)
            {
                return StatusCode(500, new { error = "Failed to add action to execution queue", actionId });
            }

            var response = new valdetor.Studio.Api.Dto.ActionExecution.ActionExecutionItem
            {
                ActionId = executionItem.ActionId,
                ActionExecutionId = executionItem.ActionExecutionId,
                DateStarted = executionItem.DateStarted,
                DateEnded = executionItem.DateEnded,
                Status = executionItem.Status,
                Notes = executionItem.Notes
            };

            return Ok(response);
        }

        /// <summary>
        /// Executes an action manually by adding it to the execution queue (POST variant).
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="actionId">The action ID to execute.</param>
        /// <returns>The execution queue entry with tracking information.</returns>
        [HttpPost]
        [Route("{actionId}/execute")]
        public ActionResult<valdetor.Studio.Api.Dto.ActionExecution.ActionExecutionItem> ExecuteActionPost(
            [FromRoute] Guid tenantId,
            [FromRoute] Guid projectId,
            [FromRoute] Guid actionId)
        {
            // This delegates to the GET handler, which runs the authorization check, the project
            // ownership check and the queueing.
            return ExecuteAction(tenantId, projectId, actionId);
        }

        /// <summary>
        /// Maps a GetActionDto to an ActionReturn.
        /// </summary>
        /// <param name="dto">The action DTO to map.</param>
        /// <returns>The mapped action return object.</returns>
        private static ActionReturn MapToActionReturn(GetActionDto dto)
        {
            // Disabled is inverted into IsEnabled for API consumers. Null trigger or step
            // collections map to empty lists, so clients always receive arrays. Each child's
            // DateCreated is copied from the parent action, not from the child itself.
            return new ActionReturn
            {
                ActionId = dto.ActionId,
                ProjectId = dto.ProjectId,
                Name = dto.ActionName,
                Description = dto.Description,
                IsEnabled = !dto.Disabled,
                MaxRunTime = dto.MaxRunTime,
                ActionStatus = dto.ActionStatus,
                NextRunTime = dto.NextRunTime,
                LastRunTime = dto.LastRunTime,
                LastRunResult = dto.LastRunResult,
                DateCreated = dto.DateCreated,
                DateModified = dto.DateModified,
                CreatedBy = dto.CreatedBy,
                ModifiedBy = dto.ModifiedBy,
                Triggers = dto.ActionTriggers?.Select(t => new ActionTriggerReturn
                {
                    TriggerId = t.ActionTriggerId,
                    ActionId = dto.ActionId,
                    TriggerType = t.ActionTriggerType.ToString(),
                    Settings = t.Settings,
                    Frequency = t.Frequency,
                    EventName = t.EventName,
                    StartDate = DateOnly.FromDateTime(t.StartDate),
                    DateCreated = dto.DateCreated
                }).ToList() ?? new List<ActionTriggerReturn>(),
                Steps = dto.ActionSteps?.Select(s => new ActionStepReturn
                {
                    StepId = s.ActionStepId,
                    ActionId = dto.ActionId,
                    StepNumber = s.ActionStepNumber,
                    StepType = s.ActionStepType,
                    Description = s.Description,
                    Settings = s.ActionStepSettings,
                    DateCreated = dto.DateCreated
                }).ToList() ?? new List<ActionStepReturn>()
            };
        }
    }
}
