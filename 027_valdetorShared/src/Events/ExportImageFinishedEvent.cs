namespace valdetor.Shared.Events;

/// <summary>
/// The image of an element was exported.
/// </summary>
public class ExportImageFinishedEvent
{
    public string ElementId { get; set; }
}
