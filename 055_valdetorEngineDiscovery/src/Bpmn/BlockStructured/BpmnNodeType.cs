namespace valdetor.Engine.Discovery.Bpmn.BlockStructured
{
    /// <summary>
    /// Kind of a drawn node of a block-structured BPMN diagram: an activity box or a gateway diamond.
    /// </summary>
    public enum BpmnNodeType
    {
        Activity,
        Gateway
    }
}
