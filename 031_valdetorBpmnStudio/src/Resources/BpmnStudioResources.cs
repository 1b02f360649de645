namespace valdetor.BpmnStudio.Resources
{
    /// <summary>
    /// Marker type the BPMN studio's IStringLocalizer is keyed on. No resource file ships with it,
    /// so every string falls back to its key.
    /// </summary>
    public class BpmnStudioResources
    {
    }
}
