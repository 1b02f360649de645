using System.Text.Json;

namespace valdetor.SemanticKernel.DataDesigner.Workflows;

/// <summary>
/// Keeps a workflow's progress (current gate, collected data, each gate's fields and completion) in
/// the project folder, so a wizard closed half-way resumes where it stopped.
/// </summary>
public static class WorkflowTracker
{
    private const string FileName = "WorkflowProgress.json";

    private static string ProgressPath(string projectPath) => Path.Combine(projectPath, FileName);

    public static bool HasProgress(string projectPath) => File.Exists(ProgressPath(projectPath));

    public static async Task SaveAsync(string projectPath, WorkflowConfig workflow)
    {
        var progress = new Progress
        {
            WorkflowId = workflow.Id,
            CurrentGateIndex = workflow.CurrentGateIndex,
            CollectedData = workflow.CollectedData,
            Gates = workflow.Gates.Select(g => new GateProgress { Id = g.Id, IsComplete = g.IsComplete, CollectedFields = g.CollectedFields }).ToList(),
        };
        await File.WriteAllTextAsync(ProgressPath(projectPath), JsonSerializer.Serialize(progress));
    }

    /// <summary>
    /// Applies the saved progress to the workflow; false (the workflow untouched) when the file was
    /// saved by another workflow.
    /// </summary>
    public static async Task<bool> TryRestoreAsync(string projectPath, WorkflowConfig workflow)
    {
        var progress = JsonSerializer.Deserialize<Progress>(await File.ReadAllTextAsync(ProgressPath(projectPath)));
        if (progress == null || progress.WorkflowId != workflow.Id)
        {
            return false;
        }

        workflow.CurrentGateIndex = progress.CurrentGateIndex;
        workflow.CollectedData = ToValues(progress.CollectedData);
        foreach (var saved in progress.Gates)
        {
            var gate = workflow.Gates.FirstOrDefault(g => g.Id == saved.Id);
            if (gate != null)
            {
                gate.IsComplete = saved.IsComplete;
                gate.CollectedFields = ToValues(saved.CollectedFields);
            }
        }
        return true;
    }

    public static void Delete(string projectPath) => File.Delete(ProgressPath(projectPath));

    /// <summary>Read-back values become strings, booleans and numbers again; anything else stays as JSON text.</summary>
    private static Dictionary<string, object?> ToValues(Dictionary<string, object?> saved)
    {
        return saved.ToDictionary(pair => pair.Key, pair => pair.Value is JsonElement element ? element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => element.TryGetInt64(out var whole) ? whole : element.GetDouble(),
            JsonValueKind.Null => null,
            _ => (object?)element.GetRawText(),
        } : pair.Value);
    }

    private sealed class Progress
    {
        public string WorkflowId { get; set; } = string.Empty;
        public int CurrentGateIndex { get; set; }
        public Dictionary<string, object?> CollectedData { get; set; } = new();
        public List<GateProgress> Gates { get; set; } = new();
    }

    private sealed class GateProgress
    {
        public string Id { get; set; } = string.Empty;
        public bool IsComplete { get; set; }
        public Dictionary<string, object?> CollectedFields { get; set; } = new();
    }
}
