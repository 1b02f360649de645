namespace valdetor.SemanticKernel.DataDesigner.Knowledge.Models;

/// <summary>
/// One ERP system of the knowledge database (a row of its system table).
/// </summary>
public class SystemInfo
{
    public string SystemId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string? Vendor { get; set; }
    public string CategoryId { get; set; } = string.Empty;
    public string? MarketSegment { get; set; }
    public string? DatabasePlatforms { get; set; }
    public string? NamingConventions { get; set; }
    public string ResearchStatus { get; set; } = string.Empty;
}
