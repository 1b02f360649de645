/*
 * Layout result holding node and edge arrays plus an untyped CaseView object.
 */
namespace valdetor.Super.ProcessMap
{
    public class ProcessMapLayoutOutput
    {
        public object CaseView { get; set; }
        public ProcessNode[] Nodes { get; set; }
        public EdgeSegment[] Edges { get; set; }
    }
}
