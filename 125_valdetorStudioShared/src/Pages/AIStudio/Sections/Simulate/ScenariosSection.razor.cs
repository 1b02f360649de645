/*
 * Gives this Razor component a string localizer over the shared resources, supplied by dependency
 * injection.
 */
#nullable enable

using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Simulate
{
    public partial class ScenariosSection : ComponentBase
    {
        /// <summary>
        /// Blazor sets this after construction, so it is unset inside a constructor.
        /// </summary>
        [Inject]
        private Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }
    }
}
