namespace valdetor.Shared.Events;

/// <summary>
/// Loads BPMN XML into the open BPMN editor.
/// </summary>
public class LoadBPMNEditorEvent
{
    public string BPMNXML { get; set; }
}
