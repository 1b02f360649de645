/*
 * Catches any exception that escapes a bot turn on top of the Bot Framework cloud adapter: it logs
 * the exception, sends the user a generic apology, and then emits a trace activity with the
 * exception message.
 */
using Microsoft.Bot.Builder;
using Microsoft.Bot.Builder.Integration.AspNet.Core;
using Microsoft.Bot.Connector.Authentication;
using Microsoft.Extensions.Logging;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Bot
{
    public class AdapterWithErrorHandler : CloudAdapter
    {
        public AdapterWithErrorHandler(BotFrameworkAuthentication auth, ILogger<AdapterWithErrorHandler> logger)
            : base(auth, logger)
        {
            OnTurnError = async (turnContext, exception) =>
            {
                Log.Error(exception, "Teams Bot: Unhandled error in turn");

                // The apology goes out before the trace, so the user still gets a reply if the
                // trace call fails.
                await turnContext.SendActivityAsync(
                    "Sorry, something went wrong. Please try again.");
                await turnContext.TraceActivityAsync(
                    "OnTurnError Trace", exception.Message,
                    "https://www.botframework.com/schemas/error", "TurnError");
            };
        }
    }
}
