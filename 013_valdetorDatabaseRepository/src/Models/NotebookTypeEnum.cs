namespace valdetor.DatabaseRepository.Models;

/// <summary>
/// The values stored in a notebook's notebook_type column: an ordinary notebook, or the
/// Performance notebook (EngineSettingsConstants.PerformanceNotebookType).
/// </summary>
public enum NotebookTypeEnum
{
    Normal = 0,
    Performance = 2
}
