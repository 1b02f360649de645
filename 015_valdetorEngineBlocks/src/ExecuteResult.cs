/*
 * Defines ExecuteResult, a class with no fields and only an empty parameterless constructor.
 */
namespace valdetor.Engine.Blocks
{
    public class ExecuteResult
    {
        public ExecuteResult()
        {
        }
    }
}
