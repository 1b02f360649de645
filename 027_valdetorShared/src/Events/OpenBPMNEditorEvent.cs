namespace valdetor.Shared.Events;

/// <summary>
/// Opens the BPMN editor with this BPMN XML.
/// </summary>
public class OpenBPMNEditorEvent
{
    public string BPMNXML { get; set; }
}
