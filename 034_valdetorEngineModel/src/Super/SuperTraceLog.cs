/*
 * A record wrapping an array of traces; equality compares the array reference.
 */
namespace valdetor.Engine.Model.Super
{
    using valdetor.Engine.Model;
    using valdetor.Engine.Model.Follows;
    using valdetor.Engine.Types;

    public record SuperTraceLog(SuperTrace[] Traces);
}
