namespace valdetor.Studio.Api.Dto.Dashboard;

/// <summary>
/// Request to create a new dashboard
/// </summary>
public record CreateDashboardRequest
{
    /// <summary>
    /// Dashboard name
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Name is required")]
    [System.ComponentModel.DataAnnotations.StringLength(255, ErrorMessage = "Name cannot exceed 255 characters")]
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public required string Name { get; set; }

    /// <summary>
    /// Optional dashboard description
    /// </summary>
    [System.ComponentModel.DataAnnotations.StringLength(2000, ErrorMessage = "Description cannot exceed 2000 characters")]
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Optional display order for sorting
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("dashboardOrder")]
    public decimal? DashboardOrder { get; set; }

    /// <summary>
    /// Whether this is an operation center dashboard
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("isOperationCenter")]
    public bool IsOperationCenter { get; set; }
}
