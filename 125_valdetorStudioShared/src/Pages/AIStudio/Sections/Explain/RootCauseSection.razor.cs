/*
 * Blazor component partial class that only adds an injected string localizer over the shared
 * resources.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace valdetor.Studio.Shared.Pages.AIStudio.Sections.Explain;

#pragma warning disable CS1591

public partial class RootCauseSection : ComponentBase
{
    /// <summary>
    /// Blazor fills this before first render, so default! only silences the nullable warning until
    /// then.
    /// </summary>
    [Inject]
    private IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; } = default!;
}
