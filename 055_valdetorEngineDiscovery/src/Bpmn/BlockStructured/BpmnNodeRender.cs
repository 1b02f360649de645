namespace valdetor.Engine.Discovery.Bpmn.BlockStructured
{
    /// <summary>
    /// A laid-out node of a block-structured BPMN diagram, ready to draw: its kind, box (X, Y from
    /// the lower corner, Width, Height), label, fill colour and, for a gateway, its symbol ("X" for
    /// an exclusive choice, "+" for parallel).
    /// </summary>
    public class BpmnNodeRender
    {
        public BpmnNodeType NodeType { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Label { get; set; } = "";
        public string Color { get; set; }
        public string GatewaySymbol { get; set; } = "";
    }
}
