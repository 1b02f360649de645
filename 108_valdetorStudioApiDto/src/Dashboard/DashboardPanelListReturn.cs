namespace valdetor.Studio.Api.Dto.Dashboard;

/// <summary>
/// Response containing a list of dashboard panels
/// </summary>
public record DashboardPanelListReturn
{
    /// <summary>
    /// Dashboard ID these panels belong to
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("dashboardId")]
    public required System.Guid DashboardId { get; set; }

    /// <summary>
    /// List of panels
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("panels")]
    public required System.Collections.Generic.List<DashboardPanelReturn> Panels { get; set; }

    /// <summary>
    /// Total count of panels
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("totalCount")]
    public int TotalCount { get; set; }
}
