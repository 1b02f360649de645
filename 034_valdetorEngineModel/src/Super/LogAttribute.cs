/*
 * Pairs a name with a value whose type is resolved at run time.
 */
namespace valdetor.Engine.Model.Super
{
    public class LogAttribute
    {
        public string Name { get; set; }

        public dynamic Value { get; set; }
    }
}
