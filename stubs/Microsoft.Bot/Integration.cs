// Stand-in for Microsoft.Bot.Builder.Integration.AspNet.Core and Microsoft.Bot.Connector.Authentication (Bot Framework SDK),
// which no registry serves. Only what valdetor's Teams bot (128 Bot/, BotController, Program) calls.
// The real CloudAdapter checks the channel's token against the Bot Framework's keys and posts the replies to the
// channel's service URL; this one calls no outside address: it refuses (401) every request to a bot that has an app ID,
// whose token it cannot check, and for a bot without one (anonymous, as the real SDK allows) it runs the turn and
// answers the POST with the replies, in the Bot Framework's expect-replies form: { "activities": [ ... ] }.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Bot.Builder;
using Microsoft.Bot.Connector.Authentication;
using Microsoft.Bot.Schema;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Bot.Connector.Authentication
{
    public abstract class BotFrameworkAuthentication
    {
        /// <summary>The bot's Microsoft app ID; empty for an anonymous bot.</summary>
        public string AppId { get; protected set; }
    }

    /// <summary>Reads the bot's identity from configuration (MicrosoftAppId).</summary>
    public class ConfigurationBotFrameworkAuthentication : BotFrameworkAuthentication
    {
        public ConfigurationBotFrameworkAuthentication(IConfiguration configuration)
        {
            AppId = configuration["MicrosoftAppId"] ?? string.Empty;
        }
    }
}

namespace Microsoft.Bot.Builder.Integration.AspNet.Core
{
    public interface IBotFrameworkHttpAdapter
    {
        Task ProcessAsync(HttpRequest httpRequest, HttpResponse httpResponse, IBot bot, CancellationToken cancellationToken = default);
    }

    public class CloudAdapter : IBotFrameworkHttpAdapter
    {
        private readonly BotFrameworkAuthentication _auth;
        private readonly ILogger _logger;

        public CloudAdapter(BotFrameworkAuthentication auth, ILogger logger)
        {
            _auth = auth;
            _logger = logger;
        }

        /// <summary>Runs when the bot throws during a turn.</summary>
        public Func<ITurnContext, Exception, Task> OnTurnError { get; set; }

        public async Task ProcessAsync(HttpRequest httpRequest, HttpResponse httpResponse, IBot bot, CancellationToken cancellationToken = default)
        {
            if (!string.IsNullOrEmpty(_auth.AppId))
            {
                _logger?.LogWarning("Bot stand-in: refused a request for app {AppId}; its token cannot be checked here", _auth.AppId);
                httpResponse.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            Activity activity;
            using (var reader = new StreamReader(httpRequest.Body))
            {
                activity = JsonConvert.DeserializeObject<Activity>(await reader.ReadToEndAsync(cancellationToken));
            }
            if (activity?.Type == null)
            {
                httpResponse.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var turnContext = new TurnContext(activity);
            try
            {
                await bot.OnTurnAsync(turnContext, cancellationToken);
            }
            catch (Exception exception) when (OnTurnError != null)
            {
                await OnTurnError(turnContext, exception);
            }

            httpResponse.StatusCode = StatusCodes.Status200OK;
            httpResponse.ContentType = "application/json";
            await httpResponse.WriteAsync(new JObject { ["activities"] = JArray.FromObject(turnContext.SentActivities, JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore })) }.ToString(Formatting.None), cancellationToken);
        }
    }
}
