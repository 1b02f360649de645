using Microsoft.AspNetCore.Components;

namespace valdetor.Email.TemplateGenerator
{
    /// <summary>
    /// Gives Razor templates in this namespace the component usings.
    /// </summary>
    public partial class _Imports
    {
    }
}
