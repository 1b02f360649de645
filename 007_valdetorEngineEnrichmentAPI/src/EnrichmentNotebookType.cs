namespace valdetor.Engine.EnrichmentAPI;

/// <summary>
/// The notebook_type of an enrichment notebook. ProcessAttributes marks the "Engine Controlled"
/// notebook (EngineSettingsConstants.NotebookType).
/// </summary>
public enum EnrichmentNotebookType
{
    ProcessAttributes = EngineSettingsConstants.NotebookType
}
