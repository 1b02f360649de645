using System;

namespace valdetor.SemanticKernel.Actions.Context
{
    /// <summary>
    /// Interface for Actions data context.
    /// </summary>
    public interface IActionsContext
    {
        /// <summary>
        /// Tenant identifier for multi-tenant isolation.
        /// </summary>
        Guid TenantId { get; }

        /// <summary>
        /// Project identifier.
        /// </summary>
        Guid ProjectId { get; }

        /// <summary>
        /// Project name for display.
        /// </summary>
        string ProjectName { get; }

        /// <summary>
        /// Current user identifier.
        /// </summary>
        Guid? UserId { get; }

        /// <summary>
        /// Whether the context has been initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Current action being configured, or null if none.
        /// </summary>
        ActionConfigurationState? CurrentActionState { get; }

        /// <summary>
        /// Returns a summary of the current context for agent prompts.
        /// </summary>
        string GetStateSummary();
    }
}
