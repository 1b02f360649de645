namespace valdetor.Studio.Api.Dto.Dashboard;

/// <summary>
/// Changes to a dashboard; a field left unset keeps its value.
/// </summary>
public record UpdateDashboardRequest
{
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string? Name { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dashboardOrder")]
    public decimal? DashboardOrder { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("isOperationCenter")]
    public bool? IsOperationCenter { get; set; }
}

/// <summary>
/// Changes to a dashboard panel; a field left unset keeps its value.
/// </summary>
public record UpdateDashboardPanelRequest
{
    [System.Text.Json.Serialization.JsonPropertyName("title")]
    public string? Title { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("panelType")]
    public string? PanelType { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("blockId")]
    public System.Guid? BlockId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("row")]
    public int? Row { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("column")]
    public int? Column { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("width")]
    public int? Width { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("height")]
    public int? Height { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("settings")]
    public string? Settings { get; set; }
}
