namespace valdetor.Studio.Api.Dto.Dashboard;

/// <summary>
/// Response containing dashboard panel information
/// </summary>
public record DashboardPanelReturn
{
    /// <summary>
    /// Panel ID
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("panelId")]
    public required System.Guid PanelId { get; set; }

    /// <summary>
    /// Dashboard ID this panel belongs to
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("dashboardId")]
    public required System.Guid DashboardId { get; set; }

    /// <summary>
    /// Panel title
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("title")]
    public required string Title { get; set; }

    /// <summary>
    /// Optional panel description
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Panel type: 'dataquery' or 'canvas'
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("panelType")]
    public required string PanelType { get; set; }

    /// <summary>
    /// ID of the block displayed by this panel
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("blockId")]
    public System.Guid BlockId { get; set; }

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
    /// Grid width in columns
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("width")]
    public int Width { get; set; }

    /// <summary>
    /// Grid height in rows
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("height")]
    public int Height { get; set; }

    /// <summary>
    /// JSON-encoded panel-specific settings
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("settings")]
    public string? Settings { get; set; }

    /// <summary>
    /// When the panel was created
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("dateCreated")]
    public System.DateTime DateCreated { get; set; }

    /// <summary>
    /// When the panel was last modified
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("dateModified")]
    public System.DateTime? DateModified { get; set; }
}
