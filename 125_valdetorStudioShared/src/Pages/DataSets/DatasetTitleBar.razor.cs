/*
 * Title bar with no logic of its own: the parent fills it through two render fragments, one for
 * dropdown items and one for buttons.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Resources;

namespace valdetor.Studio.Shared.Pages.DataSets
{
    public partial class DatasetTitleBar : ComponentBase
    {
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public RenderFragment DropDownItemsContent { get; set; }

        [Parameter]
        public RenderFragment ButtonsContent { get; set; }
    }
}
