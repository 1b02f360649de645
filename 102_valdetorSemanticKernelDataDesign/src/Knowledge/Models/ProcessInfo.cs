namespace valdetor.SemanticKernel.DataDesigner.Knowledge.Models;

/// <summary>
/// One business process (AP, AR, P2P, ...) in the knowledge database.
/// </summary>
public class ProcessInfo
{
    public string ProcessId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Module { get; set; }
}
