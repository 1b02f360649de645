namespace valdetor.Studio.Api.Dto.Dashboard;

/// <summary>
/// Request to create a new panel in a dashboard
/// </summary>
public record CreateDashboardPanelRequest
{
    /// <summary>
    /// Panel title
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "Title is required")]
    [System.ComponentModel.DataAnnotations.StringLength(255, ErrorMessage = "Title cannot exceed 255 characters")]
    [System.Text.Json.Serialization.JsonPropertyName("title")]
    public required string Title { get; set; }

    /// <summary>
    /// Optional panel description
    /// </summary>
    [System.ComponentModel.DataAnnotations.StringLength(2000, ErrorMessage = "Description cannot exceed 2000 characters")]
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Panel type: 'dataquery' or 'canvas'
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required(ErrorMessage = "PanelType is required")]
    [System.Text.Json.Serialization.JsonPropertyName("panelType")]
    public required string PanelType { get; set; }

    /// <summary>
    /// Optional block ID to preserve block connections from analysis
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("blockId")]
    public System.Guid? BlockId { get; set; }

    /// <summary>
    /// Grid row position (0-indexed)
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("row")]
    public int Row { get; set; }

    /// <summary>
    /// Grid column position (0-indexed)
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("column")]
    public int Column { get; set; }

    /// <summary>
    /// Grid width in columns (1-12)
    /// </summary>
    [System.ComponentModel.DataAnnotations.Range(1, 12, ErrorMessage = "Width must be between 1 and 12")]
    [System.Text.Json.Serialization.JsonPropertyName("width")]
    public int Width { get; set; } = 4;

    /// <summary>
    /// Grid height in rows (1-12)
    /// </summary>
    [System.ComponentModel.DataAnnotations.Range(1, 12, ErrorMessage = "Height must be between 1 and 12")]
    [System.Text.Json.Serialization.JsonPropertyName("height")]
    public int Height { get; set; } = 4;

    /// <summary>
    /// Optional JSON-encoded panel-specific settings
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("settings")]
    public string? Settings { get; set; }
}
