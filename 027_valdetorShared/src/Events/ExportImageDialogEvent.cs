namespace valdetor.Shared.Events;

/// <summary>
/// Opens the export image dialog for an element.
/// </summary>
public class ExportImageDialogEvent
{
    public string ElementId { get; set; }

    public string ParentElementId { get; set; }
}
