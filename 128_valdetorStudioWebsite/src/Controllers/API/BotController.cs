/*
 * Exposes the Bot Framework message endpoint, plus diagnostic routes that check and exercise the
 * bot without Teams. Real traffic goes straight to the registered adapter and bot. The test and
 * auto-connect routes instead fetch the bot services from the request's service provider and
 * answer 503 when any is missing. Both test routes key conversations as "test-" plus the caller's
 * id. A conversation auto-connected to a tenant can therefore be driven through the test route,
 * which skips key resolution once stored state exists.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Bot.Builder;
using Microsoft.Bot.Builder.Integration.AspNet.Core;
using Microsoft.Extensions.DependencyInjection;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Studio.Website.Bot;
using valdetor.Studio.Website.Middleware;

namespace valdetor.Studio.Website.Controllers.API
{
    /// <summary>
    /// Teams Bot endpoint — receives Bot Framework messages from Azure Bot Service.
    /// URL: /api/messages (standard Bot Framework endpoint)
    /// </summary>
    [Route("api/messages")]
    [ApiController]
    public class BotController : ControllerBase
    {
        [HttpPost]
        public async Task PostAsync(
            [FromServices] IBotFrameworkHttpAdapter adapter,
            [FromServices] IBot bot)
        {
            // The adapter reads the incoming activity, runs the bot and writes the reply to the
            // response itself, so this action returns nothing.
            await adapter.ProcessAsync(Request, Response, bot);
        }

        [HttpGet("ping")]
        public IActionResult Ping()
        {
            // Reports only whether an IBot is registered in the container; it does not contact the
            // Bot Service.
            bool botConfigured = HttpContext.RequestServices.GetService<IBot>() != null;
            return Ok(new
            {
                status = botConfigured ? "ok" : "not configured",
                endpoint = "api/messages"
            });
        }

        /// <summary>
        /// Test endpoint — simulates a Teams message through the agent orchestrator.
        /// POST /api/messages/test
        /// Body: { "message": "connect demo-key" } or { "message": "how many projects?" }
        /// </summary>
        [HttpPost("test")]
        public async Task<IActionResult> TestAsync([FromBody] BotTestRequest request)
        {
            // The null-conditional also rejects a missing body, not only an empty or whitespace
            // message.
            if (string.IsNullOrWhiteSpace(request?.Message))
            {
                return BadRequest(new { error = "Message is required" });
            }

            try
            {
                // GetService returns null for a missing registration instead of throwing, which
                // lets the check below answer 503.
                var apiKeyResolver = HttpContext.RequestServices.GetService<BotApiKeyResolver>();
                var conversationStore = HttpContext.RequestServices.GetService<BotConversationStore>();
                var agentService = HttpContext.RequestServices.GetService<BotAgentService>();

                if (apiKeyResolver == null || conversationStore == null || agentService == null)
                {
                    return StatusCode(503, new { error = "Teams Bot is not configured." });
                }

                // A null id falls back to "default", so callers that send none all share
                // "test-default". Auto-connect builds ids the same way, so both routes reach the
                // same state.
                var conversationId = "test-" + (request.ConversationId ?? "default");

                // Check for pairing command
                if (request.Message.StartsWith("connect ", StringComparison.OrdinalIgnoreCase))
                {
                    // Everything after the eight-character prefix is the key, trimmed; e.g.
                    // "Connect  abc " yields "abc". The prefix match ignores case but needs the
                    // trailing space.
                    var key = request.Message.Substring("connect ".Length).Trim();
                    var result = await apiKeyResolver.ConnectAsync(conversationId, key);
                    return Ok(new
                    {
                        response = result.IsLinked
                            ? "Connected to tenant " + result.TenantName
                            : "Failed: " + result.ErrorMessage
                    });
                }

                // Check if connected
                var state = conversationStore.Get(conversationId);
                // Without stored state, the route falls back to an existing key link for this
                // conversation. Stored state is used as it is, without rechecking the link.
                if (state == null)
                {
                    var link = apiKeyResolver.Resolve(conversationId);
                    if (!link.IsLinked)
                    {
                        return Ok(new
                        {
                            response = "Not connected. Send: connect <your-api-key>"
                        });
                    }
                    // Storing the state under the linked tenant means later messages find it and
                    // skip resolution.
                    state = conversationStore.GetOrCreate(conversationId, link.TenantId);
                }

                // Run the agent
                var result2 = await agentService.ProcessMessageAsync(
                    conversationId, state, request.Message, HttpContext.RequestAborted);

                // A failed run still returns 200, with the error text as the response and passed
                // through the HTML formatter.
                var msg = result2.Success ? result2.Response : "Error: " + result2.ErrorMessage;

                return Ok(new
                {
                    response = msg,
                    responseHtml = BotResponseFormatter.FormatAsHtml(msg),
                    agentName = result2.AgentName,
                    toolCalls = result2.ToolCalls
                });
            }
            catch (Exception ex)
            {
                // Any exception, from pairing or from the agent, becomes a 500 that carries only
                // its message.
                return StatusCode(500, new { error = ex.Message });
            }
        }

        /// <summary>
        /// Auto-connect for Teams Bot testing — bypasses API key, uses the tenant directly.
        /// POST /api/messages/auto-connect
        /// </summary>
        [HttpPost("auto-connect")]
        public async Task<IActionResult> AutoConnectAsync([FromBody] AutoConnectRequest request)
        {
            // An omitted TenantId binds to Guid.Empty and is rejected here.
            if (request.TenantId == Guid.Empty)
            {
                return BadRequest(new { error = "TenantId is required" });
            }

            try
            {
                var conversationStore = HttpContext.RequestServices.GetService<BotConversationStore>();
                var agentService = HttpContext.RequestServices.GetService<BotAgentService>();

                if (conversationStore == null || agentService == null)
                {
                    return StatusCode(503, new { error = "Teams Bot is not configured." });
                }

                var conversationId = "test-" + (request.ConversationId ?? "default");

                // Validate tenant exists
                using var db = new ValdetorDatabase(null);
                var tenant = db.Tenants.GetTenantById(request.TenantId);
                // An unknown tenant is reported as 200 with success false, not as an error status.
                if (tenant == null)
                {
                    return Ok(new { success = false, error = "Tenant not found." });
                }

                // Create or get conversation state directly — no API key needed
                var state = conversationStore.GetOrCreate(conversationId, request.TenantId);
                // Prepares the orchestrator before replying, so a setup failure surfaces here as a
                // 500.
                await agentService.EnsureOrchestratorAsync(state);

                return Ok(new
                {
                    success = true,
                    tenantName = tenant.Name ?? "Unknown",
                    conversationId
                });
            }
            catch (Exception ex)
            {
                // Exceptions from the database lookup or orchestrator setup become a 500 with only
                // the message.
                return StatusCode(500, new { error = ex.Message });
            }
        }
    }
}
