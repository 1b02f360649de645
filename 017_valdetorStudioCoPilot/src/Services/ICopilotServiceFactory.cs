using System;
using System.Threading.Tasks;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Factory for creating context-specific Copilot services.
    /// </summary>
    public interface ICopilotServiceFactory
    {
        /// <summary>
        /// Creates a Copilot service configured for the tenant's default model.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns>A configured ICopilotService instance.</returns>
        Task<CopilotServiceResult> CreateServiceAsync(Guid tenantId);

        /// <summary>
        /// Creates a Copilot service configured for a specific model.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="modelId">The model identifier (BYOM config ID or 0 for cloud).</param>
        /// <returns>A configured ICopilotService instance.</returns>
        Task<CopilotServiceResult> CreateServiceWithModelAsync(Guid tenantId, Guid modelId);
    }
}
