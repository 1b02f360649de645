namespace valdetor.Engine.EnrichmentAPI;

using System;

/// <summary>
/// Names, type codes and ordering used to recognise the notebooks that the engine manages itself.
/// </summary>
public static class EngineSettingsConstants
{
    /// <summary>
    /// Name of the engine-controlled notebook. It pairs with NotebookType 1.
    /// </summary>
    public const string NotebookName = "Engine Controlled";

    /// <summary>
    /// The Type value stored in ValdetorEnrichmentNotebook.NotebookType column for engine-controlled notebooks
    /// </summary>
    public const int NotebookType = 1;

    /// <summary>
    /// Name of the performance notebook. It pairs with PerformanceNotebookType 2.
    /// </summary>
    public const string PerformanceNotebookName = "Performance";

    /// <summary>
    /// The Type value stored in ValdetorEnrichementNotebook.NotebookType column for the Performance notebook
    /// </summary>
    public const int PerformanceNotebookType = 2;

    /// <summary>
    /// Determines whether a given NotebookType value identifies a valdetor-managed (engine-controlled) notebook
    /// </summary>
    public static bool IsEngineControlledNotebook (int? notebookType)
    {
        // A null type never matches, so a notebook with no type is treated as user-managed.
        return notebookType == NotebookType || notebookType == PerformanceNotebookType;
    }

    /// <summary>
    /// Order value for the engine-controlled notebook. Notebooks run in ascending NotebookOrder.
    /// </summary>
    public const decimal NotebookOrder = 50;
}
