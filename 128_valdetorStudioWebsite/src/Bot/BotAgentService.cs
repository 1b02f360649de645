/*
 * Answers a Teams chat message through a process-mining agent orchestrator that is held on the
 * conversation state and built from the tenant's AI configuration on first use.
 * ProcessMessageAsync first calls EnsureOrchestratorAsync. It then waits on a process-wide
 * throttle and rebuilds a short history from the store. Next it invokes the orchestrator with the
 * data-analyst agent preferred. Finally it writes both sides of the exchange back into
 * BotConversationStore. Errors come back as an unsuccessful AgentInvocationResult rather than
 * being thrown.
 */
using valdetor.DatabaseRepository;
using valdetor.Engine.Llm.Models;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Services;
using valdetor.Studio.TenantCache;
using Microsoft.SemanticKernel.ChatCompletion;
using valdetor.SuperLogging;

namespace valdetor.Studio.Website.Bot
{
    public class BotAgentService
    {
        /// <summary>
        /// The semaphore is static, so all instances of the service share the limit of five
        /// concurrent LLM calls.
        /// </summary>
        private static readonly SemaphoreSlim _llmThrottle = new SemaphoreSlim(5, 5);
        private readonly BotConversationStore _conversationStore;

        public BotAgentService(BotConversationStore conversationStore)
        {
            _conversationStore = conversationStore;
        }

        /// <summary>
        /// Returns at once if the state already has an orchestrator. If the configuration lookup
        /// fails, it only logs and leaves Orchestrator null. The next message then tries the lookup
        /// again.
        /// </summary>
        public async Task EnsureOrchestratorAsync(BotConversationState state)
        {
            if (state.Orchestrator != null)
                return;

            var dbService = new ValdetorDbService();
            dbService.InitFullPermissions(null);
            var configService = new SemanticKernelConfigurationService(dbService);
            var configResult = await configService.GetConfigurationAsync(state.TenantId);

            if (!configResult.Success || configResult.Config == null)
            {
                Log.Warning($"Teams bot: Failed to get AI config for tenant {state.TenantId}: {configResult.ErrorMessage}");
                return;
            }

            var miningContext = new ProcessMiningContext();

            var orchestrator = new ProcessMiningAgentOrchestrator(
                miningContext,
                configResult.Config,
                tenantId: state.TenantId,
                logLoader: ValdetorCache.GetOrLoadLogAsync
            );

            // The state is assigned only after the configuration succeeds, so it never holds a
            // partly built orchestrator.
            state.MiningContext = miningContext;
            state.Orchestrator = orchestrator;
            state.KernelConfig = configResult.Config;
            Log.Information($"Teams bot: Orchestrator created for tenant {state.TenantId}, model: {configResult.ModelDisplayName} ({configResult.ProviderName})");
        }

        public async Task<AgentInvocationResult> ProcessMessageAsync(
            string conversationId,
            BotConversationState state,
            string message,
            CancellationToken cancellationToken = default)
        {
            await EnsureOrchestratorAsync(state);

            if (state.Orchestrator == null)
            {
                return new AgentInvocationResult
                {
                    Success = false,
                    ErrorMessage = "AI service not available. Check configuration."
                };
            }

            // The wait comes after the null check, so requests that cannot run never take a slot.
            // If cancellation throws here, the finally block is never reached and never releases a
            // slot it did not take.
            await _llmThrottle.WaitAsync(cancellationToken);
            try
            {
                ChatHistory? chatHistory = null;
                var previousHistory = _conversationStore.GetHistory(conversationId);

                // Only the latest assistant reply is carried over. With no earlier reply,
                // chatHistory stays null.
                var previousAssistantResponse = previousHistory.LastOrDefault(m => m.Role == LLMMessageRole.Assistant);

                if (previousAssistantResponse != null)
                {
                    chatHistory = new ChatHistory();
                    chatHistory.AddAssistantMessage(previousAssistantResponse.Content);
                    chatHistory.AddUserMessage(message);
                }

                var result = await state.Orchestrator.InvokeAsync(
                    userMessage: message,
                    previousHistory: chatHistory,
                    preferredAgent: AgentType.DataAnalyst,
                    cancellationToken: cancellationToken);

                // Store messages in history
                _conversationStore.AddMessage(conversationId, new LLMMessage
                {
                    Role = LLMMessageRole.User,
                    Content = message
                });
                // Both messages are stored only after InvokeAsync returns, so a thrown call leaves
                // the history unchanged. An unsuccessful result still has its Response stored.
                _conversationStore.AddMessage(conversationId, new LLMMessage
                {
                    Role = LLMMessageRole.Assistant,
                    Content = result.Response
                });

                return result;
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Teams bot: Error processing message for conversation {conversationId}");
                return new AgentInvocationResult
                {
                    Success = false,
                    ErrorMessage = ex.Message
                };
            }
            finally
            {
                _llmThrottle.Release();
            }
        }
    }
}
