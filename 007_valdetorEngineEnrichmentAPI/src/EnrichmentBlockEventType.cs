namespace valdetor.Engine.EnrichmentAPI;

/// <summary>
/// Whether an EnrichmentBlockEventArgs reports the start or the completion of a block.
/// </summary>
public enum EnrichmentBlockEventType
{
    Started,
    Completed
}
