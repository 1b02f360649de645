/*
 * An ASP.NET Core API serves AI investigations for a tenant and project given in the route:
 * listing, CRUD, dataset inputs, run control, chat messages, history, an event stream, reports and
 * output files. Because the controller implements IAsyncActionFilter, MVC runs
 * OnActionExecutionAsync before every action. That filter lets anonymous endpoints through and
 * answers 404 unless the route's tenant exists and is flagged PreRelease. Each action then repeats
 * an area authorization check against the same _dbService, returns 401 on failure, and otherwise
 * passes the work to IAiInvestigationService, turning null or false results into 404 or 502.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using valdetor.DatabaseRepository;
using valdetor.Studio.Api.Controllers;
using valdetor.Studio.Api.Dto.AiInvestigation;
using valdetor.Studio.Api.Helpers;
using valdetor.Studio.Shared.Services.AiInvestigation;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// Every action binds tenantId and projectId from this template as Guids, and the filter reads
    /// the raw tenantId from RouteData before that binding is seen by the action.
    /// </summary>
    [Route("api/{tenantId}/{projectId}/aiinvestigation")]
    public class AiInvestigationController : PublicApiControllerBase, IAsyncActionFilter
    {
        /// <summary>
        /// Shared by the filter's tenant lookup and by every action's call to AuthenticationHelper,
        /// so its state affects both gates.
        /// </summary>
        private readonly ValdetorDbService _dbService;
        private readonly IAiInvestigationService _service;

        public AiInvestigationController(ValdetorDbService dbService, IAiInvestigationService service)
        {
            ArgumentNullException.ThrowIfNull(dbService, nameof(dbService));
            ArgumentNullException.ThrowIfNull(service, nameof(service));
            _dbService = dbService;
            _service = service;

            // Called once per controller instance, before the filter or any action can touch the
            // database service, so both the tenant lookup and the authorization checks run against
            // the service after this call.
            dbService.InitFullPermissions();
        }

        /// <summary>
        /// NonAction stops MVC from routing this public method as an endpoint; it still runs as a
        /// filter around each action because the controller itself implements IAsyncActionFilter.
        /// </summary>
        [NonAction]
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            ArgumentNullException.ThrowIfNull(context, nameof(context));
            ArgumentNullException.ThrowIfNull(next, nameof(next));

            // The endpoint can be null outside endpoint routing; the null-conditional then skips
            // the anonymous shortcut and the request goes through the tenant gate.
            var endpoint = context.HttpContext.GetEndpoint();
            if (endpoint?.Metadata.GetMetadata<AllowAnonymousAttribute>() != null)
            {
                // Anonymous endpoints bypass the tenant gate entirely, so UnauthorizedPing answers
                // for any tenantId segment, even one that is not a Guid or names no tenant; next
                // is awaited once and the method returns so it is never invoked twice.
                await next();
                return;
            }

            // Feature is pre-release — restrict the whole controller to
            // preRelease tenants. Outside that cohort the endpoints return
            // 404 so the surface is invisible rather than 403 (which would
            // leak that a feature exists at all).
            if (!context.RouteData.Values.TryGetValue("tenantId", out var tenantValue) ||
                !System.Guid.TryParse(tenantValue?.ToString(), out var tenantId))
            {
                // Setting Result without calling next short-circuits the pipeline, so the action
                // never runs; for example a route segment of "abc" fails TryParse and yields 404.
                context.Result = new NotFoundResult();
                return;
            }

            // Returns null when no tenant has this id, which the next check treats the same as a
            // tenant that exists but is not pre-release.
            var tenant = _dbService.Database.Tenants.GetTenantById(tenantId);
            // An unknown tenant and a known tenant outside the pre-release cohort both produce the
            // same 404, so callers cannot tell them apart.
            if (tenant == null || !tenant.PreRelease)
            {
                context.Result = new NotFoundResult();
                return;
            }

            // Only now does the action run, and its own authorization check comes after this gate,
            // so a non-pre-release tenant gets 404 even for an authorized user.
            await next();
        }

        /// <summary>
        /// Carries AllowAnonymous, which the filter detects through endpoint metadata; it performs
        /// no authorization and no tenant lookup.
        /// </summary>
        [HttpGet("unauthorized-ping")]
        [AllowAnonymous]
        public ActionResult<string> UnauthorizedPing()
        {
            return Ok("Ping Successful");
        }

        [HttpGet("ping")]
        public ActionResult<string> Ping([FromRoute] System.Guid tenantId, [FromRoute] System.Guid projectId)
        {
            // The tuple's Item1 says whether the user may access this tenant and project, and
            // Item2 holds the message sent as the 401 body; every action below repeats this
            // pattern before touching the service.
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // For a tenant id of 1b4e28ba-2fa1-11d2-883f-0016d3cca427 the body is "Ping Successful
            // (tenant id: 1b4e28ba-2fa1-11d2-883f-0016d3cca427)".
            return Ok($"Ping Successful (tenant id: {tenantId})");
        }

        [HttpGet]
        public async Task<ActionResult<AiInvestigationListReturn>> List(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromQuery] int page = 1,
            [FromQuery] int pageSize = 50,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // page and pageSize arrive unvalidated with defaults 1 and 50; a query of page=0 or
            // pageSize=-5 reaches the service unchanged, so any range checks are the service's.
            var result = await _service.ListAsync(tenantId, projectId, page, pageSize, cancellationToken);
            return Ok(result);
        }

        [HttpGet("{aiInvestigationId}")]
        public async Task<ActionResult<AiInvestigationReturn>> Get(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            var result = await _service.GetAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            // A null result means the investigation was not found for this tenant and project,
            // mapped to 404.
            if (result == null)
            {
                return NotFound();
            }

            return Ok(result);
        }

        [HttpPost]
        public async Task<ActionResult<AiInvestigationReturn>> Create(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromBody] CreateAiInvestigationRequest request,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Creation needs at least one linked input; a missing or empty Inputs list returns 400
            // before the user id is read or the service is called.
            if (request.Inputs == null || request.Inputs.Count == 0)
            {
                return BadRequest("At least one input must be linked at creation.");
            }

            // The creator id comes from the "user_id" claim and must parse as a Guid; a missing or
            // malformed claim yields 401 even though the area check already passed.
            var userId = User.FindFirst("user_id")?.Value;
            if (string.IsNullOrEmpty(userId) || !System.Guid.TryParse(userId, out var createdByUserId))
            {
                return Unauthorized("Could not resolve user id from claims.");
            }

            var investigation = await _service.CreateAsync(tenantId, projectId, createdByUserId, request, cancellationToken);

            // Answers 201 with a Location header built from the Get action's route and these three
            // route values, and the created investigation as the body.
            return CreatedAtAction(nameof(Get),
                new { tenantId, projectId, aiInvestigationId = investigation.AiInvestigationId },
                investigation);
        }

        /// <summary>
        /// Update an existing investigation. 404 when the investigation is not found.
        /// </summary>
        [HttpPut("{aiInvestigationId}")]
        public async Task<ActionResult<AiInvestigationReturn>> Update(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            [FromBody] UpdateAiInvestigationRequest request,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // The service signals an unknown investigation with null, which becomes 404; otherwise
            // the updated investigation is returned with 200.
            var investigation = await _service.UpdateAsync(tenantId, projectId, aiInvestigationId, request, cancellationToken);
            if (investigation == null)
            {
                return NotFound();
            }

            return Ok(investigation);
        }

        [HttpDelete("{aiInvestigationId}")]
        public async Task<IActionResult> Delete(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // DeleteAsync returns false when nothing was removed, giving 404; a successful delete
            // answers 204 with no body.
            var removed = await _service.DeleteAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            if (!removed)
            {
                return NotFound();
            }

            return NoContent();
        }

        [HttpGet("{aiInvestigationId}/inputs")]
        public async Task<ActionResult<List<AiInvestigationInputReturn>>> GetInputs(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // No not-found mapping here: whatever the service returns, including an empty list, is
            // sent with 200.
            var inputs = await _service.GetInputsAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(inputs);
        }

        [HttpPut("{aiInvestigationId}/inputs")]
        public async Task<ActionResult<List<AiInvestigationInputReturn>>> ReplaceInputs(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            [FromBody] ReplaceInputsRequest request,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Replaces the dataset inputs with request.DatasetIds; false means the investigation
            // was not found and gives 404.
            var ok = await _service.ReplaceDatasetInputsAsync(tenantId, projectId, aiInvestigationId, request.DatasetIds, cancellationToken);
            if (!ok)
            {
                return NotFound();
            }

            // A second read after the replace makes the response reflect the inputs as stored
            // rather than echoing the request.
            var inputs = await _service.GetInputsAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(inputs);
        }

        [HttpGet("available-datasets")]
        public async Task<ActionResult<List<AvailableDatasetReturn>>> GetAvailableDatasets(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Lists the datasets the service offers for linking within this tenant and project,
            // returned with 200 as given.
            var datasets = await _service.ListAvailableDatasetsAsync(tenantId, projectId, cancellationToken);
            return Ok(datasets);
        }

        [HttpPost("{aiInvestigationId}/refresh")]
        public async Task<ActionResult<AiInvestigationStatusReturn>> RefreshInputs(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // The status from the refresh is returned with 200 unconditionally; this action has no
            // 404 path of its own.
            var status = await _service.RefreshInputsAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(status);
        }

        [HttpGet("{aiInvestigationId}/status")]
        public async Task<ActionResult<AiInvestigationStatusReturn>> GetStatus(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Like refresh, the status is returned as-is with 200, with no null check.
            var status = await _service.GetStatusAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(status);
        }

        [HttpPost("{aiInvestigationId}/start")]
        public async Task<ActionResult<AiInvestigationStatusReturn>> Start(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Start and Stop below both return the service's resulting status with 200 and leave
            // any not-found handling to the service.
            var status = await _service.StartAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(status);
        }

        [HttpPost("{aiInvestigationId}/stop")]
        public async Task<ActionResult<AiInvestigationStatusReturn>> Stop(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Stop follows the same pattern as Start, passing the same three ids and returning
            // whatever status the service produces.
            var status = await _service.StopAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(status);
        }

        [HttpPost("{aiInvestigationId}/messages")]
        public async Task<IActionResult> SendMessage(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            [FromBody] ChatMessageRequest request,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // The agent's reply is not in this response: true yields 202 Accepted with no body,
            // while false yields 502 because the agent refused the message.
            var ok = await _service.SendMessageAsync(tenantId, projectId, aiInvestigationId, request, cancellationToken);
            return ok ? Accepted() : StatusCode(502, "Agent did not accept the message.");
        }

        [HttpPost("{aiInvestigationId}/cancel")]
        public async Task<IActionResult> Cancel(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Same mapping as SendMessage: 202 when the agent took the cancel request, 502 when it
            // did not.
            var ok = await _service.CancelAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return ok ? Accepted() : StatusCode(502, "Agent did not accept the cancel.");
        }

        [HttpGet("{aiInvestigationId}/history")]
        public async Task<ActionResult<ChatHistoryReturn>> GetHistory(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // The history object from the service is returned with 200 without a null check.
            var history = await _service.GetHistoryAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(history);
        }

        /// <summary>
        /// Server-Sent-Events stream of investigation events. Each chunk is written and
        /// flushed as it arrives. The request's CancellationToken is wired in so a
        /// browser navigation drops the connection cleanly.
        /// </summary>
        [HttpGet("{aiInvestigationId}/stream")]
        public async Task Stream(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken)
        {
            // This action returns a bare Task and writes the response itself, so failures are
            // written by hand rather than through ActionResult helpers.
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                // The status code must be set before the first body write, since headers are sent
                // once writing starts; Item2 may be null, hence the fallback text.
                Response.StatusCode = StatusCodes.Status401Unauthorized;
                await Response.WriteAsync(authResult.Item2 ?? "Unauthorized", cancellationToken);
                return;
            }

            // These headers must be set before the service writes its first chunk:
            // text/event-stream marks the response as server-sent events, no-cache stops caching,
            // and X-Accel-Buffering no asks an nginx-style proxy not to buffer it.
            Response.ContentType = "text/event-stream";
            Response.Headers.Append("Cache-Control", "no-cache");
            Response.Headers.Append("X-Accel-Buffering", "no");

            // The service drives the loop and calls the callback once per chunk; chunks are
            // written verbatim, so event framing is the service's job, and the response ends when
            // this call returns or the token is cancelled.
            await _service.StreamEventsAsync(
                tenantId,
                projectId,
                aiInvestigationId,
                async (eventChunk, ct) =>
                {
                    await Response.WriteAsync(eventChunk, ct);
                    // Flushing after each chunk pushes it to the client at once instead of leaving
                    // it in the response buffer until more data accumulates.
                    await Response.Body.FlushAsync(ct);
                },
                cancellationToken);
        }

        /// <summary>
        /// List the reports produced by this investigation.
        /// </summary>
        [HttpGet("{aiInvestigationId}/reports")]
        public async Task<ActionResult<List<AiReportReturn>>> GetReports(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // Reports produced by the investigation are returned with 200 as the service gives
            // them.
            var reports = await _service.GetReportsAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(reports);
        }

        /// <summary>
        /// List the AI agent's other output files for this investigation.
        /// </summary>
        [HttpGet("{aiInvestigationId}/files")]
        public async Task<ActionResult<List<string>>> GetFiles(
            [FromRoute] System.Guid tenantId,
            [FromRoute] System.Guid projectId,
            [FromRoute] System.Guid aiInvestigationId,
            CancellationToken cancellationToken = default)
        {
            var authResult = AuthenticationHelper.IsAuthorizedToAccessTheArea(_dbService, User, tenantId, projectId);
            if (!authResult.Item1)
            {
                return Unauthorized(authResult.Item2);
            }

            // The agent's other output file names come back as strings and are returned with 200,
            // with no not-found mapping.
            var files = await _service.GetOtherOutputFilesAsync(tenantId, projectId, aiInvestigationId, cancellationToken);
            return Ok(files);
        }
    }
}
