using valdetor.Engine.Llm.Models;
using valdetor.SemanticKernel.ProcessMining.Agents;
using valdetor.SemanticKernel.ProcessMining.Context;
using valdetor.SemanticKernel.ProcessMining.Configuration;
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Website.Bot
{
    /// <summary>
    /// Tracks conversation state for a single Teams conversation.
    /// Each Teams channel/chat gets one BotConversationState instance.
    /// The Orchestrator and MiningContext are created when a project is selected
    /// and reused across messages to preserve chat history.
    /// </summary>
    public class BotConversationState : IDisposable
    {
        /// <summary>
        /// The Teams conversation ID.
        /// </summary>
        public string TeamsConversationId { get; set; } = string.Empty;

        /// <summary>
        /// The valdetor tenant ID for this conversation.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// The preferred model to use for this conversation.
        /// Null or empty = use the configured LLM_MODEL default.
        /// </summary>
        public string? DefaultModelId { get; set; }

        /// <summary>
        /// The currently selected project ID for this conversation.
        /// Empty = no project selected yet.
        /// </summary>
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// The name of the currently selected project.
        /// </summary>
        public string? ProjectName { get; set; }

        /// <summary>
        /// The currently selected dataset ID.
        /// </summary>
        public Guid? DatasetId { get; set; }

        /// <summary>
        /// The name of the currently selected dataset.
        /// </summary>
        public string? DatasetName { get; set; }

        /// <summary>
        /// The mining context for the current project/dataset.
        /// Created when a project is selected, cleared on reset.
        /// </summary>
        public ProcessMiningContext? MiningContext { get; set; }

        /// <summary>
        /// The AI orchestrator for this conversation.
        /// Created when a project is selected, disposed on reset.
        /// Persists chat history across messages so multi-turn conversations work.
        /// </summary>
        public ProcessMiningAgentOrchestrator? Orchestrator { get; set; }

        /// <summary>
        /// The kernel config (LLM provider, API key, model) used to create the Orchestrator.
        /// </summary>
        public ProcessMiningKernelConfig? KernelConfig { get; set; }

        /// <summary>
        /// Conversation message history.
        /// </summary>
        public List<LLMMessage> MessageHistory { get; set; } = new();

        /// <summary>
        /// Timestamp of the last activity in this conversation.
        /// </summary>
        public DateTime LastActivity { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Whether a project is currently selected and ready for queries.
        /// </summary>
        public bool HasProject => ProjectId.HasValue && Orchestrator != null;

        /// <summary>
        /// Dispose of the orchestrator and clear the project state.
        /// </summary>
        public void ClearProjectState()
        {
            // The old orchestrator is disposed before the reference is dropped, so its resources
            // are not left to the collector. Nulling it makes HasProject false.
            Orchestrator?.Dispose();
            Orchestrator = null;

            // Only project-scoped fields are cleared. TenantId, DefaultModelId, MessageHistory and
            // LastActivity survive, so the conversation stays bound to its tenant and model. A new
            // project must rebuild MiningContext, KernelConfig and Orchestrator together.
            MiningContext = null;
            KernelConfig = null;
            ProjectId = null;
            ProjectName = null;
            DatasetId = null;
            DatasetName = null;
        }

        /// <summary>
        /// Only the orchestrator is released and the project fields are left as they are, so
        /// HasProject turns false. A second call does nothing because Orchestrator is already null.
        /// </summary>
        public void Dispose()
        {
            Orchestrator?.Dispose();
            Orchestrator = null;
        }
    }
}
