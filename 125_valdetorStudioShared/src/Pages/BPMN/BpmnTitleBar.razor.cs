namespace valdetor.Studio.Shared.Pages.BPMN;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

/// <summary>
/// BPMN-specific wrapper around <see cref="Components.TitleBarHeader"/>.
/// Supplies the editor title and icon, and takes page-specific buttons via
/// the ButtonsContent render fragment.
/// </summary>
public partial class BpmnTitleBar : ComponentBase
{
    /// <summary>
    /// Supplies the title text via the "BPMN.EditorTitle" key; a missing resource makes the
    /// localizer return the key itself as the title.
    /// </summary>
    [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

    [Parameter] public RenderFragment DropDownItemsContent { get; set; }

    /// <summary>
    /// Forwarded into the header's ButtonContent slot; left unset, the bar shows no buttons.
    /// </summary>
    [Parameter] public RenderFragment ButtonsContent { get; set; }
}
