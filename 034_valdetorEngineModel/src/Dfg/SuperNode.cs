/*
 * Pairs a node name with an integer count, both freely settable.
 */
namespace valdetor.Engine.Model.Dfg
{
    public class SuperNode
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
