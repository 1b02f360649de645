namespace valdetor.Engine.Discovery.Bpmn
{
    /// <summary>
    /// Direction in which a BPMN diagram is laid out: Horizontal runs left to right (LeftToRight
    /// names the same layout), Vertical runs top to bottom.
    /// </summary>
    public enum BPMNDiagramOrientation
    {
        Horizontal,
        Vertical,
        LeftToRight = Horizontal
    }
}
