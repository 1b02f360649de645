using Microsoft.AspNetCore.Components;

namespace valdetor.AlertViews
{
    /// <summary>
    /// Has no members or rendering logic of its own.
    /// </summary>
    public partial class _Imports
    {
    }
}
