/*
 * Blazor component for editing an app record: the parent passes in the app, an edit-mode flag and
 * close, save and delete callbacks, and the component holds the selected wizard tab and references
 * to the general and categories child components. After the first render it sets Ready and asks
 * for one more render, so markup that depends on Ready appears in that second pass.
 */
using System;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using valdetor.Studio.Shared.Pages.Actions.Components.Wizard;
using valdetor.Studio.Shared.Pages.ValdetorApps.Components;
using valdetor.Super.Components.Button;
using valdetor.Studio.Shared.Resources;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages.ValdetorApps
{
    public partial class AppEditorComponent : ComponentBase
    {
        [Parameter]
        public AppDTO ValdetorApp { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        [Parameter]
        public bool EditMode { get; set; }

        [Parameter]
        public EventCallback<AppDTO> OnSave { get; set; }

        [Parameter]
        public EventCallback<AppDTO> OnDelete { get; set; }

        [Inject] public required IStringLocalizer<SharedResources> L { get; set; }

        public TabbedWizardItem SelectedTab { get; set; }
        public AppGeneralComponent AppGeneralComponentRef { get; set; }
        public AppCategoriesComponent AppCategoriesComponentRef { get; set; }

        /// <summary>
        /// False during the first render and true from the first completed render onward.
        /// </summary>
        public bool Ready { get; private set; }

        protected override void OnInitialized()
        {
            EditMode = EditMode;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Limiting this to the first render stops a loop, because the StateHasChanged call
            // below triggers another render and therefore another OnAfterRenderAsync call.
            if (firstRender)
            {
                Ready = true;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
