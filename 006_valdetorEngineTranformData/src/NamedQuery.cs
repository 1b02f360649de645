/*
 * Holds a query's text together with its name and source file path.
 */
namespace valdetor.Engine.TranformData
{
    public record NamedQuery(string filepath, string QueryName, string Query);
}
