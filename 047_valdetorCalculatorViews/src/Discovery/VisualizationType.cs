namespace valdetor.CalculatorViews.Discovery
{
    public enum VisualizationType
    {
        None,
        BpmnViewer,
        ProcessTree,
        PetriNet,
        HeuristicsNet,
    }
}
