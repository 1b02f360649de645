using System;

namespace valdetor.Engine.Actions.Models;

/// <summary>
/// Per-run settings. As a record, two instances are equal only when every property matches,
/// connection string and render key included. None is required, so any may be left unset.
/// </summary>
public record ExecutionParameters
{
    /// <summary>
    /// Tenant information for the current execution context
    /// </summary>
    public TenantInfo TenantInfo { get; set; }

    /// <summary>
    /// Database connection string for tenant-specific operations
    /// </summary>
    public string DbConnectionString { get; set; }

    /// <summary>
    /// Base API URL for API calls (e.g., "http://localhost:100")
    /// </summary>
    public string BaseApiUrl { get; set; }

    /// <summary>
    /// Base URL for notification links
    /// </summary>
    public string BaseUrl { get; set; }

    /// <summary>
    /// Valdetor render API key for chart generation
    /// </summary>
    public string RenderApiKey { get; set; }

    /// <summary>
    /// ID of the RenderApiKey record in MainDatabase
    /// Used for usage tracking and logging
    /// </summary>
    public Guid? RenderApiKeyId { get; set; }
}
