/*
 * Blazor component whose single parameter is a raw Content string.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Email.TemplateGenerator.Templates.Raw
{
    public partial class EmailRaw : ComponentBase
    {
        [Parameter]
        public string Content { get; set; }
    }
}
