/*
 * Blazor code-behind for a welcome component that takes an injected string localizer and a
 * parent-supplied callback for creating a project.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;

namespace valdetor.Studio.Shared.Pages.Project
{
    public partial class ProjectWelcome : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        /// <summary>
        /// If the parent binds no handler, this default EventCallback does nothing when invoked.
        /// </summary>
        [Parameter]
        public EventCallback OnCreateProject { get; set; }
    }
}
