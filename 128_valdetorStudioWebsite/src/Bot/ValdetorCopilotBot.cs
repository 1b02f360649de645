/*
 * Handles chat messages for a bot that links each conversation to a tenant by API key and sends
 * questions to an agent pipeline. Incoming text is first matched against the commands reset, help,
 * status, disconnect and "connect <key>". Other text is answered only once the conversation
 * resolves to a tenant, either through its own link or through its Teams organization's link. The
 * resolver holds the link state and the conversation store holds each conversation's agent state,
 * both keyed by conversation ID. Connecting and disconnecting both drop the stored conversation
 * state so a new link starts clean.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Bot.Builder;
using Microsoft.Bot.Schema;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.Studio.Website.Bot;
using Newtonsoft.Json;

namespace valdetor.Studio.Website.Bot
{
    public class ValdetorCopilotBot : ActivityHandler
    {
        /// <summary>
        /// Used both as the length above which the plain-text fallback splits a reply into several
        /// messages, and as the target size of each piece.
        /// </summary>
        private const int MaxResponseLength = 4000;

        private readonly BotConversationStore _conversationStore;
        private readonly BotApiKeyResolver _apiKeyResolver;
        private readonly BotAgentService _agentService;

        public ValdetorCopilotBot(
            BotConversationStore conversationStore,
            BotApiKeyResolver apiKeyResolver,
            BotAgentService agentService)
        {
            _conversationStore = conversationStore;
            _apiKeyResolver = apiKeyResolver;
            _agentService = agentService;
        }

        protected override async Task OnMessageActivityAsync(
            ITurnContext<IMessageActivity> turnContext,
            CancellationToken cancellationToken)
        {
            // Trimming here means a bare "connect" with no key does not match the "connect "
            // prefix below and falls through like ordinary text.
            var messageText = turnContext.Activity.Text?.Trim() ?? string.Empty;
            var conversationId = turnContext.Activity.Conversation.Id;

            // Commands are checked before the tenant lookup, so they work in a channel that is not
            // linked yet.
            if (messageText.Equals("reset", StringComparison.OrdinalIgnoreCase))
            {
                _conversationStore.ClearHistory(conversationId);
                await turnContext.SendActivityAsync(
                    MessageFactory.Text("Conversation history cleared. Start fresh!"),
                    cancellationToken);
                return;
            }

            if (messageText.Equals("help", StringComparison.OrdinalIgnoreCase))
            {
                await SendHelpMessage(turnContext, cancellationToken);
                return;
            }

            if (messageText.Equals("status", StringComparison.OrdinalIgnoreCase))
            {
                await SendStatusMessage(turnContext, conversationId, cancellationToken);
                return;
            }

            if (messageText.Equals("disconnect", StringComparison.OrdinalIgnoreCase))
            {
                await HandleDisconnect(turnContext, conversationId, cancellationToken);
                return;
            }

            if (messageText.StartsWith("connect ", StringComparison.OrdinalIgnoreCase))
            {
                // For example, "connect   abc" trimmed to "connect   abc" gives Substring(8) = "
                // abc", which Trim turns into the key "abc".
                var apiKey = messageText.Substring("connect ".Length).Trim();
                await HandleConnect(turnContext, conversationId, apiKey, cancellationToken);
                return;
            }

            // Check if channel is linked - try conversation ID first, then Teams tenant ID
            var resolution = _apiKeyResolver.Resolve(conversationId);
            if (!resolution.IsLinked)
            {
                // Fallback: try Teams tenant ID (survives deployments with in-memory storage)
                var teamsTenantId = turnContext.Activity.Conversation?.TenantId;
                if (!string.IsNullOrEmpty(teamsTenantId))
                {
                    resolution = _apiKeyResolver.ResolveByTeamsTenantId(teamsTenantId);
                }
            }

            // Reached when neither the conversation ID nor the Teams tenant ID resolved a link,
            // including when the activity carries no tenant ID.
            if (!resolution.IsLinked)
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text(
                        "This channel is not connected to a valdetor tenant.\n\n" +
                        "To get started, type:\n" +
                        "**connect <your-api-key>**\n\n" +
                        "You can find your API key in cyraNex under Settings > API Keys."
                    ),
                    cancellationToken);
                return;
            }

            // The empty-text check comes after the link check, so an unlinked channel sending
            // blank text still gets the connect prompt, while a linked one gets no reply at all.
            if (string.IsNullOrWhiteSpace(messageText))
            {
                return;
            }

            // Send typing indicator while processing
            await turnContext.SendActivitiesAsync(new[] { new Activity { Type = ActivityTypes.Typing } }, cancellationToken);

            // Get or create conversation state
            var state = _conversationStore.GetOrCreate(conversationId, resolution.TenantId);

            // Route message through the same full agent pipeline as the Copilot panel
            var result = await _agentService.ProcessMessageAsync(
                conversationId, state, messageText, cancellationToken);

            // On failure the error text is sent and the successful-response path, including the
            // card, is skipped.
            if (!result.Success)
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text("Analysis error: " + result.ErrorMessage), cancellationToken);
                return;
            }

            // Format and send response with adaptive card support
            // Safety: try/catch ensures a formatting failure never silently drops the response
            try
            {
                // Any exception from building the card JSON, parsing it or sending the attachment
                // leads to the catch block, which sends the same response as plain text instead.
                var formattedResponse = BotResponseFormatter.FormatAsAdaptiveCard(
                    result.Response, result.AgentName);

                // The formatter returns a JSON string, and it is parsed back into an object so the
                // attachment carries structured card content rather than a string.
                var cardAttachment = new Attachment
                {
                    ContentType = "application/vnd.microsoft.card.adaptive",
                    Content = JsonConvert.DeserializeObject(formattedResponse)
                };

                var reply = MessageFactory.Attachment(cardAttachment);
                await turnContext.SendActivityAsync(reply, cancellationToken);
            }
            catch (Exception)
            {
                // If adaptive card formatting fails, fall back to plain text
                if (result.Response.Length > MaxResponseLength)
                {
                    await SendLongResponse(turnContext, result.Response, cancellationToken);
                }
                else
                {
                    await turnContext.SendActivityAsync(
                        MessageFactory.Text(result.Response), cancellationToken);
                }
            }
        }

        /// <summary>
        /// Sends one greeting per added member who is not the bot itself, so a conversation update
        /// that adds only the bot produces no message.
        /// </summary>
        protected override async Task OnMembersAddedAsync(
            IList<ChannelAccount> membersAdded,
            ITurnContext<IConversationUpdateActivity> turnContext,
            CancellationToken cancellationToken)
        {
            foreach (var member in membersAdded)
            {
                if (member.Id != turnContext.Activity.Recipient.Id)
                {
                    await turnContext.SendActivityAsync(
                        MessageFactory.Text(
                            "Hello! I'm the valdetor Copilot. I can help you with process mining questions and valdetor features.\n\n" +
                            "To connect me to your tenant, type:\n" +
                            "**connect <your-api-key>**\n\n" +
                            "Type **help** to see all commands."
                        ),
                        cancellationToken);
                }
            }
        }

        /// <summary>
        /// The user's message is deleted before the key is validated, so the key is removed from
        /// the chat even if the connect attempt fails; deletion errors are ignored so connecting
        /// still proceeds.
        /// </summary>
        private async Task HandleConnect(
            ITurnContext<IMessageActivity> turnContext,
            string conversationId,
            string apiKey,
            CancellationToken cancellationToken)
        {
            // Delete the original message containing the API key
            try
            {
                await turnContext.DeleteActivityAsync(turnContext.Activity.Id, cancellationToken);
            }
            catch (Exception)
            {
                // Some channels don't support deletion
            }

            // Send typing indicator while connecting
            await turnContext.SendActivitiesAsync(new[] { new Activity { Type = ActivityTypes.Typing } }, cancellationToken);

            var result = await _apiKeyResolver.ConnectAsync(conversationId, apiKey);

            // A failed connect leaves any existing conversation state in place, and the resolver's
            // message is shown, or a generic one when it gives none.
            if (!result.IsLinked)
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text(result.ErrorMessage ?? "Failed to connect. Please check your API key."),
                    cancellationToken);
                return;
            }

            // Clear any stale conversation state from previous tenants
            _conversationStore.Remove(conversationId);

            await turnContext.SendActivityAsync(
                MessageFactory.Text(
                    $"Connected to tenant **{result.TenantName}**.\n\n" +
                    "Ask me about your projects and data!"
                ),
                cancellationToken);
        }

        private async Task HandleDisconnect(
            ITurnContext<IMessageActivity> turnContext,
            string conversationId,
            CancellationToken cancellationToken)
        {
            // The conversation's link and its stored state are removed first; the organization
            // link is checked afterwards only to choose the reply.
            var disconnected = _apiKeyResolver.Disconnect(conversationId);
            _conversationStore.Remove(conversationId);

            // The Teams organization's link is not this channel's to remove; while it exists,
            // later messages still reach its tenant, and the reply says so.
            var teamsTenantId = turnContext.Activity.Conversation?.TenantId;
            var orgLink = string.IsNullOrEmpty(teamsTenantId) ? null : _apiKeyResolver.ResolveByTeamsTenantId(teamsTenantId);

            // The organization-link reply takes precedence even when a conversation link was also
            // removed, because messages would still resolve through the Teams tenant fallback.
            if (orgLink?.IsLinked == true)
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text(
                        $"This channel stays connected to tenant **{orgLink.TenantName}** through your Teams organization's link, " +
                        "which disconnect does not remove."),
                    cancellationToken);
            }
            else if (disconnected)
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text("Disconnected from valdetor tenant. Use **connect <api-key>** to reconnect."),
                    cancellationToken);
            }
            else
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text("This channel is not connected to any tenant."),
                    cancellationToken);
            }
        }

        private async Task SendStatusMessage(
            ITurnContext turnContext,
            string conversationId,
            CancellationToken cancellationToken)
        {
            // Only the conversation's own link is read, not the Teams tenant fallback used for
            // messages, so a channel reached only through its organization's link reports "Not
            // connected".
            var link = _apiKeyResolver.GetLink(conversationId);
            if (link == null)
            {
                await turnContext.SendActivityAsync(
                    MessageFactory.Text(
                        "Status: Not connected.\n\n" +
                        "Use **connect <api-key>** to connect to a tenant."),
                    cancellationToken);
                return;
            }

            var lines = new List<string>
            {
                "**valdetor Copilot - Status**",
                "",
                $"- Tenant: **{link.TenantName}**",
                $"- API Key: **{link.ApiKeyName}**",
                $"- Connected: {link.LinkedAt:yyyy-MM-dd HH:mm} UTC"
            };

            // Get is used rather than GetOrCreate, so asking for status does not create
            // conversation state; a missing state or unloaded log both show no dataset.
            var state = _conversationStore.Get(conversationId);
            if (state?.MiningContext != null && state.MiningContext.IsLogLoaded)
            {
                lines.Add($"- Dataset: **{state.MiningContext.DatasetName}** ({state.MiningContext.CaseCount:N0} cases)");
            }
            else
            {
                lines.Add("- Dataset: None loaded (ask me to list projects)");
            }

            await turnContext.SendActivityAsync(
                MessageFactory.Text(string.Join("\n", lines)),
                cancellationToken);
        }

        /// <summary>
        /// Packs the paragraphs separated by blank lines greedily into messages of about
        /// MaxResponseLength characters each and sends them in order.
        /// </summary>
        private static async Task SendLongResponse(
            ITurnContext turnContext,
            string content,
            CancellationToken cancellationToken)
        {
            // Split into card-sized chunks at paragraph boundaries
            var chunks = new List<string>();
            var current = string.Empty;

            foreach (var paragraph in content.Split("\n\n"))
            {
                // The +2 accounts for the "\n\n" appended after each paragraph. For example, with
                // 3000 characters held and a 1200-character paragraph, 3000 + 1200 + 2 = 4202 >
                // 4000, so the 3000 are flushed first. The Length > 0 guard stops an empty chunk
                // when the first paragraph alone exceeds the limit; such a paragraph becomes one
                // oversized chunk, unsplit.
                if (current.Length + paragraph.Length + 2 > MaxResponseLength && current.Length > 0)
                {
                    // TrimEnd removes the trailing separator so chunks do not end in blank lines.
                    chunks.Add(current.TrimEnd());
                    current = string.Empty;
                }
                current += paragraph + "\n\n";
            }

            // Flushes the final partial chunk; because every paragraph appends "\n\n", this is
            // non-empty whenever the loop ran at all.
            if (current.Length > 0)
            {
                chunks.Add(current.TrimEnd());
            }

            foreach (var chunk in chunks)
            {
                await turnContext.SendActivityAsync(MessageFactory.Text(chunk), cancellationToken);
            }
        }

        private static async Task SendHelpMessage(
            ITurnContext turnContext,
            CancellationToken cancellationToken)
        {
            // The command list here is kept by hand and must match the commands matched in
            // OnMessageActivityAsync.
            var help = string.Join("\n", new[]
            {
                "**valdetor Copilot - Commands**",
                "",
                "- **connect <api-key>** - Connect this channel to your valdetor tenant",
                "- **disconnect** - Disconnect from the current tenant",
                "- **status** - Show connection status",
                "- **reset** - Clear conversation history",
                "- **help** - Show this message",
                "",
                "After connecting, just ask me naturally:",
                "- \"What projects do I have?\"",
                "- \"Load the Banking project\"",
                "- \"What are the bottlenecks?\"",
                "- \"Give me a thorough report\"",
                "- \"Why are cases slow?\""
            });

            await turnContext.SendActivityAsync(MessageFactory.Text(help), cancellationToken);
        }
    }
}
