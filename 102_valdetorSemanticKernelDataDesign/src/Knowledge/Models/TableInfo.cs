namespace valdetor.SemanticKernel.DataDesigner.Knowledge.Models;

/// <summary>
/// One table of an ERP system in the knowledge database.
/// </summary>
public class TableInfo
{
    public string TableName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Importance { get; set; } = string.Empty;
    public string? Module { get; set; }
    public string? Notes { get; set; }
    public string? VersionSpecific { get; set; }
}
