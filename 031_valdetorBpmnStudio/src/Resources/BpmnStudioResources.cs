namespace valdetor.BpmnStudio.Resources
{
    /// <summary>
    /// Marker type the BPMN studio's IStringLocalizer is keyed on; its base texts are
    /// BpmnStudioResources.resx beside it.
    /// </summary>
    public class BpmnStudioResources
    {
    }
}
