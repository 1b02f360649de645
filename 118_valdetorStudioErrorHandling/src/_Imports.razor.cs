using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using valdetor.Studio.ErrorHandling;

namespace valdetor.Studio.ErrorHandling
{
    /// <summary>
    /// Holds no members; it exists only to carry the namespace imports.
    /// </summary>
    public partial class _Imports
    {
    }
}
