/*
 * An empty component class with no members or logic of its own.
 */
namespace valdetor.Super.ProcessMap
{
    public class _Imports : Microsoft.AspNetCore.Components.ComponentBase
    {
    }
}
