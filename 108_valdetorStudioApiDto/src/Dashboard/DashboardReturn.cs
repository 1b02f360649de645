namespace valdetor.Studio.Api.Dto.Dashboard;

/// <summary>
/// A dashboard of a project: its name, panel count, the address that opens it, and who made and changed it when.
/// </summary>
public record DashboardReturn
{
    [System.Text.Json.Serialization.JsonPropertyName("dashboardId")]
    public System.Guid DashboardId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("projectId")]
    public System.Guid ProjectId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("panelCount")]
    public int PanelCount { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("url")]
    public string Url { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dateCreated")]
    public System.DateTime DateCreated { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dateModified")]
    public System.DateTime? DateModified { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("createdBy")]
    public System.Guid CreatedBy { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("modifiedBy")]
    public System.Guid? ModifiedBy { get; set; }
}

/// <summary>
/// One page of a project's dashboards and the number of dashboards in all.
/// </summary>
public record DashboardListReturn
{
    [System.Text.Json.Serialization.JsonPropertyName("dashboards")]
    public System.Collections.Generic.List<DashboardReturn> Dashboards { get; set; } = new();

    [System.Text.Json.Serialization.JsonPropertyName("totalCount")]
    public int TotalCount { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("page")]
    public int Page { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("pageSize")]
    public int PageSize { get; set; }
}

/// <summary>
/// A dashboard made from an AI dashboard package: its ids, the package size and the address that opens it.
/// </summary>
public record CreateAiDashboardResponseDto
{
    [System.Text.Json.Serialization.JsonPropertyName("dashboardId")]
    public System.Guid DashboardId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("projectId")]
    public System.Guid ProjectId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("name")]
    public string Name { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dashboardType")]
    public int DashboardType { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("packageBytes")]
    public int PackageBytes { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("viewUrl")]
    public string ViewUrl { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dateCreated")]
    public System.DateTime DateCreated { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("dateModified")]
    public System.DateTime? DateModified { get; set; }
}
