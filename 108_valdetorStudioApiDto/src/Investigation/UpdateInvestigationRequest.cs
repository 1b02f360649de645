using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Investigation;

/// <summary>
/// Request model for updating an investigation (rename and/or toggle pinned status)
/// </summary>
public record UpdateInvestigationRequest
{
    /// <summary>
    /// Gets or sets the new name for the investigation (optional)
    /// </summary>
    [JsonPropertyName("investigationName")]
    public string? InvestigationName { get; set; }

    /// <summary>
    /// Gets or sets the new description for the investigation (optional)
    /// </summary>
    [JsonPropertyName("investigationDescription")]
    public string? InvestigationDescription { get; set; }

    /// <summary>
    /// Gets or sets whether the investigation should be pinned for operations center (optional)
    /// </summary>
    [JsonPropertyName("isUsedForOperationCenter")]
    public bool? IsUsedForOperationCenter { get; set; }

    /// <summary>
    /// Gets or sets the modification date (report timestamp) (optional)
    /// </summary>
    [JsonPropertyName("dateModified")]
    public DateTime? DateModified { get; set; }
}
