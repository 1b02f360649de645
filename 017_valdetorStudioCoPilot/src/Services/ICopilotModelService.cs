using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdetor.Engine.Licensing;

namespace valdetor.Studio.CoPilot.Services
{
    /// <summary>
    /// Service for managing and querying available LLM models for a tenant.
    /// </summary>
    public interface ICopilotModelService
    {
        /// <summary>
        /// Gets all available models for a tenant (cloud + BYOM).
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns>List of available models.</returns>
        Task<ModelListResult> GetAvailableModelsAsync(Guid tenantId);

        /// <summary>
        /// Gets the default model for a tenant.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns>The default model info, or null if none is configured.</returns>
        Task<ModelInfo?> GetDefaultModelAsync(Guid tenantId);

        /// <summary>
        /// Gets a specific model by its identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="modelId">The model configuration identifier.</param>
        /// <returns>The model info, or null if not found.</returns>
        Task<ModelInfo?> GetModelByIdAsync(Guid tenantId, Guid modelId);
    }
}
