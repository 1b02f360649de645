using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.Studio.Website.Components
{
    /// <summary>
    /// Renders nothing; Blazor's _Imports holds directives shared by this folder's components.
    /// </summary>
    public partial class _Imports
    {
    }
}
